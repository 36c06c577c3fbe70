/*
 * Steps one velocity toward a target, by acceleration when raising it and by deceleration when
 * lowering it, snapping instead of overshooting and clamping to ±maxVelocity; each step returns
 * the distance covered, velocity times timeStep.
 */
using UnityEngine;

[System.Serializable]
public class LimitedVelocity{
	public float velocity;
	public float maxVelocity = float.MaxValue;
	public float acceleration = 10;
	public float deceleration = 10;
	/// <summary>
	/// The constructor defaults replace the field initializers, so a default instance decelerates
	/// at 2, not 10.
	/// </summary>
	public LimitedVelocity(float maxVelocity = 1, float acceleration = 10, float deceleration = 2){
		this.maxVelocity = maxVelocity;
		this.acceleration = acceleration;
		this.deceleration = deceleration;
	}
	public void Stop(){
		velocity = 0;
	}
	public float StepToTargetVelocityByScaling(float maxVelocityScale, float timeStep){
		return StepToTargetVelocity(maxVelocityScale*maxVelocity, timeStep);
	}
	public float StepToTargetVelocity(float targetVelocity, float timeStep){
		float velocityDiff = targetVelocity - velocity;
		if(Mathf.Abs(velocityDiff) > 0.00000001f){
			float cAcceleration = acceleration;
			if(velocityDiff < 0)
				cAcceleration = -deceleration;
			
			float newVelocityDiff = cAcceleration*timeStep;
			if(Mathf.Abs(newVelocityDiff) > Mathf.Abs(velocityDiff)){
				velocity = targetVelocity;
			}else{
				velocity += newVelocityDiff;
			}
		}else{
			velocity = targetVelocity;
		}
		velocity = Mathf.Clamp(velocity, -maxVelocity, maxVelocity); 
		return velocity*timeStep;
	}
	
}
