using UnityEngine;

namespace Scripting
{
	//
	//  Use this for accessing the NPC animator during updates of physics data (the IINPCPhysicsController)
	//	of the INPCManager
	//
	public interface IINPCControllerUpdateContext
	{
		Transform NPCTransform { get; }
		Animator NPCAnimator { get; }
		/// <summary>
		/// Physics updates write the resulting velocity here.
		/// </summary>
		Vector3 OutputVelocity { get; set; }
		float RunSpeed { get; }
		float WalkSpeed { get; }
	}
}
