namespace Scripting
{
	// updates the scale of the character
	public interface ICharacterScaleUpdater
	{
		/// <summary>
		/// Returns a single uniform scale factor.
		/// </summary>
		float UpdateCharacterScale( ICharacterUpdateContext context );
	}
}
