using UnityEngine;

namespace Scripting
{
	//
	//  Used to compute the camera offset, for offsetting the goal transform
	//
	public interface ICameraOffsetUpdater
	{
		/// <summary>
		/// Returns the offset applied to the camera goal.
		/// </summary>
		Vector3 CameraOffsetUpdater(ICharacterUpdateContext context);
	}
}
