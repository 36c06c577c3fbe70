using UnityEngine;

namespace Scripting
{
	//
	//  Updates the character height
	//
	public interface ICharacterHeightUpdater
	{
		/// <summary>
		/// Returns the character height as a vector.
		/// </summary>
		Vector3 UpdateCharacterHeight( ICharacterUpdateContext context );
	}
}
