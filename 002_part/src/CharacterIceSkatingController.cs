/*
 * Moves the character on ice through the same CharacterPhysicsController hooks, keeping momentum
 * instead of stopping. With input, force and a speed cap scale with the stick; without it, the
 * force decays toward zero over several calls. Jumps follow ascending, descending and landing
 * flags with no cooldown. The animator receives On Ice and Off Ice triggers on enable and disable,
 * a Moving bool, a D-pad magnitude and a stop trigger when input is released at speed.
 */
using UnityEngine;
using System.Collections;

public class CharacterIceSkatingController : CharacterPhysicsController {
	private bool onIce;
	private float moveInputScale;
	private float turnInputScale;

	public float maxMoveForce = 100;
	public float maxMoveSpeed = 7;

	public float maxJumpForce = 200;
	public float maxJumpSpeed = 12;

	public float maxTurnSpeed = 1;
	private bool jumpInput = false;

	private float moveForce = 0;
	private float speedY = 0;

	private bool stopping = false;
	private bool jumping = false;
	private bool jumpAscending = false;
	private bool jumpDescending = false;
	private bool jumpLanding = false;
	private void OnEnable() {
		characterAnimator.SetTrigger("On Ice");
	}

	private void OnDisable() {
		characterAnimator.SetTrigger("Off Ice");
	}

	protected override void UpdateController() {
		base.UpdateController();
		if(Mathf.Abs(moveInputScale) > 0.1f) {
			characterAnimator.SetBool("Moving", true);
		}else {
			characterAnimator.SetBool("Moving", false);
			// Plays the stop only at 75% of maxMoveSpeed or more (5.25 with the default 7); the
			// stopping flag keeps a second coroutine from starting.
			if (body.velocity.magnitude >= maxMoveSpeed * 0.75f && !stopping) {
				StartCoroutine(SkateStopCoroutine());
			}
		}

		characterAnimator.SetFloat("DPad Y Abs", Mathf.Abs(moveInputScale));
	}

	protected override void UpdateMovement() {
		base.UpdateMovement();
		horizontalVelocity = body.velocity;

		if (Mathf.Abs(moveInputScale) > 0.1f) {
			moveForce = moveInputScale * maxMoveForce;
			body.AddForce(forwardDir * moveForce, ForceMode.Acceleration);
			if(horizontalVelocity.magnitude > maxMoveSpeed * Mathf.Abs(moveInputScale)) {
				horizontalVelocity = horizontalVelocity.normalized * Mathf.Abs(moveInputScale) * maxMoveSpeed;
			}
		}else {
			// Each call keeps 90% of the force, e.g. 100, 90, 81, so the glide fades over calls
			// rather than over seconds.
			moveForce = Mathf.Lerp(moveForce, 0, 0.1f);
			body.AddForce(forwardDir * moveForce, ForceMode.Acceleration);
			if (horizontalVelocity.magnitude > maxMoveSpeed) {
				horizontalVelocity = body.velocity.normalized * maxMoveSpeed;
			}
		}
		//add force if jumped
		if (jumpInput && !jumping) {
			// Uses the default force mode, so unlike the movement force this push depends on the
			// body's mass.
			body.AddForce(transform.up * maxJumpForce);
			jumping = true;
			jumpAscending = false;
			jumpDescending = false;
			jumpLanding = false;
		}

		//Jumping ascending motion.
		if (jumping && colliderOffGround && !jumpAscending) {
			jumpAscending = true;
		}

		//Jumping descending motion.
		if (jumpAscending) {
			if (body.velocity.y < 0) {
				jumpDescending = true;
				jumpAscending = false;
			}
		}

		//Landing motion.
		if (jumpDescending && colliderLanding) {
			jumpLanding = true;
			jumpDescending = false;
		}

		//Jump finished.
		if (jumpLanding && !colliderOffGround) {
			jumpLanding = false;
			jumping = false;
		}

		// The vertical speed of the live body is kept only while jumping; otherwise the y captured
		// at the start of this update is restored.
		speedY = body.velocity.y;
		if (!jumping) {
			speedY = horizontalVelocity.y;
		}
		horizontalVelocity.y = speedY;
		body.velocity = horizontalVelocity;
		body.angularVelocity = transform.up * turnInputScale * maxTurnSpeed;

	}

	private IEnumerator SkateStopCoroutine() {
		stopping = true;
		characterAnimator.SetTrigger("Ice Skate Stop");
		// Waits while layer 0's current state is named Ice Skate Stop, then 3 more seconds before
		// another stop can begin.
		while (characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Ice Skate Stop")) {
			yield return null;
		}
		yield return new WaitForSeconds(3);
		stopping = false;
		yield return null;
	}

	protected override void UpdatePlayerInput(IInputStateContext context) {
		base.UpdatePlayerInput(context);
		moveInputScale = context.InputState.DPadInput.Value.y;
		turnInputScale = context.InputState.DPadInput.Value.x;
		jumpInput = context.InputState.ActionButtonInput.IsPressed;
	}

	protected override void UpdateConstraints() {
		base.UpdateConstraints();
		if (Mathf.Abs(turnInputScale) < 0.1f) {
			body.constraints = body.constraints | RigidbodyConstraints.FreezeRotationY;
		}
	}

	public bool OnIce {
		get { return true; }
		set { onIce = value; }
	}
}
