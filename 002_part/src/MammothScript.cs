/*
 * Makes a creature flee from a player target. Once still, it starts moving within scareRadius and
 * plays its AudioSource; while moving, it keeps speeding up inside settleRadius and slows to a
 * stop beyond it. Update chooses to accelerate or decelerate from the distance, then
 * UpdatePositionAndOrientation moves it. With SharedProperties assigned, each step is projected
 * back onto a sphere of radius EarthSize around the origin, and the facing turns gradually toward
 * the flee direction. The model is turned to look along the negated travel direction, hence the
 * negations in Start and in each rotation call.
 */
using UnityEngine;

public class MammothScript : MonoBehaviour
{
    CharacterController characterController;
	public SharedProperties sharedProperties;
	public GameObject playerTarget;
	public Animator animator;

	public float curSpeed;
	Vector3 currentDirection;

	Vector3 directionAwayFromPlayerN;

	bool moving = false;
	public bool Moving {
		get{ return moving;}
		set {
			// The Animator parameter is written only when the value actually changes.
			if (moving != value) {
				moving=value;
				animator.SetBool("Moving",value);
			}
				}
	}

		/// <summary>
		/// With the defaults, a still creature starts fleeing under 600 units away and a moving one
		/// stops only beyond 700, so it does not flicker at a single boundary.
		/// </summary>
		public float scareRadius=600;
		public float settleRadius=700;
	public float acceleration = 6000;
	public float maxSpeed = 700;

	public float turnSpeed = 180;//degrees per second

	// Use this for initialization
	void Start () {
       
		characterController = GetComponent<CharacterController>();

		currentDirection = -transform.localToWorldMatrix.GetColumn(2).normalized;
		transform.rotation = Utils.LookRotationUpPriority(-currentDirection, transform.position.normalized);
	}

	void Accelerate()
	{
		// Example: acceleration 6000 at 60 fps adds 100 per frame, so speed reaches maxSpeed 700
		// after 7 frames.
		curSpeed+=acceleration * Time.deltaTime;
		curSpeed = Mathf.Clamp(curSpeed,0,maxSpeed);
		if(curSpeed>0)
			Moving=true;
	}
	void Decelerate()
	{
		
		curSpeed -= acceleration * Time.deltaTime;
		curSpeed = Mathf.Clamp(curSpeed,0,maxSpeed);
		// Snaps tiny leftover speeds to zero so that Moving can turn off.
		if(curSpeed<0.0001f)
			curSpeed=0;

		if(curSpeed==0)
			Moving=false;

	}

	void UpdatePositionAndOrientation()
	{
		Vector3 finalMovement = directionAwayFromPlayerN * curSpeed * Time.deltaTime;
		if(characterController)
		{
			// SimpleMove takes a per-second velocity, so deltaTime is not applied here, unlike
			// finalMovement.
			characterController.SimpleMove(directionAwayFromPlayerN * curSpeed);
			transform.rotation = Quaternion.LookRotation(-directionAwayFromPlayerN,Vector3.up);
		}

		if(sharedProperties!=null)
		{
			Vector3 nextPos = transform.position + finalMovement;
			// Normalizing and rescaling puts the creature back on the sphere surface; nextPos
			// starts from the position after any controller move.
			transform.position =nextPos.normalized* sharedProperties.EarthSize;

			if (moving) {
				// Turns at most turnSpeed degrees per second, e.g. 180 at 60 fps is 3 degrees per
				// frame.
				currentDirection = Vector3.RotateTowards (currentDirection, directionAwayFromPlayerN, turnSpeed * Mathf.Deg2Rad * Time.deltaTime , 1);
				transform.rotation = Utils.LookRotationUpPriority (-currentDirection, transform.position.normalized);
			}
			
		}
	}
	// Update is called once per frame
	void Update ()
	{
		Vector3 fromToVector = (transform.position-playerTarget.transform.position);
		float fromToMagnitude = fromToVector.magnitude;

		directionAwayFromPlayerN = fromToVector.normalized;
		if(moving)
		{
			bool inSettleRadius = fromToMagnitude<settleRadius;
			if(inSettleRadius==true)
			{
				Accelerate();
			}
			else
			{	
				Decelerate();
			}
		}
		else
		{
			bool inScareRadius = fromToMagnitude<scareRadius;
			if(inScareRadius==true)
			{
				// The sound plays only when fleeing begins and only if it is not already playing.
				if(GetComponent<AudioSource>().isPlaying==false)
				{
				GetComponent<AudioSource>().Play();
				}
				Accelerate();
			}
			else
			{
				Decelerate();
			}
		}
	
		UpdatePositionAndOrientation();

	}
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position,scareRadius);
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position,settleRadius);
	}
}
