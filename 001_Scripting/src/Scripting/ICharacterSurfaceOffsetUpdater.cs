using UnityEngine;

namespace Scripting
{
	//
	//  Updates the character offset on the ground/surface (so carrying a piggy back doesn't put it in the ground)
	//
	public interface ICharacterSurfaceOffsetUpdater
	{
		/// <summary>
		/// Returns a surface offset that lifts the character off the ground.
		/// </summary>
		float UpdateCharacterSurfaceOffset(ICharacterUpdateContext context);
	}
}
