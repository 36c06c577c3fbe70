using UnityEngine;
[System.Serializable]
public class LimitedPhysicalValue2d{
	
	public Vector2 value = Vector2.zero;
	public Vector2 previousValue = Vector2.zero;
	public Vector2 velocity = Vector2.zero;
	public Vector2 acceleration = Vector2.zero;
	public float maxVelocityMagnitude = float.MaxValue;
	public float maxAccelerationMagnitude = float.MaxValue;
	
	public LimitedPhysicalValue2d(float maxVel, float maxAccel)
	{
		maxVelocityMagnitude = maxVel;
		maxAccelerationMagnitude = maxAccel;
	}
	
	public Vector2 Value{
		get{
			return value;
		}
	}
	
	public Vector2 PreviousValue{
		get{
			return previousValue;
		}
	}
	
	public Vector2 Velocity{
		get{
			return velocity;
		}
	}
	
	public Vector2 Acceleration{
		get{
			return acceleration;
		}
		set{
			acceleration = ClampLength(value, maxAccelerationMagnitude);
		}
	}
	
	public float MaxVelocityMagnitude{
		get{
			return maxVelocityMagnitude;
		}
		set{
			maxVelocityMagnitude = value;
		}
	}
	
	public float MaxAccelerationMagnitude{
		get{
			return maxAccelerationMagnitude;
		}
		set{
			maxAccelerationMagnitude = value;
		}
	}
	
	
	/// <summary>
	/// The length is clamped but the direction is kept, e.g. (6,8) with limit 5 becomes (3,4).
	/// </summary>
	Vector2 ClampLength(Vector2 v, float maxLength)
	{
		if(v.magnitude <= maxLength)
			return v;
		return v.normalized*maxLength;
	}
	
	public Vector2 Update(bool accelerating, float timeStep)
	{
		if(accelerating)
			return Update(acceleration, timeStep);
		else
			return Update(Vector2.zero, timeStep);
	}
	
	public Vector2 Update(float accelerationScale, float timeStep)
	{
		return Update(acceleration*accelerationScale, timeStep);
	}
	
	public Vector2 Update(Vector2 acceleration, float timeStep)
	{
		previousValue = value;
		
		// Clamps the applied acceleration without overwriting the stored one, so Update(bool) and
		// the scaled Update keep using the value set through Acceleration.
		Vector2 applied = ClampLength(acceleration, maxAccelerationMagnitude);
		
		value += velocity*timeStep;//this is basically a) the euler method and b) verlet since we use current velocity to calculate updated position
		
		velocity += applied*timeStep;//updated velocity is used for next position computation. 
		
		velocity = ClampLength(velocity, maxVelocityMagnitude);
		
		return value;
	}
	
}
