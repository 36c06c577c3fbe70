/*
 * Rides a sled down slopes. Enabling stops the body, and the next fixed step fires the grab
 * animation. Each step then pushes along the direction of travel and downward, caps horizontal
 * speed, and turns the model to face downhill. After at least a second, a speed of 1 or less
 * starts a coroutine that plays the drop animation, restores the model rotation and hands control
 * back to the PlayerController; the ending flag halts movement while it runs.
 */
using UnityEngine;

public class CharacterSledController : CharacterPhysicsController {
  private bool started = false;
  private bool ending = false;

  private float turnInputScale = 0;
  private float rideTime = 0;

  private bool correctingRotation = false;

  private Vector3 downwardSlope = Vector3.zero;
  private Vector3 correctedVelocity = Vector3.zero;
  private Vector3 desiredFacing;

  // Force values.
  public float maxInitialPushForce = 80.0f;
  public float maxMoveForce = 10.0f;
  public float maxDownForce = 8.0f;

  public float maxMoveSpeed = 32.0f;

  public float maxTorque = 2.0f;
  public float maxTurnSpeed = 4.0f;

  private float minRideTime = 1.0f;

  private void OnEnable() {
    started = false;
    rideTime = 0.0f;
    body.velocity = Vector3.zero;
  }

  protected override void UpdateController() {
    base.UpdateController();

    // rideTime stops at minRideTime, so it serves only as a one-second grace period before the
    // low-speed exit can fire.
    rideTime += Time.deltaTime;
    rideTime = Mathf.Clamp(rideTime, 0.0f, minRideTime);
  }

  protected override void UpdateMovement() {
    base.UpdateMovement();

    if (ending) {
      return;
    }

    // n x (n x up) equals n(n·up) - up, which is the downhill direction along the surface. On flat
    // ground it is zero, so characterAngle comes out 0 and no turning starts.
    downwardSlope = Vector3.Cross(groundNormal, Vector3.Cross(groundNormal, Vector3.up)).normalized;

    if (!started) {
      characterAnimator.SetTrigger("Sled Grab");
      started = true;
    }

    // Directional force slows us on on opposing slope.
    Vector3 forceVector = Vector3.ProjectOnPlane(body.velocity.normalized, groundNormal);

    // Update the physics.
    body.AddForce(forceVector * maxMoveForce, ForceMode.Acceleration);
    // The push above follows the motion projected on the ground plane, so a stopped sled gets
    // none. A constant downward pull is added here as well.
    body.AddForce(Vector3.down * maxDownForce, ForceMode.Acceleration);

    float speedY = body.velocity.y;
    horizontalVelocity = body.velocity;
    horizontalVelocity.y = 0.0f;

    // Only horizontal speed is capped, at 32 by default, and vertical speed passes through
    // unchanged.
    if (horizontalVelocity.magnitude > maxMoveSpeed) {
      horizontalVelocity = horizontalVelocity.normalized * maxMoveSpeed;
    }
    correctedVelocity = horizontalVelocity;
    correctedVelocity.y = speedY;
    body.velocity = correctedVelocity;

    // Check player rotation and correctly set it to the downward slope.
    desiredFacing = downwardSlope;
    
    float slopeDir = Vector3.Dot(Vector3.Cross(transform.up, desiredFacing), transform.forward);
    float characterAngle = slopeDir * Vector3.Angle(transform.forward, desiredFacing);

    // If our angle is not the downward slope.
    Color debugFacingColor = Color.red;
    // Correction starts beyond 7.5 degrees off downhill and keeps going until within 3.75, so it
    // does not flicker around a single threshold.
    if (Mathf.Abs(characterAngle) > 7.5f) {
      correctingRotation = true;
    }
    if (Mathf.Abs(characterAngle) <= 3.75f) {
      correctingRotation = false;
    }

    if (correctingRotation) {
      debugFacingColor = Color.red;
      // Only the animator's transform turns, because the body's rotation is fully locked in
      // UpdateConstraints.
      characterAnimator.transform.rotation = Quaternion.Slerp(
        characterAnimator.transform.rotation,
        Quaternion.LookRotation(desiredFacing),
        Time.deltaTime
      );
    } else {
      debugFacingColor = Color.green;
    }

    // Detect if the sled slows down enough to bump us off.
    if (!ending && rideTime >= minRideTime) {
      // For example, after a second of riding, a speed of 0.8 ends the ride.
      if (body.velocity.magnitude <= 1.0f) {
        EndSledRide();
      }
    }

    Debug.DrawRay(transform.position, desiredFacing, Color.cyan);
    Debug.DrawRay(transform.position, transform.forward, debugFacingColor);
    if (correctingRotation) {
      Debug.DrawRay(transform.position + transform.forward, transform.right * 0.25f * -slopeDir, Color.magenta);
    }
  }

  private void EndSledRide() {
    StartCoroutine(EndSledRideCoroutine());
  }

  private System.Collections.IEnumerator EndSledRideCoroutine() {
    ending = true;

    characterAnimator.SetTrigger("Sled Drop");

    correctingRotation = true;
    // Slerps from the current model rotation with factor t/0.3, then snaps exactly to the body
    // rotation once the time is up.
    float lerpTime = 0.3f;
    float t = 0.0f;
    Quaternion targetRot = body.rotation;
    while (t < lerpTime) {
      characterAnimator.transform.rotation = Quaternion.Slerp(
        characterAnimator.transform.rotation,
        targetRot,
        t / lerpTime
      );

      t += Time.deltaTime;

      yield return null;
    }
    correctingRotation = false;
    characterAnimator.transform.rotation = targetRot;

    // Handover back to PlayerController.
    started = false;
    ending = false;
    playerController.SetCharacterPhysicsDefault();
    yield return null;
  }

  protected override void UpdatePlayerInput(IInputStateContext context) {
    base.UpdatePlayerInput(context);

    turnInputScale = context.InputState.DPadInput.Value.x;
  }

  protected override void UpdateConstraints() {
    base.UpdateConstraints();

    // All rotation is locked on top of the base locks, so physics never rotates the body during a
    // ride.
    body.constraints = body.constraints
      | RigidbodyConstraints.FreezeRotationY
      | RigidbodyConstraints.FreezeRotationZ
      | RigidbodyConstraints.FreezeRotationX;
  }
}
