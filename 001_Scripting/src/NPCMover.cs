/*
 * Serializable per-step smoothing helpers, plus NPCMover, which turns and moves a Transform each
 * step. NPCMover.Update turns a target direction or orientation into a rate-limited rotation
 * through its RotationTracker, steps currentSpeed toward a target speed, and sets Animator
 * parameters on transitions. It then moves the transform along its current facing, optionally
 * dropping it onto the ground by raycast. Speed, turning and running state persist between calls,
 * so Update runs once per step with that step's timeStep.
 */
using UnityEngine;

[System.Serializable]
public class PlanarVelocityTracker
{
	public float velocityMag;
	public float lastVelocityMag;
	
	public float movingVelocityThreshold = 0.0000001f;

	public Vector3 velocity = Vector3.zero;
	public Vector3 lastVelocity = Vector3.zero;

	public Vector3 acceleration = Vector3.zero;
	public Vector3 lastAcceleration = Vector3.zero;

	public void Update(Vector3 newPositionDiff,
		               float timeStep,
		               Vector3 up)
	{
		// Dropping the component along up means vertical motion is ignored: a delta of (2,1,0)
		// with up (0,1,0) over 0.5 s gives a velocity of (4,0,0).
		Vector3 planarDistance = Vector3.ProjectOnPlane(newPositionDiff,
			                                                up);

		Vector3 newVelocity = planarDistance / timeStep;
		// Uses the velocity from the previous call, so this must run before velocity is
		// overwritten below.
		Vector3 newAcceleration = (newVelocity - velocity) / timeStep;

		lastVelocity = velocity;
		lastAcceleration = acceleration;
		lastVelocityMag = velocityMag;

		velocity = newVelocity;
		acceleration = newAcceleration;

		velocityMag = velocity.magnitude;
	}

	public bool IsSpeedingUp {
		get { return velocityMag > lastVelocityMag; }
	}

	public bool IsSlowingDown {
		get { return velocityMag < lastVelocityMag; }
	}

	public bool IsMoving {
		get { return velocityMag > movingVelocityThreshold; }
	}

	public bool IsStill {
		get { return velocityMag <= movingVelocityThreshold; }
	}
}

[System.Serializable]
public class RotationTracker
{
	public Quaternion current = Quaternion.identity;
	public Quaternion target = Quaternion.identity;

	public float maxAngularVelocity = 90.0f;
	public float snapThreshold = 0.01f;
	public float breakThreshold = 1.0f;

	public bool snappedTogether = true;

	public void Update(Quaternion newTarget, 
		               float timeStep,
		               bool forceSnap = false)
	{
		if (forceSnap) {
			current = newTarget;
			target = newTarget;
			snappedTogether = true;
			return;
		}

		float angle;
		Vector3 fromForward = current * Vector3.forward;
		Vector3 toForward = newTarget * Vector3.forward;

		// Only forward vectors are compared, so orientations that differ just by roll around
		// forward count as equal and are snapped directly.
		angle = Vector3.Angle (fromForward, toForward);
		if (Mathf.Abs(angle) < 0.0000001f) {
			// angle is 0. we don't need to change transform
			current = newTarget;
			target = newTarget;
			snappedTogether = true;
			return;
		}

		// Degrees allowed this step, e.g. 90 per second times 0.02 s gives 1.8.
		float maxStep = maxAngularVelocity * timeStep;
		
		if (snappedTogether) {
			if (Mathf.Abs(angle) > breakThreshold) {
				snappedTogether = false;
				// With an angle of 30 and a maxStep of 1.8, the slerp fraction is 0.06, turning
				// current about 1.8 degrees toward the target.
				float maxStepPrime = Mathf.Clamp(angle, 0.0f, maxStep);
				
				// Figure out how much to blend
				float slerpt = maxStepPrime / angle;
				
				// Use fractional slerp
				current = Quaternion.Slerp (current,
				                            newTarget,
				                            slerpt);
				
				target = newTarget;
			} else {
				current = newTarget;
				target = newTarget;
				snappedTogether = true;
				return;
			}
		} else {
			
			float maxStepPrime = Mathf.Clamp(angle, 0.0f, maxStep);
			
			// Figure out how much to blend
			float minT = 0.0f;
			// The division is safe because a near-zero angle already returned above; the clamp
			// keeps the fraction within 0 to 1.
			float t = Mathf.Clamp (maxStepPrime / angle,
			                       minT,
			                       1.0f);
			
			// Use fractional slerp
			current = Quaternion.Slerp (current,
			                            newTarget,
			                            t);
			
			target = newTarget;
			
			// When the remaining gap was under one step, the fraction was 1, so current already
			// equals the target and snapping resumes.
			if (Mathf.Abs(angle) < maxStep) {
				snappedTogether = true;
			}
		}
	}
}

/// <summary>
/// Eases currentValue toward a target clamped to [minValue, maxValue] by integrating velocity with
/// a fixed acceleration, capped at maxVelocity.
/// </summary>
[System.Serializable]
public class SmoothApproachedValue
{
	public float currentValue;
	public float targetValue;
	public float minValue;
	public float velocity;
	public float maxValue = 1.0f;
	public float maxVelocity = 1.0f;
	public float acceleration = 1.0f;
	public float deceleration = -1.0f;
	public float snapTolerance = 0.00001f;

	public void Update(float newTarget,
			               float timeStep)
	{
		targetValue = Mathf.Clamp(newTarget,
		                          minValue,
		                          maxValue);

		float dist = targetValue - currentValue;
		
		if (Mathf.Abs (dist) < snapTolerance) {
			currentValue = targetValue;
			velocity = 0.0f;
			return;
		}
		
		// deceleration defaults to a negative value, so it pushes velocity down when the target is
		// below; velocity is not reset when the target changes side, so the reversal is gradual.
		float acc = dist > 0.0f ? acceleration : deceleration;
		float velocityDiff = acc * timeStep;
		
		velocity = Mathf.Clamp (velocity + velocityDiff,
		                        -maxVelocity,
		                        maxVelocity);
		
		// E.g. moving from 0 toward 1 with zero velocity, acceleration 1 and a 0.1 s step:
		// velocity becomes 0.1 and the value moves 0.01.
		float maxStep = velocity * timeStep;
		
		if (Mathf.Abs(dist) < Mathf.Abs(maxStep)) {
			currentValue = targetValue;
			velocity = 0.0f;
		} else {
			currentValue = Mathf.Clamp (currentValue + maxStep,
			                            minValue,
			                      		maxValue);
		}
	}
}

/// <summary>
/// Uses the same acceleration scheme while far from the target. Within dampenStartDistance it hands
/// over to Mathf.SmoothDamp, which shares the velocity field, so speed carries across the switch.
/// </summary>
[System.Serializable]
public class SmoothApproachedValueWithDampen
{
	public float currentValue;
	public float targetValue;
	public float minValue;
	public float velocity;
	public float maxValue = 1.0f;
	public float maxVelocity = 1.0f;
	public float acceleration = 1.0f;
	public float deceleration = -1.0f;
	public float snapTolerance = 0.00001f;
	public float dampenStartDistance = 1.0f;
	public float smoothTime = 1.0f;

	public void Update(float newTarget,
			               float timeStep)
	{
		targetValue = Mathf.Clamp(newTarget,
		                          minValue,
		                          maxValue);

		float diff = targetValue - currentValue;
		float dist = Mathf.Abs(diff);
		
		// for speed...
		if (dist < snapTolerance) {
			currentValue = targetValue;
			velocity = 0.0f;
			return;
		}
		
		// SmoothDamp is called without a delta time, so Unity's Time.deltaTime drives this branch
		// rather than timeStep.
		if (dist <= dampenStartDistance) {
			// use smooth dampen
			currentValue = Mathf.SmoothDamp(currentValue,
		                                    targetValue,
		                                    ref velocity,
		                                    smoothTime);

			currentValue = Mathf.Clamp (currentValue,
		                                minValue,
		                                maxValue);

		} else {
			
			float acc = diff > 0.0f ? acceleration : deceleration;
			float velocityDiff = acc * timeStep;

			velocity = Mathf.Clamp (velocity + velocityDiff,
			                        -maxVelocity,
			                        maxVelocity);
			
			float step = velocity * timeStep;
			
			if (dist < Mathf.Abs(step)) {
				// we reached the target
				currentValue = targetValue;
				velocity = 0.0f;
			} else {
				currentValue = Mathf.Clamp (currentValue + step,
				                            minValue,
				                            maxValue);
			}	
		}
	}
}

/// <summary>
/// Same approach over a wrapped range where maxValue meets minValue, moving whichever way round is
/// shorter; the 360 adjustments assume the range is 360 wide.
/// </summary>
[System.Serializable]
public class CircularSmoothApproachedValueWithDampen
{
	public float smoothTime = 1.0f;
	public float dampenStartDistance = 1.0f;
	public float snapTolerance = 0.00001f;
	public float maxVelocity = 1.0f;
	public float acceleration = 1.0f;
	public float deceleration = -1.0f;
	public float maxValue = 1.0f;
	public float minValue;
	public float targetValue;
	public float currentValue;
	public float velocity;

	public void Update(float newTarget,
	                   float timeStep)
	{
		targetValue = Mathf.Clamp(newTarget,
		                          minValue,
		                          maxValue);

		float forwardDist = newTarget - currentValue;
		float backwardDist = (currentValue - minValue) + (maxValue - newTarget);

		// With range 0 to 360, current 350 and target 10, forward is (360-350)+(10-0)=20 and
		// backward is 340, so it moves forward 20.
		if (newTarget < currentValue) {
			forwardDist = (maxValue - currentValue) + ( newTarget - minValue);
			backwardDist = currentValue - newTarget;
		}

		bool forward = true;
		float dist = forwardDist;
		if (forwardDist > backwardDist) {
			forward = false;
			dist = backwardDist;
		}

		// for speed...
		if (dist < snapTolerance) {
			currentValue = targetValue;
			velocity = 0.0f;
			return;
		}
		
		// Inside the dampen distance, the target is shifted by a full turn when the short way
		// crosses the wrap, so SmoothDamp heads across it rather than back around; e.g. 10 becomes
		// 370 from 350.
		if (dist <= dampenStartDistance) {
			// use smooth dampen

			if (forward && currentValue > newTarget) {
				Debug.Log("Moving FORWARD needs adjusting...");
				targetValue += 360.0f;
			} else if (!forward && currentValue < newTarget) {
				Debug.Log ("Moving BACKWARD needs adjusting...");
				targetValue -= 360.0f;
			}

			currentValue = Mathf.SmoothDamp(currentValue,
		                                    targetValue,
		                                    ref velocity,
		                                    smoothTime);

			if (currentValue > maxValue) {
				currentValue = minValue + (currentValue - maxValue);
			}
			if (currentValue < minValue) {
				currentValue = maxValue - (minValue - currentValue);
			}

		} else {

			// Forward uses acceleration and backward uses deceleration, which is negative by
			// default, so the sign of velocity follows the chosen direction.
			float acc = forward ? acceleration : deceleration;
			float velocityDiff = acc * timeStep;

			velocity = Mathf.Clamp (velocity + velocityDiff,
			                        -maxVelocity,
			                        maxVelocity);

			float step = velocity * timeStep;
			
			if (dist < Mathf.Abs(step)) {
				// we reached the target
				currentValue = targetValue;
				velocity = 0.0f;
			} else {
				currentValue += step;
				if (currentValue > maxValue) {
					currentValue = minValue + (currentValue - maxValue);
				}
				if (currentValue < minValue) {
					currentValue = maxValue - (minValue - currentValue);
				}
			}	
		}

	}
}

/// <summary>
/// Derives speed from the remaining distance instead of integrating it: speed = (1 - (1 -
/// dist/range)^power) * maxVelocity, so the value slows sharply as the target nears.
/// </summary>
[System.Serializable]
public class SymetricSmoothApproachedValueWithDampen
{
	public float smoothTime = 0.1f;
	public float dampenStartDistance = 0.1f;
	public float snapTolerance = 0.00001f;
	public float maxVelocity = 1.0f;
	public float power = 2.0f;
	public float maxValue = 1.0f;
	public float minValue = -1.0f;
	public float targetValue;
	public float currentValue;
	public float velocity;

	public void Reset()
	{
		currentValue = 0.0f;
		targetValue = 0.0f;
		velocity = 0.0f;
	}

	public void Update(float newTarget,
	                   float timeStep)
	{
		targetValue = Mathf.Clamp(newTarget,
		                          minValue,
		                          maxValue);
		float diff = targetValue - currentValue;
		float sign = Mathf.Sign(diff);

		float dist = Mathf.Abs(diff);

		// With the default range of -1 to 1 and power 2, a distance of 1 gives percDist 0.5 and a
		// speed of 0.75 * maxVelocity.
		float percDist = dist / (maxValue - minValue);
		float opercDist = 1.0f - percDist;

		// take the distance, invert it
		// raise it to a power
		// un-invert

		velocity = (        1.0f - (Mathf.Pow(opercDist, power))) * maxVelocity;

		// A zero or tiny distance yields near-zero speed, which snaps the value straight to the
		// target.
		if (velocity <= snapTolerance) {
			currentValue = targetValue;
			velocity = 0.0f;
			return;
		}

		float moveAmount = velocity * sign * timeStep;

		if (dist < Mathf.Abs(moveAmount)) {
			currentValue = targetValue;
			velocity = 0.0f;
		} else {
			currentValue = Mathf.Clamp (currentValue + moveAmount,
			                            minValue,
			                            maxValue);
		}	
	}
}


/// <summary>
/// Ramps currentForce toward input scaled by maxForce, adding acceleration when below it and
/// deceleration (negative by default) when above, and returns the new force.
/// </summary>
[System.Serializable]
public class InputControlledForceTracker
{
	public float currentForce;
	public float targetForce;

	public float maxForce = 1.0f;
	public float acceleration = 1.0f;
	public float deceleration = -1.0f;

	public float Update(float input,
		                 float timeDelta)
	{
		targetForce = input * maxForce;

		float diff = targetForce - currentForce;
		float dist = Mathf.Abs (diff);

		if (dist < 0.0001f) {
			currentForce = targetForce;
		} else {
			float acc = acceleration;
			if (diff < 0.0f) acc = deceleration;

			float velocity = acc * Time.deltaTime;

			currentForce += velocity;
		}

		return currentForce;
	}
}


/// <summary>
/// Drives an animated character's rotation, speed, Animator parameters and ground-following
/// movement in one Update per step; transform must be assigned, and so must animator whenever any
/// animController flag is set.
/// </summary>
[System.Serializable]
public class NPCMover
{
	/// <summary>
	/// When set, up is the direction from the world origin to the position, as for walking on a
	/// sphere centred there.
	/// </summary>
	public bool upFromPosition = false;

	public bool animControllerTurning = false;
	public bool animControllerRunning = false;
	public bool animControllerRunBlend = true;
	public bool animControllerMoving = true;
	public float currentSpeed = 0.0f;

	public Animator animator;

	public Transform transform;

	// The speed below which we should not move
	public float minSpeed = 0.1f;

	// Maximum speed of the NPC animal
	public float maxSpeed = 10.0f;

	// Speed when changing walk/run animations
	public float walkRunSplit = 3.0f;

	// Acceleration
	public float acceleration = 10.0f;

	// Deceleration
	public float deceleration = 10.0f;

	// Rotation tracker
	public RotationTracker rotationTracker = new RotationTracker();

	// Minimum angle to start turning animation
	public float minAngleDiffForTurning = 15.0f;

	// Is turning...?
	private bool turning = false;

	// Are we turning? If so, in what direction?
	private Turning turningState = Turning.not;

	// Are we running...?
	private bool running = false;

	// Actual velocity to move in a specific direction...
	public Vector3 targetVelocityWS = Vector3.zero;

	/// <summary>
	/// When set, both movement and idle grounding go through raycasts along -up instead of moving
	/// freely.
	/// </summary>
	public bool raycastMove = true;

	// For an enum representing turning state
	public enum Turning
	{
		not,left,right
	}

	public bool IsTurning {
		get {
			return turning;
		}
		set {
			turning = value;
		}
	}

	// Steps speed to target speed...
	// Claps to be between 0 and max speed...
	// Returns the amount to move forward...
	private float StepToTargetSpeed (float targetSpeed,
		                             float timeStep)
	{
		// Targets under minSpeed stop the NPC at once, without deceleration.
		if (targetSpeed < minSpeed) {
			currentSpeed = 0f;
			return 0f;
		}

		float speedDiff = targetSpeed - currentSpeed;

		bool wasDecelerating = false;

		if (Mathf.Abs(speedDiff) > 0.00000001f) {

			// Try to step...
			float speedChange = acceleration;

			if (speedDiff < 0.0f) {
				// Here deceleration is stored positive and negated, unlike the negative defaults
				// in the trackers above.
				speedChange = -deceleration;
				wasDecelerating = true;
			}

			float speedStep = speedChange * timeStep;

			if (Mathf.Abs(speedStep) > Mathf.Abs(speedDiff)) {
				currentSpeed = targetSpeed;
			} else {
				currentSpeed += speedStep;
			}
						
		}  else {
			currentSpeed = targetSpeed;
		}

		currentSpeed = Mathf.Clamp (currentSpeed,
		                            0.0f,
		                            maxSpeed);

		// Falling below minSpeed cuts speed to zero only while slowing down, so accelerating from
		// rest can pass through low speeds.
		if (wasDecelerating) {
			if (currentSpeed < minSpeed) {
				currentSpeed = 0.0f;
			}
		}

		// Returns the distance for this step; e.g. a speed of 2 heading toward 5 with acceleration
		// 10 over 0.1 s becomes 3, and 0.3 is returned.
		return currentSpeed * timeStep;
	}

	public Vector3 Update (
		Vector3 targetDirection,
	    float targetSpeed,
		float timeStep
		)
	{
		targetDirection.Normalize();

		Vector3 up = (upFromPosition) ? transform.position.normalized : Vector3.up;

		Quaternion targetRot = Utils.LookRotationUpPriority(targetDirection,
		                                                    up);

		// Passes false, so the orientation built from up is used as given.
		return Update (targetRot, 
		               targetSpeed,
		               timeStep,
		               up,
		               false);

	}

	public Vector3 Update (Quaternion targetOrientationWS,
	                       float targetSpeed,
	                       float timeStep,
	                       Vector3 up,
	                       bool restrictToUpVectorPlane = true)
	{
		Vector3 targetDirection = targetOrientationWS * Vector3.forward;

		if (up == Vector3.zero) {
			up = (upFromPosition) ? transform.position.normalized : Vector3.up;
		}

		if (restrictToUpVectorPlane) {
			targetOrientationWS = 
				Utils.LookRotationUpPriority(targetDirection,
				                     up);
			targetDirection = targetOrientationWS * Vector3.forward;
		}

		targetVelocityWS = targetDirection * targetSpeed;

		bool wasStopped = currentSpeed <= 0.0001f;
		bool wasTurning = turning;

		float angleBetweenOrientations = Quaternion.Angle (rotationTracker.current,
		                               targetOrientationWS);

		// The gap is measured before the tracker turns this step; above minAngleDiffForTurning,
		// the NPC is treated as turning.
		if (angleBetweenOrientations > minAngleDiffForTurning) {
			turning = true;
		} else {
			turning = false;
		}

		rotationTracker.Update (targetOrientationWS,
		                        timeStep);
		
		if (animControllerTurning)
		{
			// Animator calls happen only on transitions, and turningState stops the same turn
			// trigger from firing every frame.
			if (wasTurning && !turning) {
				// We were turning, but we are no longer.
				// We must have finished our turn
				animator.SetBool ("Turning", false);
				turningState = Turning.not;
				
			} else if (turning) {
				// We are turning
				animator.SetBool ("Turning", true);
				
				// to determine whether we are turning left and right
				// we use the cross product
				
				Vector3 fwdA = rotationTracker.current * Vector3.forward;
				Vector3 fwdB = targetOrientationWS * Vector3.forward;
				
				Vector3 zcrossA = Vector3.Cross(fwdA, fwdB);
				
				// A positive y on forward cross target means the target lies to the right about
				// world y, e.g. (0,0,1) cross (1,0,0) = (0,1,0); world y is used even when up
				// comes from position.
				if (zcrossA.y > 0.0f) {
					// we are turning right...
					if (turningState != Turning.right) {
						// only set a trigger if we were previously not turning right
						animator.SetTrigger ("Turn Right");
						turningState = Turning.right;
					}
				} else {
					// we are turning left...
					if (turningState != Turning.left) {
						// only set a trigger if we were previously not turning left
						animator.SetTrigger("Turn Left");
						turningState = Turning.left;
					}
				}
				
			}
		}

		// Turns happen in place: the speed target drops to zero, so the NPC decelerates until the
		// angle is back within range.
		if (turning) {
			targetSpeed = 0.0f;
		}

		StepToTargetSpeed(targetSpeed, timeStep);
		
		bool nowStopped = currentSpeed <= 0.0001f;
		
		if (animControllerMoving) {
			if (!wasStopped && nowStopped) {
				animator.SetBool ("Moving", false);
				CustomEvents.FireAnimalStoppedMoving(this);
			} else if (wasStopped && !nowStopped) {
				animator.SetBool ("Moving", true);
				// The started-moving event fires only when motion resumes on the same step that a
				// turn ended.
				if (wasTurning && !turning) {
					CustomEvents.FireAnimalStartedMoving(this);
				}
			}
		}

		bool wasRunning = running;
		running = currentSpeed > walkRunSplit;
		
		if (wasRunning != running && animControllerRunning) {
			animator.SetBool ("Running", running);
		}
		
		if(animControllerRunBlend)
		{
			// Fraction of the walk-to-max range, e.g. a split of 3, a max of 10 and a speed of 6.5
			// give 0.5; walking speeds clamp to 0.
			float blendMix = Mathf.Clamp01((currentSpeed - walkRunSplit) / (maxSpeed - walkRunSplit));
			animator.SetFloat("RunBlend", blendMix);
		}

		Vector3 resultMotion = Vector3.zero;

		if (!nowStopped) {

			// Motion follows the tracker's current facing, not the target direction, so a turning
			// NPC moves along the way it faces.
			Vector3 targetDirectionalVelocity = rotationTracker.current * Vector3.forward;

			Vector3 motion = targetDirectionalVelocity * currentSpeed * timeStep;

			if (raycastMove) {

				transform.position = Utils.RaycastMoveWorldSpace(transform.position,
		                                                      motion,
		                                                      -up);

			} else {

				transform.position += motion;
			}

			resultMotion = motion;
		} else {
			// if we are stopped...

			if (raycastMove) {

				// Even when stopped, the position is dropped onto whatever the downward ray hits;
				// on a miss, this is logged and the position is left unchanged.
				RaycastHit?rchit = Utils.RayCastWorldOrEnvObjects(transform.position,
				                                                  -up);

				if (!rchit.HasValue) {
					Debug.Log ("Failed to raycast world at position: " + transform.position);
				} else {
					transform.position = rchit.Value.point;
				}

			}
		}

		transform.rotation = rotationTracker.current;

		// Zero when stopped; otherwise this step's displacement before any raycast adjustment.
		return resultMotion;

	}
}
