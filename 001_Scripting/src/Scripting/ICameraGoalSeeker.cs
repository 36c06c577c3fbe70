using UnityEngine;

namespace Scripting
{
	//
	//  Used for moving the in-game camera, slerp, lerp, lerp angle something like that
	//
	public interface ICameraGoalSeeker
	{
		//  player context, source, destination
		bool SeekCameraGoal( ICharacterUpdateContext context, Transform goal, Transform camera );
	}
}
