using UnityEngine;

namespace Scripting
{
	//
	//  Updates the character orientation, like turning in a direction
	//
	public interface ICharacterOrientationUpdater
	{
		/// <summary>
		/// Returns the orientation for this frame.
		/// </summary>
		Quaternion UpdateCharacterOrientation(ICharacterUpdateContext context);
	}
}
