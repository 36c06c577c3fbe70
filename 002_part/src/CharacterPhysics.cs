/*
 * Moves a capsule character through a Rigidbody as a standalone walker with its own jump handling.
 * On its first fixed step it registers with the global input stack. Every fixed step then probes
 * the ground and any wall ahead, and unless overrideControls is set it runs the jump states,
 * movement forces and turning, before rebuilding the Rigidbody constraints. UpdateBody clears
 * moveForce, so the jump impulse from UpdateJump and the walk force from UpdateMovementForces are
 * summed into a single AddForce. Input fields are written by UpdateInputState and read in the next
 * fixed step.
 */
using UnityEngine;

public class CharacterPhysics : MonoBehaviour, IInputStateUpdater {
  public IInputStack inputStack;

  public bool debugDrawCapsule = true;
  public bool debugDrawCharacter = true;

  public float maxMoveForce = 200.0f;
  public float maxMoveForceJumping = 80.0f;
  public float maxMoveSpeed = 8.0f;
  public float maxTurnSpeed = 4.5f;
  public float maxTurnSpeedJumping = 1.5f;

  public float maxJumpForce = 400.0f;
  public float maxJumpSpeed = 7.0f;
  public float jumpCooldownTime = 0.25f;

  public Renderer characterRenderer;
  public Animator characterAnimator;

  public CapsuleCollider capsule;

  public bool onGlobe = false;
  public float forwardProjectionDistance = 0.1f;

  public float colliderOffGroundHeight = 0.05f;
  public float colliderLandedHeight = 0.2f;
  public float colliderLandedHeightMoving = 0.1f;
  public LayerMask raycastLayerMask;

  private Rigidbody body;

  private Vector3 moveForce;
  private Vector3 correctedVelocity = Vector3.zero;
  private float moveSpeed;
  private float turnSpeed;

  // Overall character input and motion.
  private bool isMoving;
  private float movementInputScale;
  private float turnInputScale;
  private Vector3 horizontalVelocity = Vector3.zero;
  private bool jumpInput;

  // Character input context.
  private bool startedHandling = false;
  private Vector3 groundPosition = Vector3.zero;
  private Vector3 groundNormal = Vector3.zero;
  private float groundSlope = 0.0f;
  private Vector3 forwardDir;
  private Ray rayToGround;
  private Ray rayToGroundForward;
  private RaycastHit rayToGroundHit;
  private Ray rayToWallForward;
  private RaycastHit rayToWallForwardHit;
  private Vector3 collisionPosition = Vector3.zero;

  // Character collider ground movement values.
  private float colliderDistanceToGround;
  private bool colliderOffGround;
  private bool colliderLanded;

  private bool facingWall = false;

  // Jump physics control.
  private float jumpCooldown;
  private bool jumping;
  private bool wallJumping;
  private bool jumpAscending;
  private bool jumpDescending;
  private bool jumpLanding;

  private bool jumpEnabled = true;
  private bool moveEnabled = true;
  private bool turnEnabled = true;

  private bool overrideControls = false;

  private void Start() {
    body = GetComponent<Rigidbody>();
  }

  private void Update() {
    // The post-jump cooldown counts down each frame, and the clamp holds it at 0 once it runs out,
    // which is the value CanJump waits for.
    jumpCooldown -= Time.deltaTime;
    jumpCooldown = Mathf.Clamp(jumpCooldown, 0.0f, jumpCooldownTime);

    capsule.GetComponent<Renderer>().enabled = debugDrawCapsule;
    characterRenderer.enabled = debugDrawCharacter;

    characterAnimator.SetBool("Moving", isMoving);
  }

  private void FixedUpdate() {

    // Registration with the input stack happens on the first fixed step rather than in Start.
    if (!startedHandling) {
      StartHandling();
    }

    UpdateBody();

    if (!overrideControls) {
      UpdateJump();
      UpdateMovementForces();
      UpdateTurn();
    }
    
    UpdateConstraints();
  }

  public void StartHandling() {
    startedHandling = true;

    inputStack = GlobalInterfaces.Instance.InputStack;
    inputStack.StartHandling(this);
  }

  private void UpdateBody() {
    if (body == null) {
      return;
    }

    colliderDistanceToGround = 0.0f;

    // From original walking controller.
    forwardDir = transform.forward;

    moveForce = Vector3.zero;

    // Cache these values to they can be modified at runtime to change the character's size.
    float capsuleRadius = capsule.radius * capsule.transform.localScale.x;
    float capsuleHalfHeight = (capsule.height * capsule.transform.localScale.y) / 2.0f;

    // Sphere cast from the capsule's mid-height straight down in world space, using the capsule's
    // scaled radius.
    rayToGround = new Ray(
      transform.position + (transform.up * capsuleHalfHeight),
      Vector3.down
    );

    if (Physics.SphereCast(rayToGround, capsuleRadius, out rayToGroundHit, 1000.0f, raycastLayerMask)) {
      collisionPosition = rayToGroundHit.point;

      // This determines the distance from the character to the ground, regardless of capsule collider location.
      Vector3 characterPosition = transform.position + (transform.up * capsuleRadius);
      // Measured from a point one radius above the transform origin, so with radius 0.5 a
      // character standing on flat ground reads about 0.5.
      colliderDistanceToGround = Vector3.Distance(characterPosition, collisionPosition);
      
      Debug.DrawLine(characterPosition, collisionPosition, Color.red);
    }

    // A missed cast leaves the distance at 0, which counts as grounded and landed. With radius
    // 0.5, off ground means a distance over 0.55, and landed means at most 0.7 standing or 0.6
    // moving, so both flags are true between 0.55 and 0.7.
    colliderOffGround = colliderDistanceToGround > capsuleRadius + colliderOffGroundHeight;

    // isMoving still holds the previous step's value here, because it is recomputed at the end of
    // this method.
    float colliderLandedHeightThreshold = isMoving ? colliderLandedHeightMoving : colliderLandedHeight;
    colliderLanded = colliderDistanceToGround <= capsuleRadius + colliderLandedHeightThreshold;

    rayToGroundForward = new Ray(
      transform.position + (transform.forward * forwardProjectionDistance) + (transform.up * 1.0f),
      Vector3.down
    );

    groundSlope = 0.0f;

    // Cross(right, normal) gives the surface direction in the facing plane; for example, flat
    // ground with an upward normal yields transform.forward.
    if (Physics.Raycast(rayToGroundForward, out rayToGroundHit, 1000.0f, raycastLayerMask)) {
      groundNormal = rayToGroundHit.normal;

      forwardDir = Vector3.Cross(transform.right, rayToGroundHit.normal);

      float slopeDir = Vector3.Dot(forwardDir, transform.up);
      // The sign comes from the dot with up, so groundSlope is positive when the surface rises
      // ahead and negative when it falls.
      groundSlope = slopeDir * Vector3.Angle(forwardDir, transform.forward);

      Debug.DrawRay(rayToGroundHit.point, groundNormal * 1.5f, Color.yellow);
    }

    rayToWallForward = new Ray(
      transform.position + (transform.up * (capsuleHalfHeight)),
      transform.forward
    );

    Vector3 point1 = transform.position + (transform.up * (capsuleHalfHeight + (capsuleHalfHeight * 0.02f))) - (transform.forward * 0.05f);
    Vector3 point2 = transform.position + (transform.up * (capsuleHalfHeight - (capsuleHalfHeight * 0.02f))) - (transform.forward * 0.05f);

    // Sweeps a thin capsule (half height plus or minus 2%) forward one radius from 0.05 behind the
    // body. This cast is not filtered by raycastLayerMask.
    if (Physics.CapsuleCast(point1, point2, capsuleRadius, transform.forward, out rayToWallForwardHit, capsuleRadius)) {

      facingWall = true;
      Debug.DrawLine(rayToWallForward.origin, rayToWallForwardHit.point, Color.red);
    } else {
      
      facingWall = false;
    }

    // rayToGroundHit holds the forward ray's hit if that ray hit, and otherwise the sphere cast's
    // hit.
    Debug.DrawRay(rayToGroundHit.point, forwardDir * 1.5f, Color.blue);

    // horizontalVelocity comes from the previous step's UpdateMovementForces, with y removed.
    isMoving = horizontalVelocity.magnitude > 0.0f;
  }

  private void UpdateMovementForces() {
    if (body == null) {
      return;
    }

    if (CanMove()) {
      float maxMoveForceValue = maxMoveForce;
      // While jumping, force follows the flat facing: maxMoveForceJumping with input, and none
      // without.
      if (jumping) {
        forwardDir = transform.forward;
        if (Mathf.Abs(movementInputScale) > 0.0f) {
          maxMoveForceValue = maxMoveForceJumping;
        } else {
          maxMoveForceValue = 0.0f;
        }
      }
      moveForce += forwardDir * movementInputScale * maxMoveForceValue;
    }

    body.AddForce(moveForce, ForceMode.Acceleration);

    // The cap applies to the whole velocity: input 0.5 with maxMoveSpeed 8 allows 4. A jump with
    // no input keeps last step's horizontal speed instead of dropping to 0.
    correctedVelocity = body.velocity;
    moveSpeed = (maxMoveSpeed) * Mathf.Abs(movementInputScale);
    if (jumping && movementInputScale == 0.0f) {
      moveSpeed = horizontalVelocity.magnitude;
    }

    if (correctedVelocity.magnitude > moveSpeed) {
      correctedVelocity = body.velocity.normalized * moveSpeed;
    }

    // Vertical movement is decided by jump state.
    float speedY = body.velocity.y;
    // In the air, a jump rises at most maxJumpSpeed, and outside a jump no upward speed is
    // allowed; falling speed has no bound. On the ground, y comes from the capped vector.
    if (colliderOffGround) {
      if (jumping) {
        if (speedY > maxJumpSpeed) {
          speedY = maxJumpSpeed;
        }
      } else {
        if (speedY > 0.0f) {
          speedY = 0.0f;
        }
      }
    } else {
      speedY = correctedVelocity.y;
    }

    body.velocity = new Vector3(
      correctedVelocity.x,
      speedY,
      correctedVelocity.z
    );

    // Stored without y, this feeds isMoving in UpdateBody and the no-input jump speed cap above.
    horizontalVelocity = body.velocity;
    horizontalVelocity.y = 0.0f;
  }

  private void UpdateConstraints() {
    // Constraints are rebuilt from none every step. Without move input and outside a jump,
    // horizontal position is locked, which stops sliding. Turn input under 0.1 is already zeroed
    // in UpdateInputState.
    body.constraints = RigidbodyConstraints.None;

    body.constraints |= RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

    if (Mathf.Abs(turnInputScale) < 0.05f) {
      body.constraints |= RigidbodyConstraints.FreezeRotationY;
    }

    if (Mathf.Abs(movementInputScale) < 0.05f && !jumping) {
      body.constraints |= RigidbodyConstraints.FreezePositionX;
      body.constraints |= RigidbodyConstraints.FreezePositionZ;
    }
  }

  private void UpdateTurn() {
    if (!turnEnabled) {
      return;
    }

    // turnSpeed eases toward maxTurnSpeed. While jumping, a second, slower ease pulls it toward
    // maxTurnSpeedJumping, so the value settles between the two.
    turnSpeed = Mathf.Lerp(turnSpeed, maxTurnSpeed, Time.deltaTime * 10.0f);
    if (jumping) {
      turnSpeed = Mathf.Lerp(turnSpeed, maxTurnSpeedJumping, Time.deltaTime * 3.0f);
    }
    body.angularVelocity = turnSpeed * turnInputScale * transform.up;
  }

  /// <summary>
  /// The stages run in order: started; ascending once off the ground; descending once y velocity
  /// turns negative or the ground is regained; landing, which fires its trigger once; complete,
  /// which clears the flags and starts the cooldown. wallJumping records facingWall at the start
  /// and clears on descent.
  /// </summary>
  private void UpdateJump() {
    if (jumpInput && CanJump()) {
      jumping = true;

      wallJumping = facingWall;

      jumpAscending = false;
      jumpDescending = false;

      // Added as acceleration for a single fixed step, 400 at a 0.02 s step adds 8 m/s upward.
      moveForce += transform.up * maxJumpForce;

      characterAnimator.SetTrigger("JumpStart");

      if (Debug.isDebugBuild) {
        Debug.Log("JUMP STARTED!");
      }
    }

    if (jumping && !jumpAscending && !jumpDescending && colliderOffGround) {
      jumpAscending = true;
      if (Debug.isDebugBuild) {
        Debug.Log("JUMP ASCENDING");
      }
    }

    if (jumpAscending) {
      if (body.velocity.y < 0.0f || !colliderOffGround) {
        wallJumping = false;
        jumpDescending = true;
        jumpAscending = false;

        if (Debug.isDebugBuild) {
          Debug.Log("JUMP DESCENDING!");
        }
      }
    }

    if (jumpDescending && colliderLanded && !jumpLanding) {
      characterAnimator.SetTrigger("JumpLand");

      jumpLanding = true;

      if (Debug.isDebugBuild) {
        Debug.Log("JUMP LANDING!");
      }
    }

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
    // jumpInput is the held button state, so holding the button jumps again as soon as the
    // cooldown expires on the ground.
    return jumpEnabled && jumpCooldown <= 0.0f && !jumping && !colliderOffGround;
  }

  private bool CanMove() {
    // Only forward input against a wall in mid-jump is refused; backing away still works.
    if (moveEnabled && movementInputScale > 0.0f && jumping && facingWall) {
      return false;
    }

    return moveEnabled;
  }

  private bool IsJumpComplete() {
    return jumping && jumpDescending && !colliderOffGround;
  }

  public void UpdateInputState(IInputStateContext context) {
    movementInputScale = context.InputState.DPadInput.Value.y;
    turnInputScale = context.InputState.DPadInput.Value.x;
    // Turn input under 0.1 in either direction counts as none, while movement input has no dead
    // zone.
    if (Mathf.Abs(turnInputScale) < 0.1f) {
      turnInputScale = 0.0f;
    }

    jumpInput = context.InputState.ActionButtonInput.IsPressed;
  }

  public Rigidbody GetRigidBody() {
    return body;
  }

  public void SetJumpEnabled(bool enable) {
    jumpEnabled = enable;
  }

  public void SetMoveEnabled(bool enable) {
    moveEnabled = enable;
  }

  public void SetTurnEnabled(bool enable) {
    turnEnabled = enable;
  }

  public void SetOverrideControls(bool enable) {
    overrideControls = enable;
  }

  // Public gets useful for camera to not do updates while character is truly off ground.
  public bool IsColliderOffGround() {
    return colliderOffGround;
  }

  public bool IsColliderLanded() {
    return colliderLanded;
  }

  public bool IsMoving() {
    return isMoving;
  }

  public float GetMovementInputScale() {
    return movementInputScale;
  }

  public float GetTurnInputScale()
  {
    return turnInputScale;
  }
}
