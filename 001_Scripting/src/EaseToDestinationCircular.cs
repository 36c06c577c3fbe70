/*
 * Moves a transform from a captured start point to a goal Transform along a circular arc instead
 * of a straight line, while slerping rotation separately. Start records the start pose. Each
 * Update rebuilds the arc from the goal's current position, finds the circle centre beside the
 * chord, and rotates the start point around it by an eased fraction of the arc angle.
 */
using System;
using UnityEngine;

[Serializable]
public class EaseToDestinationCircular : IAnimationSegment
{
	public Transform goal;
	public Transform start;
	public Vector3 midpoint;
	public Vector3 up;
	public Quaternion startRotation = Quaternion.identity;
	public Vector3 startPosition = Vector3.zero;
	public float radiusFactor = 1f;
	public bool flipArc = false;
	public EasingType positionEase = EasingType.Quadratic;
	public EasingType rotationEase = EasingType.Quadratic;
	public EasingDirection positionEaseDir = EasingDirection.InOut;
	public EasingDirection rotationEaseDir = EasingDirection.InOut;
	public EaseToDestinationCircular ()
	{
	}
	
	public EaseToDestinationCircular (Transform start, Transform goal) {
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
		
		Vector3 chordVector = goal.position - startPosition;
		Vector3 chordMidpoint = chordVector*0.5f+startPosition;
		
		Vector3 centerCastDirection = Vector3.up;
		float halfChordMag = chordVector.magnitude*0.5f;
		float radius = radiusFactor * halfChordMag;
		
		// The cosine of this angle is halfChord/radius, which is 1/radiusFactor, so radiusFactor
		// must be at least 1; radiusFactor 1 gives 0 and radiusFactor 2 gives 60 degrees.
		float bisectionAngleRad = Mathf.Acos(halfChordMag/(radius));
		
		// radius times the sine of that angle is the distance from the chord midpoint to the
		// circle centre; with radiusFactor 1 it is 0, so the centre sits on the chord.
		float hypotenuse = radius * Mathf.Sin(bisectionAngleRad);
		// flipArc puts the centre on the other side of the chord, mirroring the bulge of the arc.
		Vector3 arcMidpointOffsetDirection = Vector3.Cross(centerCastDirection,chordVector).normalized * (flipArc?-1:1);
		
		Vector3 arcMidpointUnNormalized = chordMidpoint + arcMidpointOffsetDirection * hypotenuse;
		Vector3 arcCircleRotationAxis = Vector3.Cross(chordVector, arcMidpointOffsetDirection).normalized;
		
		// This is the angle the chord spans at the centre: radiusFactor 1 gives (90-0)*2 = 180
		// degrees, a half circle, and radiusFactor 2 gives (90-60)*2 = 60 degrees.
		float totalAngleDeg = (90 - bisectionAngleRad* Mathf.Rad2Deg) * 2;
		float angleDeg = totalAngleDeg*posIndex;
		transform.position = Utils.RotateAroundPoint(startPosition, arcMidpointUnNormalized, arcCircleRotationAxis, angleDeg);
		
		transform.rotation = Quaternion.Slerp(startRotation, goal.rotation, rotIndex);
	}
}
