using UnityEngine;

namespace Scripting
{
	//
	//  Determine the minimum allowed height that the camera can go to. This is used before
	//	computing the final camera position
	//
	public interface ICameraMinHeightUpdater
	{
		/// <summary>
		/// Computed before the final camera position, which may not go below it.
		/// </summary>
		Vector3 UpdateCameraMinHeight( ICharacterUpdateContext context );
	}
}
