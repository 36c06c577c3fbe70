/*
 * Base for alternative movement modes that take over a PlayerController's Rigidbody, animator and
 * capsule. A component starts disabled, and ReceiveTrigger hands it to the PlayerController. While
 * enabled, each frame sets the animator's Moving flag and calls UpdateController. Each fixed step
 * registers once with the input stack, probes the ground and any wall ahead, then calls
 * UpdateMovement and then UpdateConstraints. Input flows from UpdateInputState into
 * UpdatePlayerInput, so each subclass reads only what it needs.
 */
using UnityEngine;

// This base class is recommended to avoid a bunch of unecessary fixed update calls.
//
// Interface implements information on the character type for interaction and animation decisions.
public class CharacterPhysicsController : MonoBehaviour, ITriggerReceiver, IInputStateUpdater {
  public IInputStack inputStack;

  public PlayerController playerController;

  public LayerMask raycastLayerMask;

  public float colliderOffGroundHeight = 0.05f;
  public float colliderLandedHeight = 0.2f;
  public float colliderLandedHeightMoving = 0.1f;
  public float forwardProjectionDistance = 0.1f;

  protected Rigidbody body;

  // Overall character input and motion.
  protected bool isMoving;
  protected Vector3 horizontalVelocity = Vector3.zero;

  // Character input context.
  private bool startedHandling = false;
  protected Vector3 groundPosition = Vector3.zero;
  protected Vector3 groundNormal = Vector3.zero;
  protected float groundSlope = 0.0f;
  protected Vector3 collisionPosition = Vector3.zero;
  protected Vector3 forwardDir;
  protected Ray rayToGround;
  protected Ray rayToGroundForward;
  protected RaycastHit rayToGroundHit;
  protected Ray rayToWallForward;
  protected RaycastHit rayToWallForwardHit;

  // Character collider ground movement values.
  protected float colliderDistanceToGround;
  protected float characterDistanceToGround;
  protected bool colliderOffGround;
  protected bool colliderLanding;
  protected bool facingWall = false;

  protected Animator characterAnimator;
  protected CapsuleCollider capsule;

  private void Awake() {
    // A PlayerController is required, either assigned or on the same object, because the body,
    // animator and capsule are all taken from it.
    if (playerController == null) {
      playerController = GetComponent<PlayerController>();
    }

    body = playerController.gameObject.GetComponent<Rigidbody>();
    characterAnimator = playerController.playerAnimator;
    capsule = playerController.playerCapsule;
    // We initialize in a disabled state.
    enabled = false;
  }

  private void Update() {
    characterAnimator.SetBool("Moving", isMoving);

    UpdateController();
  }

  protected virtual void UpdateController() {

  }

  // FixedUpdate implements hooks to simple player controls.
  private void FixedUpdate() {
    // StopHandling clears this flag, so a controller that is still enabled re-registers on its
    // next fixed step.
    if (!startedHandling) {
      StartHandling();
    }

    UpdateBody();

    UpdateMovement();
    
    UpdateConstraints();
  }

  public void StartHandling() {
    startedHandling = true;
    inputStack = GlobalInterfaces.Instance.InputStack;
    inputStack.StartHandling(this);
  }

  /// <summary>
  /// Relies on inputStack, which is only assigned in StartHandling.
  /// </summary>
  public void StopHandling() {
    startedHandling = false;

    if (Debug.isDebugBuild) {
      Debug.Log(this);
    }

    inputStack.StopHandling(this);
  }

  protected virtual void UpdateMovement() {

  }

  private void UpdateBody() {
    if (body == null) {
      return;
    }

    // Both distances reset each step. If the downward cast misses, the value 0 counts as grounded
    // and landing.
    colliderDistanceToGround = 0.0f;
    characterDistanceToGround = 0.0f;

    // From original walking controller.
    forwardDir = transform.forward;

    // Cache these values to they can be modified at runtime to change the character's size.
    float capsuleRadius = capsule.radius * capsule.transform.localScale.x;
    float capsuleHalfHeight = (capsule.height * capsule.transform.localScale.y) / 2.0f;

    rayToGround = new Ray(
      transform.position + (transform.up * capsuleHalfHeight),
      Vector3.down
    );

    if (Physics.SphereCast(rayToGround, capsuleRadius, out rayToGroundHit, 1000.0f, raycastLayerMask)) {
      collisionPosition = rayToGroundHit.point;

      // This determines the distance from the character to the ground, regardless of capsule collider location.
      Vector3 characterPosition = transform.position + (transform.up * capsuleRadius);
      colliderDistanceToGround = Vector3.Distance(characterPosition, collisionPosition);
      
      Debug.DrawLine(characterPosition, collisionPosition, Color.red);
    }

    // With radius 0.5, off ground means a distance over 0.55, and landing means at most 0.7 still
    // or 0.6 moving. The moving case uses last step's isMoving.
    colliderOffGround = colliderDistanceToGround > capsuleRadius + colliderOffGroundHeight;

    float colliderLandedHeightThreshold = isMoving ? colliderLandedHeightMoving : colliderLandedHeight;
    colliderLanding = colliderDistanceToGround <= capsuleRadius + colliderLandedHeightThreshold;

    groundSlope = 0.0f;

    rayToGroundForward = new Ray(
      transform.position + (transform.forward * forwardProjectionDistance) + (transform.up * 1.0f),
      Vector3.down
    );

    if (Physics.Raycast(rayToGroundForward, out rayToGroundHit, 1000.0f, raycastLayerMask)) {
      groundNormal = rayToGroundHit.normal;

      // Cross(right, normal) gives the surface direction in the facing plane, and the dot with up
      // makes groundSlope positive uphill.
      forwardDir = Vector3.Cross(transform.right, rayToGroundHit.normal);

      float slopeDir = Vector3.Dot(forwardDir, transform.up);
      groundSlope = slopeDir * Vector3.Angle(forwardDir, transform.forward);

      Debug.DrawRay(rayToGroundHit.point, groundNormal * 1.5f, Color.yellow);
    }

    rayToWallForward = new Ray(
      transform.position + (transform.up * (capsuleHalfHeight)),
      transform.forward
    );

    Vector3 point1 = transform.position + (transform.up * (capsuleHalfHeight + (capsuleHalfHeight * 0.02f))) - (transform.forward * 0.05f);
    Vector3 point2 = transform.position + (transform.up * (capsuleHalfHeight - (capsuleHalfHeight * 0.02f))) - (transform.forward * 0.05f);

    // Sweeps a thin capsule forward one radius from 0.05 behind the body; this cast is not
    // filtered by raycastLayerMask.
    if (Physics.CapsuleCast(point1, point2, capsuleRadius, transform.forward, out rayToWallForwardHit, capsuleRadius)) {

      facingWall = true;
      Debug.DrawLine(rayToWallForward.origin, rayToWallForwardHit.point, Color.red);
    } else {
      
      facingWall = false;
    }

    Debug.DrawRay(rayToGroundHit.point, forwardDir * 1.5f, Color.blue);

    // horizontalVelocity is written by the subclass's UpdateMovement, so isMoving reflects the
    // previous step and includes any y that subclass left in it.
    isMoving = horizontalVelocity.magnitude > 0.0f;
  }

  protected virtual void UpdateConstraints() {
    // Every step resets the constraints to X and Z rotation locked. Overrides call this first and
    // then add their own locks.
    body.constraints = RigidbodyConstraints.None;

    body.constraints |= RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
  }

  // This allows inheriting controllers to modify these inputs.
  public void UpdateInputState(IInputStateContext context) {
    UpdatePlayerInput(context);
  }

  protected virtual void UpdatePlayerInput(IInputStateContext context) {

  }

  public Rigidbody GetRigidBody() {
    return body;
  }

  // Public gets useful for camera to not do updates while character is truly off ground.
  public bool IsColliderOffGround() {
    return colliderOffGround;
  }

  public bool IsColliderLanded() {
    return colliderLanding;
  }

  public bool IsMoving() {
    return isMoving;
  }

  public void ReceiveTrigger(ITriggerContext context) {
    if (Debug.isDebugBuild) {
      Debug.Log(playerController);
    }
    // Hands this controller to the PlayerController; the context is not read.
    playerController.SetCharacterPhysicsController(this);
  }
}
