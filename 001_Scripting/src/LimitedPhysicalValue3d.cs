using UnityEngine;
[System.Serializable]
public class LimitedPhysicalValue3d{
	
	public Vector3 value = Vector3.zero;
	public Vector3 previousValue = Vector3.zero;
	public Vector3 velocity = Vector3.zero;
	public Vector3 acceleration = Vector3.zero;
	public float maxVelocityMagnitude = float.MaxValue;
	public float maxAccelerationMagnitude = float.MaxValue;
	
	public LimitedPhysicalValue3d(float maxVel, float maxAccel)
	{
		maxVelocityMagnitude = maxVel;
		maxAccelerationMagnitude = maxAccel;
	}
	
	public Vector3 Value{
		get{
			return value;
		}
	}
	
	public Vector3 PreviousValue{
		get{
			return previousValue;
		}
	}
	
	public Vector3 Velocity{
		get{
			return velocity;
		}
	}
	
	public Vector3 Acceleration{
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
	/// The length is clamped but the direction is kept, e.g. (0,6,8) with limit 5 becomes (0,3,4).
	/// </summary>
	Vector3 ClampLength(Vector3 v, float maxLength)
	{
		if(v.magnitude <= maxLength)
			return v;
		return v.normalized*maxLength;
	}
	
	public Vector3 Update(bool accelerating, float timeStep)
	{
		if(accelerating)
			return Update(acceleration, timeStep);
		else
			return Update(Vector3.zero, timeStep);
	}
	
	public Vector3 Update(float accelerationScale, float timeStep)
	{
		return Update(acceleration*accelerationScale, timeStep);
	}
	
	public Vector3 Update(Vector3 acceleration, float timeStep)
	{
		previousValue = value;
		
		// Clamps the applied acceleration without overwriting the stored one, so Update(bool) and
		// the scaled Update keep using the value set through Acceleration.
		Vector3 applied = ClampLength(acceleration, maxAccelerationMagnitude);
		
		value += velocity*timeStep;//this is basically a) the euler method and b) verlet since we use current velocity to calculate updated position
		
		velocity += applied*timeStep;//updated velocity is used for next position computation. 
		
		velocity = ClampLength(velocity, maxVelocityMagnitude);
		
		return value;
	}
	
}
