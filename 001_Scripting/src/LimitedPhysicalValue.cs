/*
 * Integrates a scalar value from a velocity and an acceleration, clamping acceleration to
 * ±maxAcceleration and velocity to ±maxVelocity. The Update variants drive it by an acceleration
 * and return the new value. The UpdateByVelocity variants steer velocity toward a target and
 * return only this step's change in value.
 */
using UnityEngine;
[System.Serializable]
public class LimitedPhysicalValue{

	public float value;
	public float previousValue;
	public float velocity;
	public float acceleration;
	public float deceleration;
	public float maxVelocity = float.MaxValue;
	public float maxAcceleration = float.MaxValue;
	
	public LimitedPhysicalValue(float maxVelocity, float maxAcceleration)
	{
		this.maxVelocity = maxVelocity;
		this.maxAcceleration = maxAcceleration;
	}
	
	public float Value{
		get{
			return value;
		}
	}
	
	public float PreviousValue{
		get{
			return previousValue;
		}
	}
	
	public float Velocity{
		get{
			return velocity;
		}
	}
	
	public float Acceleration{
		get{
			return acceleration;
		}
		set{
			acceleration = Mathf.Clamp(value, -maxAcceleration, maxAcceleration);
		}
	}
	
	public float MaxVelocity{
		get{
			return maxVelocity;
		}
		set{
			maxVelocity = value;
		}
	}
	
	public float MaxAcceleration{
		get{
			return maxAcceleration;
		}
		set{
			maxAcceleration = value;
		}
	}
	
	public float Update(bool accelerating, float timeStep)
	{
		if(accelerating)
			return Update(acceleration, timeStep);
		else
			return Update(deceleration, timeStep);
	}
	
	public float UpdateScaled(float accelerationScale, float timeStep)
	{
		return Update(acceleration*accelerationScale, timeStep);
	}
	
	public float Update(float accel, float timeStep)
	{
		previousValue = value;
		
		accel = Mathf.Clamp(accel, -maxAcceleration, maxAcceleration);
		
		// Value advances with the velocity from before this step, so a new acceleration first
		// shows in value on the next call.
		value += velocity*timeStep;
		velocity += accel*timeStep;
		
		velocity = Mathf.Clamp(velocity, -maxVelocity, maxVelocity);
		
		return value;
	}

	public float UpdateByVelocityScale(float velocityScale, float timeStep){
		return UpdateByVelocity(velocityScale*maxVelocity, timeStep);
	}
	
	public float UpdateByVelocity(float targetVelocity, float timeStep){
		previousValue = value;
		float velocityDiff = targetVelocity - velocity;
		if(Mathf.Abs(velocityDiff) > 0.000001f){
			float cAcceleration = acceleration;
			// Raising velocity uses acceleration and lowering it uses deceleration; e.g. velocity
			// 2, target 5, acceleration 4 and timeStep 0.5 give a step of 2, so velocity becomes 4
			// and the value grows by 2.
			if(velocityDiff < 0)
				cAcceleration = -deceleration;
			
			float newVelocityDiff = cAcceleration*timeStep;
			// When this step would pass the target, velocity snaps to it; e.g. a remaining
			// difference of 1 with a step of 2 sets velocity exactly to the target.
			if(Mathf.Abs(newVelocityDiff) > Mathf.Abs(velocityDiff)){
				velocity = targetVelocity;
			}else{
				velocity += newVelocityDiff;
			}
		}else{
			velocity = targetVelocity;
		}
		velocity = Mathf.Clamp(velocity, -maxVelocity, maxVelocity); 
		float valueIncrement = velocity*timeStep;
		value += valueIncrement;
		return valueIncrement;
	}
	
}
