/*
 * Turns the transform to face the lookAt Transform on every Update, ignoring progress. With
 * upPriority it passes the transform's current up to Utils.LookRotationUpPriority; otherwise
 * Quaternion.LookRotation uses world up.
 */
using System;
using UnityEngine;

[Serializable]
public class LookAtAnimationSegment : IAnimationSegment
{
	public Transform lookAt;
	public bool upPriority = false;
	
	public LookAtAnimationSegment () {
	}
	public LookAtAnimationSegment (Transform lookAt) {
		this.lookAt = lookAt;
	}
	public void Start(Transform transform)
	{
	}
	
	public void Update(float linearProgress, Transform transform)
	{
		if (upPriority) {
			transform.rotation = Utils.LookRotationUpPriority((lookAt.position-transform.position).normalized, transform.up.normalized);
		} else {
			transform.rotation = Quaternion.LookRotation((lookAt.position-transform.position).normalized);
		}
	}
}
