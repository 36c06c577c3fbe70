/*
 * Eases a transform from a start pose to a goal Transform, lerping position and slerping rotation
 * with separate easing curves. The start pose is copied from the start Transform at construction
 * and again in Start, while the goal is read live.
 */
using System;
using UnityEngine;

[Serializable]
public class EaseToDestination : IAnimationSegment
{
	public Transform start;
	public Transform goal;
	public Vector3 startPosition = Vector3.zero;
	public Quaternion startRotation = Quaternion.identity;
	public Vector3 goalPosition = Vector3.zero;
	public Quaternion goalRotation = Quaternion.identity;
	public EasingType positionEase = EasingType.Quadratic;
	public EasingDirection positionEaseDir = EasingDirection.InOut;
	public EasingType rotationEase = EasingType.Quadratic;
	public EasingDirection rotationEaseDir = EasingDirection.InOut;
	public EaseToDestination ()
	{
	}
	
	public EaseToDestination (Transform start, Transform goal) {
		this.start = start;
		this.goal = goal;
		
		startPosition = start.position;
		startRotation = start.rotation;
	}

	public void Start(Transform transform) 
	{
		startPosition = start.position;
		startRotation = start.rotation;
	}

	public void Update(float linearProgress, Transform transform)
	{		
		float posIndex = Easing.Ease(linearProgress, positionEaseDir, positionEase);
		float rotIndex = Easing.Ease(linearProgress, rotationEaseDir, rotationEase);
		
		// Because goal is read on every call, a goal that moves during the segment is followed all
		// the way to the end.
		transform.position = Vector3.Lerp(startPosition, goal.position, posIndex);
		transform.rotation = Quaternion.Slerp(startRotation, goal.rotation, rotIndex);
	}
}
