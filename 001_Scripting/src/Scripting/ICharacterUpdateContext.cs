using UnityEngine;

namespace Scripting
{
//
//  Character update context stores all of the core parameters that are computed and updated each
//	frame like position, orientation, camera goal, animation blend, etc
//
public interface ICharacterUpdateContext : IMoveParameters, ITimeDeltaContext, IInputStateContext, ITargetTransformContext
{
	/// <summary>
	/// Predicts where the camera would sit for a given target pose without moving it.
	/// </summary>
	void ComputeExpectedCameraPosition( Vector3 targetPos, Quaternion targetOrientation, 
		out Vector3 cameraPos, out Quaternion cameraOrientation );
	
	Vector3 CharacterUpVector { get; }
	
	IAreaSurfaceType TargetAreaSurfaceType { get; }
	/// <summary>
	/// Target and character surface types are kept separately, so they can differ during a frame.
	/// </summary>
	IAreaSurfaceType CharacterAreaSurfaceType { get; }
	GameObject CharacterAreaSurfaceGameObject { get; }
	
	// Transforms in the transform heirarchy, also has the animator
	Transform CharacterSurfaceTransform { get; }
	/// <summary>
	/// Transforms nest from the surface down to the character, one layer per offset.
	/// </summary>
	Transform CharacterSurfaceOffsetTransform { get; }
	Transform CharacterHeightTransform { get; }
	Transform CharacterTransform { get; }
	Animator CharacterAnimator { get; }
	
	// where the in-game camera wants to be parented to, the position of the camera
	// in-game camera then looks at the CharacterVisibleTargetTransform
	Transform CameraDefaultTransform { get; }
	Transform CameraOffsetTransform { get; }
	Transform CharacterVisibleTargetTransform { get; }
	Transform CameraLookAtTransform { get; }
	Camera CameraObject { get; }
	CameraParameters CameraParameters { get; }
	
	// animation blend stuff
	float RunBlend { get; set; }
	
	// action balloon stuff
	ActionButtonIcon ActionButtonIcon { get; }
	
	// in game camera
	Transform CurrentCameraGoal { get; }
	/// <summary>
	/// Set when the camera has arrived at its current goal.
	/// </summary>
	bool CameraReached { get; }
	Vector3 LastCameraPositionDiff { get; }
	Quaternion LastCameraRotationDiff { get; }
	Vector3 LastCameraGoalPositionDiff { get; }
	Quaternion LastCameraGoalRotationDiff { get; }
	/// <summary>
	/// Time span covered by the last camera diffs above.
	/// </summary>
	float LastTimeDiff { get; }
	
	// State flags
	bool IsCarryingItem { get; }
	bool IsJumping { get; }
	
	// ground and jump apex state
	bool OnGround { get; set; }
	
	/// <summary>
	/// Current movement mode for this frame.
	/// </summary>
	MoveMode MoveMode { get; }
}
}
