namespace Scripting
{
	//
	//	An input handler is given an input state that has all of the inputs presently within it
	//
	public interface IInputHandler
	{
		/// <summary>
		/// Receives every current input at once.
		/// </summary>
		void HandleInputState(IInputState state);
	}
}
