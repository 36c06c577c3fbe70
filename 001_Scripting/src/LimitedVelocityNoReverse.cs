/*
 * Steps a velocity toward a target, like a plain target-velocity stepper, but treats minVelocity
 * as a floor. A target below it stops the velocity at once, and a braking step that ends below it
 * drops the velocity to zero.
 */
using UnityEngine;

[System.Serializable]
public class LimitedVelocityNoReverse{
	public float velocity;
	public float minVelocity;
	public float maxVelocity = float.MaxValue;
	public float acceleration = 10;
	public float deceleration = 10;
	public LimitedVelocityNoReverse(float maxVelocity = 1, float acceleration = 10, float deceleration = 2){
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
		// A target under minVelocity, which defaults to 0, stops at once and covers zero distance
		// instead of decelerating.
		if(targetVelocity < minVelocity){
			velocity = 0f;
			return 0f;
		}
		
		float velocityDiff = targetVelocity - velocity;
		// brake marks a step that lowers velocity; only such steps are cut to zero by the later
		// minVelocity check.
		bool brake = false;
		if(Mathf.Abs(velocityDiff) > 0.00000001f){
			float cAcceleration = acceleration;
			if(velocityDiff < 0){
				cAcceleration = -deceleration;
				brake = true;
			}
			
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
		
		if(brake && velocity < minVelocity){
			velocity = 0f;
		}
		
		return velocity*timeStep;
	}
}
