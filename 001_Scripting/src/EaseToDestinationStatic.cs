/*
 * Eases a transform in a straight line between two poses held as plain values rather than
 * Transform references, so later movement of scene objects does not change the path. Position is
 * lerped and rotation slerped, each with its own easing.
 */
using System;
using UnityEngine;

[Serializable]
public class EaseToDestinationStatic : IAnimationSegment
{
	public Vector3 startPosition = Vector3.zero;
	public Quaternion startRotation = Quaternion.identity;
	public Vector3 goalPosition = Vector3.zero;
	public Quaternion goalRotation = Quaternion.identity;
	public EasingType positionEase = EasingType.Quadratic;
	public EasingDirection positionEaseDir = EasingDirection.InOut;
	public EasingType rotationEase = EasingType.Quadratic;
	public EasingDirection rotationEaseDir = EasingDirection.InOut;
	public EaseToDestinationStatic ()
	{
	}
	
	public EaseToDestinationStatic (Vector3 startPosition, Quaternion startRotation, Vector3 goalPosition, Quaternion goalRotation) {
		this.startPosition = startPosition;
		this.startRotation = startRotation;
		this.goalPosition = goalPosition;
		this.goalRotation = goalRotation;
	}
	public EaseToDestinationStatic (Transform start, Transform goal) {
		startPosition = start.position;
		startRotation = start.rotation;		
		goalPosition = goal.position;
		goalRotation = goal.rotation;
	}

	/// <summary>
	/// Start overwrites the stored start pose with the animated transform's current pose, so a
	/// start given to a constructor lasts only until Start is called; the goal pose is kept.
	/// </summary>
	public void Start(Transform transform) {
		startPosition = transform.position;
		startRotation = transform.rotation;
	}
	
	public void Update(float linearProgress, Transform transform) {
		float posIndex = Easing.Ease(linearProgress, positionEaseDir, positionEase);
		float rotIndex = Easing.Ease(linearProgress, rotationEaseDir, rotationEase);
		
		transform.position = Vector3.Lerp(startPosition, goalPosition, posIndex);
		transform.rotation = Quaternion.Slerp(startRotation, goalRotation, rotIndex);
	}
}
