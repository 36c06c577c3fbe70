/*
 * Derives velocity and acceleration by finite differences from per-step position changes, keeping
 * the previous step's values so callers can tell speeding up, slowing down or standing still.
 */
using UnityEngine;

[System.Serializable]
public class VelocityTracker
{
	public Vector3 velocity = Vector3.zero;
	public Vector3 lastVelocity = Vector3.zero;
	public Vector3 acceleration = Vector3.zero;
	public Vector3 lastAcceleration = Vector3.zero;
	
	public float velocityMag;
	public float lastVelocityMag;
	
	public float movingVelocityThreshold = 0.0000001f;
	public VelocityTracker ()
	{
	}
	public void Update(Vector3 newPositionDiff, float timeStep){
		Vector3 newVelocity = newPositionDiff/timeStep;
		// Acceleration is taken against the stored velocity before it is replaced, so the first
		// Update compares with zero; a timeStep of zero gives infinite or NaN components.
		Vector3 newAcceleration = (newVelocity - velocity)/timeStep;
		lastVelocity = velocity;
		lastAcceleration = acceleration;
		lastVelocityMag = velocityMag;
		velocity = newVelocity;
		acceleration = newAcceleration;
		velocityMag = velocity.magnitude;
	}
	
	public bool IsSpeedingUp{
		get{
			return velocityMag > lastVelocityMag;
		}
	}
	
	public bool IsSlowingDown{
		get{
			return velocityMag < lastVelocityMag;
		}
	}
	
	public bool IsMoving{
		get{
			return velocityMag > movingVelocityThreshold;
		}
	}
	
	public bool IsStill{
		get{
			return velocityMag <= movingVelocityThreshold;
		}
	}
	
	public bool GetIsMovingProjected(Vector3 up)
	{
		return Vector3.ProjectOnPlane(velocity, up).magnitude > movingVelocityThreshold;
	}
}
