/*
 * Describes a world-space point locked to a Transform, plus flags and camera settings for
 * following it. The point is the transform's position shifted by an offset, in either its local
 * frame or world axes. Unless dynamicOffset is set, the point is computed once at construction,
 * and TargetPosition keeps returning that snapshot even if the transform later moves.
 */
using UnityEngine;

public class LockTarget : IWorldSpacePosition
{
	// target that we are locking to...
	// pos and rot are deduced from this transform...
	private Transform lockTargetTransform;

	// offset that we are locking at
	private Vector3 offset = Vector3.zero;
	private bool offsetLocal = true;
	private bool dynamicOffset = false;

	// whether to use the locked target's 
	// position, rotation, and other properties
	// for the locked camera...
	private bool usePosition = true;
	private bool useRotation = true;
	private bool automaticCameraMove = true;
	private IAnimationSegment cameraMove = null;
	private bool waitForCameraToSnap = false;
	private Transform cameraGoal = null;

	private Vector3 cachedOffset = Vector3.zero;

	/// <summary>
	/// Chains to the flag constructor with automaticCameraMove false, then stores cameraGoal, which
	/// no other constructor sets.
	/// </summary>
	public LockTarget (Transform lockTargetTransform,
	                   Transform cameraGoal)
		: this (lockTargetTransform,
	            true,
	            true,
	            null,
	            false,
	            false) 
	{
		this.cameraGoal = cameraGoal;
	}

	/// <summary>
	/// Chains to the offset constructor with a zero, local, non-dynamic offset, so the cached
	/// target is the transform's position at creation.
	/// </summary>
	public LockTarget (Transform lockTargetTransform,
		               bool usePosition = true,
		               bool useRotation = true,
		               IAnimationSegment cameraMove = null,
		               bool waitForCameraToSnap = false,
	                   bool automaticCameraMove = true) 
		: this (lockTargetTransform,
	            Vector3.zero,
	            true,
	            false)
	{

		this.usePosition = usePosition;
		this.useRotation = useRotation;
		this.cameraMove = cameraMove;
		this.waitForCameraToSnap = waitForCameraToSnap;
		this.automaticCameraMove = automaticCameraMove;
	}

	public LockTarget (Transform lockTargetTransform,
	                   Vector3 offset,
	                   bool offsetLocal = true,
	                   bool dynamicOffset = false)
	{
		this.lockTargetTransform = lockTargetTransform;
		this.offset = offset;
		this.offsetLocal = offsetLocal;
		this.dynamicOffset = dynamicOffset;

		// Caching reads lockTargetTransform, so that field must be assigned before this call.
		if (!dynamicOffset) {
			cachedOffset = CalculateOffsetWorldPosition();
		}
	}

	public bool AvoidAStar {
		get;
		set;
	}
	
	private Vector3 CalculateOffsetWorldPosition()
	{
		// Local offsets go through TransformPoint and so follow rotation and scale: a unit-scale
		// target at (1,0,0) turned 90 degrees about y with offset (0,0,1) gives (2,0,0), while the
		// world branch gives (1,0,1).
		if (offsetLocal) {
			return lockTargetTransform.TransformPoint(offset);
		} else {
			return lockTargetTransform.position + offset;
		}
	}

	// --- Accessors ---

	public Vector3 TargetPosition {
		get {
			if (dynamicOffset) {
				return CalculateOffsetWorldPosition();
			} else {
				return cachedOffset;
			}
		}
	}

	public Vector3 Position {
		get { return TargetPosition; }
	}

	public Transform TargetTransform {
		get { return lockTargetTransform; }
	}

	public bool UsePosition {
		get { return usePosition; }
	}

	public bool UseRotation {
		get { return useRotation; }
	}

	public IAnimationSegment CameraMove {
		get { return cameraMove; }
	}

	public bool WaitForCameraToSnap {
		get { return waitForCameraToSnap; }
	}

	public bool AutomaticCameraMove {
		get { return automaticCameraMove; }
	}

	public Transform CameraGoal {
		get { return cameraGoal; }
	}

}
