/*
 * Drives walking, turning and jumping on a rigidbody through the hook methods
 * CharacterPhysicsController overrides. UpdatePlayerInput caches the D-pad and the action button.
 * UpdateMovement clears moveForce, runs the jump step, applies the movement force, clamps velocity
 * and sets the angular velocity. A jump moves through start, ascending, descending, landing and
 * complete, using the base class's ground and landing flags. When a jump completes, a cooldown
 * starts, and UpdateController counts it down.
 */
using UnityEngine;

public class CharacterDefaultMoveController : CharacterPhysicsController {
	public bool onGlobe = false;

	private float movementInputScale;
	private float turnInputScale;

	public float maxMoveForce = 200;
	public float maxMoveForceJumping = 80;
	public float maxMoveSpeed = 8;
	public float maxTurnSpeed = 4.5f;
	public float maxTurnSpeedJumping = 1.5f;

	public float maxJumpForce = 400;
	public float maxJumpSpeed = 7;

	public float jumpCooldownTime = 0.25f;
	private float jumpCooldown = 0;
	private bool jumpInput = false;
	private bool jumping = false;
	private bool wallJumping = false;
	private bool jumpAscending = false;
	private bool jumpDescending = false;
	private bool jumpLanding = false;

	private Vector3 moveForce = Vector3.zero;
	private Vector3 correctedVelocity = Vector3.zero;
	private float moveSpeed = 0;
	private float turnSpeed = 0;

	private bool jumpEnabled = true;
	private bool moveEnabled = true;
	private bool turnEnabled = true;

	protected override void UpdateController() {
		base.UpdateController();

		// Counts the cooldown down and keeps it within 0 to jumpCooldownTime, so CanJump sees 0
		// once it has elapsed.
		jumpCooldown -= Time.deltaTime;
		jumpCooldown = Mathf.Clamp(jumpCooldown, 0, jumpCooldownTime);
	}

	protected override void UpdateMovement() {
		base.UpdateMovement();

		// UpdateJump must run before UpdateMovementForces, because the jump force is only added to
		// moveForce here and is applied there.
		moveForce = Vector3.zero;

		//Jump.
		UpdateJump();

		//Movement.
		UpdateMovementForces();

		// Turn
		UpdateTurn();
	}

	private void UpdateMovementForces() {
		if (body == null) {
			return;
		}

		//Calculate movement forces.
		if (CanMove()) {
			float forceScale = maxMoveForce;
			//Change forward direction if jumping so we can turn in air.
			if (jumping) {
				// In the air, forward follows the current facing so turning mid-jump changes the
				// push direction; with no input, no force is added.
				forwardDir = transform.forward;

				if (Mathf.Abs(movementInputScale) > 0) {
					forceScale = maxMoveForceJumping;
				} else {
					forceScale = 0;
				}
			}

			// Applied with ForceMode.Acceleration, so the push does not depend on the body's mass.
			moveForce += forwardDir * movementInputScale * forceScale;
		}

		//Add movement forces.
		body.AddForce(moveForce, ForceMode.Acceleration);

		//Limit movement speed based on max speed and input speed.
		correctedVelocity = body.velocity;
		// Speed cap scales with input, e.g. input 0.5 and maxMoveSpeed 8 give 4; the cap is
		// checked against the full velocity, including y.
		moveSpeed = maxMoveSpeed * Mathf.Abs(movementInputScale);
		//If we are jumping, limit our movement speed to horizontal movement at the start.
		if (jumping && movementInputScale == 0) {
			// horizontalVelocity still holds the previous call's value here, so a jump without
			// input keeps its earlier horizontal speed as the cap.
			moveSpeed = horizontalVelocity.magnitude;
		}
		if (correctedVelocity.magnitude > moveSpeed) {
			correctedVelocity = body.velocity.normalized * moveSpeed;
		}

		//Limit y velocity.
		float calculatedYSpeed = body.velocity.y;
		// Airborne while jumping, upward speed is capped at maxJumpSpeed; airborne without a jump,
		// any upward speed is removed; on the ground, the clamped y is used.
		if (colliderOffGround) {
			if (jumping) {
				if (calculatedYSpeed > maxJumpSpeed) {
					calculatedYSpeed = maxJumpSpeed;
				}
			}
			else if (calculatedYSpeed > 0) {
				calculatedYSpeed = 0;
			}
		} else {
			calculatedYSpeed = correctedVelocity.y;
		}

		body.velocity = new Vector3(correctedVelocity.x, calculatedYSpeed, correctedVelocity.z);

		//No longer allow forward movement in air.
		horizontalVelocity = body.velocity;
		horizontalVelocity.y = 0;
	}

	protected override void UpdateConstraints() {
		// Constraints are rebuilt from None on every call; X and Z rotation are always frozen.
		body.constraints = RigidbodyConstraints.None;

		body.constraints = body.constraints | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

		if (Mathf.Abs(turnInputScale) < 0.05f) {
			body.constraints = body.constraints | RigidbodyConstraints.FreezeRotationY;
		}

		//Only constrain position if too close to stopping.
		if (Mathf.Abs(movementInputScale) < 0.05f && !jumping) {
			// Freezes X and Z position only when input is below 0.05 and no jump is in progress.
			body.constraints = body.constraints | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionX;
		}

	}

	private void UpdateTurn() {
		if (!turnEnabled) {
			return;
		}

		//Interpolate turn speed.
		turnSpeed = Mathf.Lerp(turnSpeed, maxTurnSpeed, Time.deltaTime * 10);

		if (jumping) {
			turnSpeed = Mathf.Lerp(turnSpeed, maxTurnSpeedJumping, Time.deltaTime * 3);
		}

		body.angularVelocity = turnSpeed * turnInputScale * transform.up;
	}

	private void UpdateJump() {
		//Initialize jump.
		if (jumpInput && CanJump()) {
			jumping = true;
			wallJumping = facingWall;
			jumpAscending = false;
			jumpDescending = false;

			moveForce += transform.up * maxJumpForce;
			characterAnimator.SetTrigger("JumpStart");

			if (Debug.isDebugBuild) {
				Debug.Log("JUMP STARTED!");
			}
		}

		//Jumping ascending motion.
		if (jumping && !jumpAscending && !jumpDescending && colliderOffGround) {
			jumpAscending = true;

			if (Debug.isDebugBuild) {
				Debug.Log("JUMP ASCENDING");
			}
		}

		//Jumping descending motion.
		if (jumpAscending) {
			// Descent also starts if the collider touches the ground before upward speed turns
			// negative.
			if (body.velocity.y < 0 || !colliderOffGround) {
				wallJumping = false;
				jumpDescending = true;
				jumpAscending = false;

				if (Debug.isDebugBuild) {
					Debug.Log("JUMP DESCENDING!");
				}
			}
		}

		//Landing motion.
		if (jumpDescending && colliderLanding && !jumpLanding) {
			characterAnimator.SetTrigger("JumpLand");

			jumpLanding = true;

			if (Debug.isDebugBuild) {
				Debug.Log("JUMP LANDING!");
			}
		}

		//Jump finished.
		if (IsJumpComplete()) {
			jumping = false;
			wallJumping = false;
			jumpAscending = false;
			jumpDescending = false;
			jumpLanding = false;
			jumpCooldown = jumpCooldownTime;

			if (Debug.isDebugBuild) {
				Debug.Log("JUMP LANDED!");
			}
		}
	}

	private bool CanJump() {
		return jumpEnabled && jumpCooldown <= 0 && !jumping && !colliderOffGround;
	}

	private bool CanMove() {
		if (!moveEnabled) {
			return false;
		}

		// Can't keep going into a wall when walljumping.
		if (movementInputScale > 0 && jumping && facingWall) {
			return false;
		}

		return true;
	}

	private bool IsJumpComplete() {
		return jumping && jumpDescending && !colliderOffGround;
	}

	protected override void UpdatePlayerInput(IInputStateContext context) {
		movementInputScale = context.InputState.DPadInput.Value.y;
		turnInputScale = context.InputState.DPadInput.Value.x;
		// Turn input below 0.1 is zeroed, so the 0.05 threshold in UpdateConstraints only ever
		// sees 0 or values of at least 0.1.
		if (Mathf.Abs(turnInputScale) < 0.1f) {
			turnInputScale = 0.0f;
		}
		// IsPressed is true while the button is held, so holding it jumps again as soon as the
		// cooldown ends.
		jumpInput = context.InputState.ActionButtonInput.IsPressed;
	}

	public void SetJumpEnabled(bool enable) { jumpEnabled = enable; }
	public void SetMoveEnabled(bool enable) { moveEnabled = enable; }
	public void SetTurnEnabled(bool enable) { turnEnabled = enable; }
}
