using UnityEngine;

public class CharacterTrampolineController : CharacterPhysicsController 
{
	private bool jumping;
	private bool jumpAscending;
	private bool jumpDescending;
	
	public float maxJumpForce = 1000;
	public float maxMoveForce = 100;
	public float maxMoveSpeed = 7;
	public float maxTorque = 20;
	public float maxTurnSpeed = 1;
	
	private float movementInputScale;
	private float turnInputScale;
	
	private void OnEnable()
	{
		StartTrampolineJump();
	}
	
	protected override void UpdateMovement()
	{
		base.UpdateMovement();
		UpdateTrampolineJump();
	}
	
	public void StartTrampolineJump()
	{
		jumping = true;
		jumpAscending = false;
		jumpDescending = false;
		
		// Clearing velocity first means every bounce starts from rest, so each launch reaches the
		// same height whatever motion came before.
		body.velocity = Vector3.zero;
		body.AddForce(transform.up * maxJumpForce, ForceMode.Acceleration);
		
		characterAnimator.SetTrigger("Tramp Jump Up");
	}
	
	private void UpdateTrampolineJump()
	{
		if(!jumping)
			return;
		
		//If our rigidbody is moving upward, the character is in the ascending phase of the jump
		if(body.velocity.y > 0 && !jumpAscending)
			jumpAscending = true;
		
		//If we're moving upward and our rigidbody's velocity is zero or less, we've hit the peak of the jump
		if(jumpAscending)
		{
			// The peak is the first frame after ascending where vertical speed is no longer
			// positive; only then can a landing end the jump.
			if(body.velocity.y <= 0)
			{
				jumpDescending = true;
				jumpAscending = false;
			}
		}
		
		//Once we start landing, and we've hit the colliderLanding marker collider, finish the landing
		if(jumpDescending && colliderLanding)
		{
			EndTrampolineJump();
		}
		
		//Insert movement forces and torques
		if(Mathf.Abs(movementInputScale) > 0)
		{
			body.AddForce(transform.forward * movementInputScale * maxMoveForce, ForceMode.Acceleration);
		}
		
		Vector3 lateralMovement = body.velocity;
		lateralMovement.y = 0;
		// The speed cap scales with stick deflection, so releasing the D-pad clamps horizontal
		// speed to zero. For example, maxMoveSpeed 7 with input 0.5 allows 3.5.
		if(lateralMovement.magnitude > maxMoveSpeed * Mathf.Abs(movementInputScale))
		{
			lateralMovement = lateralMovement.normalized * maxMoveSpeed * Mathf.Abs(movementInputScale);
		}
		Vector3 newVelocity = lateralMovement;
		// Only the horizontal part is capped; vertical speed is kept so gravity and the bounce are
		// untouched.
		newVelocity.y = body.velocity.y;
		body.velocity = newVelocity;
		
		body.AddTorque(transform.up * maxTorque * turnInputScale);
		
		// Turning is capped the same way, and zero turn input stops any spin. The override keeps
		// only rotation about the character's up axis.
		if(body.angularVelocity.magnitude > maxTurnSpeed * Mathf.Abs(turnInputScale))
		{
			body.angularVelocity = transform.up * maxTurnSpeed * turnInputScale;
		}
	}
	
	protected override void UpdatePlayerInput(IInputStateContext context) 
	{
		base.UpdatePlayerInput (context);
		
		movementInputScale = context.InputState.DPadInput.Value.y;
		turnInputScale = context.InputState.DPadInput.Value.x;
	}
	
	private void EndTrampolineJump()
	{
		jumping = false;
		jumpAscending = false;
		jumpDescending = false;
		
		characterAnimator.SetTrigger("Tramp Jump Land");
		
		// Hands physics back to the default controller once the landing animation is triggered.
		playerController.SetCharacterPhysicsDefault();
	}
}
