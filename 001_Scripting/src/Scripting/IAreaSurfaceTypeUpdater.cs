namespace Scripting
{
	public interface IAreaSurfaceTypeUpdater
	{
		/// <summary>
		/// Called each frame to refresh the character's area surface.
		/// </summary>
		void UpdateAreaSurfaceType( ICharacterUpdateContext context );
	}
}
