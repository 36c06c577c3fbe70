using UnityEngine;

namespace Scripting
{
	//
	//  Updates the next in-game camera goal transform
	//
	public interface ICameraGoalUpdater
	{
		/// <summary>
		/// Returns the transform the camera should head toward next.
		/// </summary>
		Transform UpdateCameraGoal(ICharacterUpdateContext context );
	}
}
