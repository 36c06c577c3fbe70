/*
 * Runs a jetpack flight mode on top of the ground probing in CharacterPhysicsController. Enabling
 * it fires the launch animation and restarts a flight timer. Each frame checks the timer and the
 * cancel button, and each fixed step applies thrust and forward force, limits velocity and tilts
 * the model. Leaving hands control back through playerController.SetCharacterPhysicsDefault.
 */
using UnityEngine;

public class CharacterJetpackController : CharacterPhysicsController {
  private float useTime = 0;

  private float turnInputScale = 0;
  private float moveInputScale = 0;
  private bool thrustInput = false;
  private bool cancelInput = false;
  private float speedY = 0;

  public float maxUseTime = 30.0f;
  public float maxMoveForce = 20.0f;
  public float maxMoveSpeed = 8.0f;
  public float thrustForce = 30.0f;
  public float minHoverHeight = 1.0f;
  public float maxHoverHeight = 3.0f;
  public float maxFallingSpeed = -15.0f;
  public float maxYSpeed = 15.0f;
  public float maxTurnSpeed = 3.0f;
  public float maxWorldHeight = 96.0f;
  public float maxRoll = 8.0f;
  public float maxPitch = 8.0f;

  private void OnEnable() {
    characterAnimator.SetTrigger("JP Launch");
    useTime = 0.0f;
  }

  protected override void UpdateController() {
    base.UpdateController();

    useTime += Time.deltaTime;
    // With maxUseTime 30, flight ends on the first frame where the accumulated time reaches 30
    // seconds.
    if (cancelInput || useTime >= maxUseTime) {
      ExitJetpack();
    }
  }

  protected override void UpdateMovement() {
    base.UpdateMovement();

    if (thrustInput) {
      if (body.position.y < maxWorldHeight) {
        body.AddForce(Vector3.up * thrustForce, ForceMode.Acceleration);
      }
      
    }

    // Base UpdateBody bends forwardDir to follow the ground ahead. In the air it goes back to the
    // flat facing, so forward input does not push along a distant surface.
    if (colliderOffGround) {
      forwardDir = transform.forward;
    }

    body.AddForce(forwardDir * moveInputScale * maxMoveForce, ForceMode.Acceleration);

    speedY = body.velocity.y;

    horizontalVelocity = body.velocity;
    // The cap covers the whole velocity, y included, and scales with input: moveInputScale 0.5 and
    // maxMoveSpeed 8 give 4, and zero input gives 0. The vertical part is restored below when the
    // character is thrusting or airborne.
    if (horizontalVelocity.magnitude > Mathf.Abs(maxMoveSpeed * moveInputScale)) {
      horizontalVelocity = horizontalVelocity.normalized * Mathf.Abs(maxMoveSpeed * moveInputScale);
    }
    

    // When thrusting or airborne, vertical speed comes from the uncapped body velocity bounded to
    // -15..15 with the defaults. Grounded without thrust, it keeps the capped value.
    if (thrustInput || colliderOffGround) {
      speedY = body.velocity.y;
      if (speedY > maxYSpeed) {
        speedY = maxYSpeed;
      }
      if (speedY < -Mathf.Abs(maxFallingSpeed)) {
        speedY = -Mathf.Abs(maxFallingSpeed);
      }
    } else {
      speedY = horizontalVelocity.y;
    }
    
    horizontalVelocity.y = speedY;
    body.velocity = horizontalVelocity;

    body.angularVelocity = Vector3.up * turnInputScale * maxTurnSpeed;

    // Only the animator's transform tilts: full forward input adds maxPitch degrees of pitch, and
    // full right input removes maxRoll degrees of roll, eased by deltaTime*5.
    Quaternion desiredRotation = Quaternion.Euler(
      body.transform.eulerAngles.x + maxPitch * moveInputScale,
      body.transform.eulerAngles.y,
      body.transform.eulerAngles.z - maxRoll * turnInputScale
    );
    characterAnimator.transform.rotation = Quaternion.Slerp(
      characterAnimator.transform.rotation,
      desiredRotation,
      Time.deltaTime * 5
    );
  }

  protected void ExitJetpack() {
    characterAnimator.SetTrigger("JP Land");
    playerController.SetCharacterPhysicsDefault();
  }

  protected override void UpdatePlayerInput(IInputStateContext context) {
    base.UpdatePlayerInput(context);

    turnInputScale = context.InputState.DPadInput.Value.x;
    moveInputScale = context.InputState.DPadInput.Value.y;
    thrustInput = context.InputState.ActionButtonInput.IsPressed;
    cancelInput = context.InputState.SecondaryActionButtonInput.IsPressed;
  }

  protected override void UpdateConstraints() {
    base.UpdateConstraints();

    // Near-zero turn input locks yaw, and near-zero move input locks horizontal position, while Y
    // stays free so thrust and falling still act.
    if (Mathf.Abs(turnInputScale) < 0.1f) {
      body.constraints |= RigidbodyConstraints.FreezeRotationY;
    }
    if (Mathf.Abs(moveInputScale) < 0.1f) {
      body.constraints |= RigidbodyConstraints.FreezePositionX;
      body.constraints |= RigidbodyConstraints.FreezePositionZ;
    }
  }
}
