namespace Pathfinding.Util {
	/** Handles cleanup of cached objects */
	public interface IAstarPooledObject
	{
        /** Called when the object is put into the pool.
         * This is primarily used to reset the object to the original state.
         */
		void OnEnterPool ();
	}
}
