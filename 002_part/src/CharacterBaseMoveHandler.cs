using UnityEngine;
using System;

/// <summary>
/// A base class for movement handlers, determining movement and facing.
/// </summary>
public class CharacterBaseMoveHandler : MonoBehaviour,
    IActionButtonHandler,
    ISecondaryActionButtonHandler,
    IInputStateUpdater,
    IRigidBodyUpdater,
    ICameraGoalUpdater,
    ICameraGoalSeeker,
    ITargetOrientationUpdater,
    ICameraMinHeightUpdater,
    IBackButtonHandler,
    IDPadHandler,
    ICharacterOrientationUpdater
{
    public IInputStack inputStack;

    /// <summary>
    /// Layers that serve as obstructions and which characters bump into
    /// </summary>
    public LayerMask raycastLayerMask;

    /// <summary>
    /// How close the ground has to be at the collider (feet) center to reached full expected
    /// collider distance.
    /// </summary>
    public float colliderOffGroundHeight = 0.05f;

    /// <summary>
    /// How close the ground has to be at the collider (feet) center to reach it's landing
    /// distance (landing is closer)
    /// </summary>
    public float colliderLandingHeight = 1.2f;

    /// <summary>
    /// How close the ground has to be at the collider (feet) center to reach it's landing
    /// distance while moving.
    /// </summary>
    public float colliderLandingHeightMoving = 0.9f;

    /// <summary>
    /// Forward distance to check for the ground for better control/predictive movement. The larger this is the earlier the bunny slides down slopes.
    /// </summary>
    public float forwardProjectionDistance = 0.1f;

    /// <summary>
    /// Forward distance to check for adjusting movement direction when moving downhill.
    /// </summary>
    public float forwardProjectionDistanceFar = 0.2f;

    /// <summary>
    /// The minimum distance from the player camera to the ground, used to calculate available camera height (in world units at 'S' scale.
    /// </summary>
    public float minCamGroundHeight = 1.0f;

    /// <summary>
    /// How many iterations to binary search for the optimum camera visibility.
    /// </summary>
    public int playerVisCheckIterations = 10;

    /// <summary>
    /// How close to iterate for the optimum camera visibility.
    /// </summary>
    public float playerVisCheckStepSize = 1.0f;

    /// <summary>
    /// The maximum turn speed, in radians per second.
    /// </summary>
    public float maxTurnSpeed = 4.0f;

    /// <summary>
    /// The body of the controller (controlled by this class).
    /// </summary>
    protected Rigidbody body;

    /// <summary>
    /// Whether to keep searching for an optimal camera height or just back away.
    /// </summary>
    public bool seekOptimalCameraHeight = true;

    /// <summary>
    /// The radius of the sphere visibility check ray(s).
    /// </summary>
    public float checkPlayerVisibilitySphereCastRadius = 0.1f;

    /// <summary>
    /// Whether or not to cast a sphere instead of a ray towards the player for visibility.
    /// </summary>
    public bool checkPlayerVisibilityWithSphereCast;

    protected Animator characterAnimator;
    protected CapsuleCollider capsule;

    protected float localToWorldScale;

    // casted forward direction that accounts for terrain ahead
    protected Vector3 forwardDir;

    // far casted forward direction that accounts for terrain ahead
    protected Vector3 forwardDirFar;

    // positional input (z) that is corrected to the terrain inclination (used for turning)
    protected Vector3 adjustedVelocity = Vector3.zero;

    // velocity in local space
    protected Vector3 localVelocity = Vector3.zero;

    // raycast from center of body to the ground
    protected Ray rayToGround;

    // raycast from nose of bunny to the ground one frame ahead
    protected Ray rayToGroundForward;

    // raycast from nose of bunny to the ground one frame ahead (far projection)
    protected Ray rayToGroundForwardFar;
    protected float forwardCorrectionFactor;

    // when the bunny's nose clips into a steep slope, we stop the input for a certain time such that the velocity can
    // slide the bunny down along the slope
    protected bool facingSteep;

    // collection of data of the raycast to the ground
    protected RaycastHit rayToGroundHit;

    /// <summary>
    /// The distance of the collider bottom to the body center for sphere casts.
    /// </summary>
    protected float colliderDistanceToGround;

    /// <summary>
    /// The distance of the character center to the collider center of the ground.
    /// </summary>
    protected float characterDistanceToGround;

    protected Ray rayToWallForward;
    protected RaycastHit rayToWallForwardHit;

    /// <summary>
    /// The position of the collision from a sphere/capsule cast to the ground.
    /// </summary>
    protected Vector3 groundPosition = Vector3.zero;

    /// <summary>
    /// The normal of the ground that we're standing on.
    /// </summary>
    protected Vector3 groundNormal = Vector3.zero;

    /// <summary>
    /// The normal of the wall that we're facing.
    /// </summary>
    protected Vector3 wallNormal = Vector3.zero;

    /// <summary>
    /// The position of the last collision.
    /// </summary>
    protected Vector3 collisionPosition = Vector3.zero;

    /// <summary>
    /// Tracks whether the character believes the collider is off the ground.
    /// </summary>
    protected bool colliderOffGround;

    /// <summary>
    /// Tracks whether the character believes the collider is landing (close to the ground).
    /// </summary>
    protected bool colliderLanding;

    /// <summary>
    /// Whether or not the character is facing a wall (e.g., so they can't walk directly into it).
    /// </summary>
    protected bool facingWall;

    /// <summary>
    /// The normalized X/Z vector used to determine direction of travel when moving relative to a fixed
    /// external frame of reference.
    /// </summary>
    protected Vector3 movementInputVector = Vector3.zero;

    /// <summary>
    /// The amount of movement input for the last frame, in [-1,1].
    /// </summary>
    protected float movementInputScale;

    /// <summary>
    /// The magnitude of movement input for the last frame (from 0 to 1).
    /// </summary>
    protected float movementInputMagnitude;

    /// <summary>
    /// The threshold for determining that we're actually moving, which is just above the deadzone.
    /// </summary>
    protected float movementInputThreshold = 0.1f;

    /// <summary>
    /// The amount of turn input for the last frame, in [-1,1].
    /// </summary>
    protected float turnInputScale;

    /// <summary>
    /// The threshold for determining that we're actually turning, which is just above the deadzone.
    /// </summary>
    protected float turnInputThreshold = 0.1f;

    /// <summary>
    /// Whether the character is actually currently moving.
    /// </summary>
    protected bool isMoving;

    /// <summary>
    /// Whether the character is actually currently turning.
    /// </summary>
    protected bool isTurning;

    /// <summary>
    /// The angular acceleration to apply, in degrees per second squared.
    /// </summary>
    public float turnAcceleration = 10.0f;

    /// <summary>
    /// The angular deceleration to apply, in degrees per second squared.
    /// </summary>
    public float turnDeceleration = -30.0f;

    /// <summary>
    /// The current turn speed, in degrees per second.
    /// </summary>
    public float currentTurnSpeed;

    /// <summary>
    /// The time of the last target orientation update.
    /// </summary>
    private float lastUpdateTargetOrientation = -1.0f;

    /// <summary>
    /// Whether the player press the jump button.
    /// </summary>
    protected bool jumpInput;

    /// <summary>
    /// Whether the player has released the jump button (after pressing it).
    /// </summary>
    protected bool jumpInputReleased;

    /// <summary>
    /// Tracks the current character update context (same as character movement).
    /// </summary>
    protected ICharacterUpdateContext characterUpdateContext;

    /// <summary>
    /// The target orientation transform that we will be updating with the appropriate rotation.
    /// </summary>
    protected Transform targetTransform;

    /// <summary>
    /// Whether to enable adjusting the travel stick to move in the player forward dir when pointing where the bunny currently is going.
    /// </summary>
    public bool enableForwardDirectionAlongTerrain = true;

    /// <summary>
    /// Whether to handle wall checks for preventing walking backwards into walls and other constraints.
    /// </summary>
    public bool enableWallDetection = true;

    /// <summary>
    /// Whether to handle detection of (too)steep (forward facing) slopes.
    /// </summary>
    public bool enableSteepDetection = true;

    protected bool jumpParameterSet;
    protected bool secondaryInput = false;

    /// <summary>
    /// Contains configuration for configuring how the camera should snap to its goal.
    /// </summary>
    [Serializable]
    public class CameraSnappingParameters {
        /// <summary>
        /// The minimum degrees that the camera will rotate per second if there is an
        /// angular difference.
        /// </summary>
        public float minDegPerSecond = 1.0f;
        /// <summary>
        /// The maximum degrees that the camera will rotate per second if there is an
        /// angular difference.
        /// </summary>
        public float maxDegPerSecond = 90.0f;
        /// <summary>
        /// The minimum local space units that the camera will translate per second if
        /// there's a position difference.
        /// </summary>
        public float minLocalMovePerSecond = 0.1f;
        /// <summary>
        /// Used to calculate the angular velocity of the camera. Higher values result in more velocity.
        /// </summary>
        public float angleDiffFactor = 10.0f;
        /// <summary>
        /// Used to calculate the position velocity of the camera. Higher values result in more velocity.
        /// </summary>
        public float distanceVelocityFactor = 10.0f;
        /// <summary>
        /// Whether the camera is currently snapped to its goal or not.
        /// </summary>
        public bool snapped = true;
        /// <summary>
        /// How far the camera must be from the goal in degrees for it to be forced to snap.
        /// </summary>
        /// <remarks>
        /// If this is hit, it will probably cause an obvious snap to goal, since it won't be
        /// able to stay slerped to it. You should set this to something that the user will
        /// not reach during a gameplay interaction.
        /// </remarks>
        public float breakSnapDegrees = 5.0f;
        /// <summary>
        /// How far the camera can be from the goal in local space units for it to be
        /// forced to snap.
        /// </summary>
        /// <remarks>
        /// If this is hit, it will probably cause an obvious snap to goal, since it won't be
        /// able to stay slerped to it. You should set this to something that the user will
        /// not reach during a gameplay interaction.
        /// </remarks>
        public float breakSnapLocalDist = 1.0f;
    }
    /// <summary>
    /// Contains configuration for configuring how the camera should snap to its goal.
    /// </summary>
    public CameraSnappingParameters cameraSnappingParameters = new CameraSnappingParameters();

    private void Awake() {
        body = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext.CharacterRigidBody;
        capsule = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext.CharacterCapsuleCollider;
        characterAnimator = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterAnimator;
        localToWorldScale = Utils.GetLocalToWorldScale(GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform);
        inputStack = GlobalInterfaces.Instance.InputStack;
    }

    public virtual void Start() {
        this.characterUpdateContext = GlobalInterfaces.Instance.CharacterUpdateContext;
        this.targetTransform = GlobalInterfaces.Instance.TargetTransformContext.TargetTransform;
    }

    public virtual void StartHandling() {
        inputStack.StartHandling((IRigidBodyUpdater)this);
        inputStack.StartHandling((ITargetOrientationUpdater)this);
        inputStack.StartHandling((ICameraMinHeightUpdater)this);
        inputStack.StartHandling((ICameraGoalUpdater)this);
        inputStack.StartHandling((ICameraGoalSeeker)this);
        inputStack.StartHandling((IInputStateUpdater)this);
        inputStack.StartHandling((IActionButtonHandler)this);
        inputStack.StartHandling((ISecondaryActionButtonHandler)this);
        inputStack.StartHandling((IBackButtonHandler)this);
        inputStack.StartHandling((IDPadHandler)this);
        inputStack.StartHandling((ICharacterOrientationUpdater)this);
    }

    public virtual void StopHandling() {
        inputStack.StopHandling((IRigidBodyUpdater)this);
        inputStack.StopHandling((ITargetOrientationUpdater)this);
        inputStack.StopHandling((ICameraMinHeightUpdater)this);
        inputStack.StopHandling((ICameraGoalUpdater)this);
        inputStack.StopHandling((ICameraGoalSeeker)this);
        inputStack.StopHandling((IInputStateUpdater)this);
        inputStack.StopHandling((IActionButtonHandler)this);
        inputStack.StopHandling((ISecondaryActionButtonHandler)this);
        inputStack.StopHandling((IBackButtonHandler)this);
        inputStack.StopHandling((IDPadHandler)this);
        inputStack.StopHandling((ICharacterOrientationUpdater)this);
    }

    public virtual void UpdateRigidBody(IRigidBodyCharacterUpdateContext context) {
        UpdateConstraints();
        UpdateBody();
        UpdateMovement();
    }

    protected virtual void UpdateConstraints() {
        body.constraints = RigidbodyConstraints.None;
    }

    protected virtual void UpdateBody() {
        if (body == null) {
            return;
        }

        // update ground detection variables
        colliderDistanceToGround = 0.0f;
        characterDistanceToGround = 0.0f;
        // Shrinking the radius to 90% keeps the ground sphere cast from starting inside nearby
        // walls; it also means the cast can register ground slightly later than the real capsule
        // would touch it.
        float capsuleRadius = capsule.radius * capsule.transform.localScale.x * 0.9f;
        float capsuleHalfHeight = capsule.height * capsule.transform.localScale.y / 2;

        // get ground position
        Vector3 upVector = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterUpVector;
        Vector3 downVector = -upVector;
        // The ray starts at the capsule's half height above the transform, so the sphere starts
        // inside the character and sweeps downward; a hit at distance 0 would only come from
        // geometry already overlapping that start sphere.
        rayToGround = new Ray(transform.position + upVector * capsuleHalfHeight, downVector);
        // On a miss, colliderDistanceToGround stays 0, which the following checks read as grounded
        // and landing, so falling with nothing below within 1000 units counts as on the ground.
        if (Physics.SphereCast(rayToGround, capsuleRadius, out rayToGroundHit, 1000.0f, raycastLayerMask)) {
            collisionPosition = rayToGroundHit.point;
            Vector3 colliderCenterPoint = transform.position + upVector * capsuleRadius;
            colliderDistanceToGround = Vector3.Distance(colliderCenterPoint, collisionPosition);

            if (Debug.isDebugBuild) {
                Debug.DrawLine(colliderCenterPoint, collisionPosition, Color.red);
            }
        }

        // Off ground means the hit point is farther than the capsule radius plus a small margin
        // from the sphere center at the feet; with radius 0.45 and the default 0.05 margin, any
        // distance above 0.5 counts as airborne.
        colliderOffGround = colliderDistanceToGround > capsuleRadius + colliderOffGroundHeight;
        GlobalInterfaces.Instance.CharacterUpdateContext.OnGround = !colliderOffGround;

        // The landing band is tighter while moving (0.9 against 1.2 by default), so a moving
        // character is flagged as landing closer to the ground than a standing one.
        float landingHeightAdjustment = isMoving ? colliderLandingHeightMoving : colliderLandingHeight;
        // Only the landing height is scaled to world units here; colliderOffGroundHeight is used
        // unscaled.
        landingHeightAdjustment *= localToWorldScale;
        colliderLanding = colliderDistanceToGround <= capsuleRadius + landingHeightAdjustment;

        // forwardDir falls back to the flat target forward whenever terrain projection is off or
        // its ray misses, so it is never left at a stale value from an earlier frame.
        forwardDir = targetTransform.forward;

        // The probe starts one unit above a point just ahead of the character and casts straight
        // down, so it finds the ground ahead even on an upward slope.
        if (enableForwardDirectionAlongTerrain) {
            // get forward ground position
            rayToGroundForward = new Ray(
                transform.position + targetTransform.forward * forwardProjectionDistance + (upVector * 1.0f),
                downVector
                );

            if (Physics.Raycast(rayToGroundForward, out rayToGroundHit, 1000.0f, raycastLayerMask)) {
                // Crossing the target's right axis with the ground normal gives a forward vector
                // that lies in the ground plane; on flat ground with normal up this is the plain
                // forward again.
                forwardDir = Vector3.Cross(targetTransform.right, rayToGroundHit.normal);
                // groundNormal is only refreshed when the forward probe hits, so it keeps its
                // previous value on a miss or when the feature is off.
                groundNormal = rayToGroundHit.normal;

                if (Debug.isDebugBuild) {
                    Debug.DrawRay(rayToGroundHit.point, groundNormal * 1.5f, Color.yellow);
                }
            }
        }

        // get forward steep slope estimate position
        facingSteep = false;
        if (enableSteepDetection) {
            // Casting along the terrain-following forward direction means level ground stays
            // parallel to the ray and is not hit; only terrain rising more steeply than the
            // current ground meets it within the short far distance.
            rayToGroundForwardFar = new Ray(transform.position, forwardDir);
            // This cast uses the shared world mask rather than raycastLayerMask, so it can hit a
            // different set of layers than the other ground and wall checks.
            if (Physics.Raycast(rayToGroundForwardFar, out rayToGroundHit, forwardProjectionDistanceFar, Utils.worldRayCastMask)) {
                // forwardDirFar keeps its old value whenever this cast misses.
                forwardDirFar = Vector3.Cross(targetTransform.right, rayToGroundHit.normal);
                facingSteep = true;

                if (Debug.isDebugBuild) {
                    Debug.DrawRay(rayToGroundHit.point, rayToGroundHit.normal * 1.5f, Color.magenta);
                }
            }
        }

        // facingWall is cleared every frame, but wallNormal keeps the last wall's normal, so read
        // it only while facingWall is true.
        facingWall = false;
        if (enableWallDetection) {
            Vector3 vecToWallDetection = targetTransform.forward;

            Vector3 upperCastPos = (body.transform.position + upVector * (capsuleHalfHeight + capsuleRadius));
            Vector3 lowerCastPos = (body.transform.position + upVector * (capsuleHalfHeight - capsuleRadius));
            if (Debug.isDebugBuild) {
                Debug.DrawLine(upperCastPos, upperCastPos + vecToWallDetection, Color.green);
                Debug.DrawLine(upperCastPos, upperCastPos + upVector * capsuleRadius, Color.magenta);
                Debug.DrawLine(lowerCastPos, lowerCastPos + vecToWallDetection, Color.blue);
                Debug.DrawLine(upperCastPos, lowerCastPos + -upVector * capsuleRadius, Color.magenta);
            }

            rayToWallForward = new Ray(body.transform.position + upVector * 0.125f, vecToWallDetection);
            // The capsule is swept forward by only one radius, so only walls almost touching the
            // character register.
            if (Physics.CapsuleCast(upperCastPos, lowerCastPos, capsuleRadius, base.transform.forward, out rayToWallForwardHit, capsuleRadius, raycastLayerMask)) {
                float normalYDot = Mathf.Abs(Vector3.Dot(rayToWallForwardHit.normal, body.transform.up));
                // A hit counts as a wall only when its normal is within about 6 degrees of
                // horizontal (|dot with up| < 0.1); slopes and ledges are left to the steep check.
                if (normalYDot < 0.1f) {
                    if (Debug.isDebugBuild) {
                        Debug.DrawRay(rayToWallForwardHit.point, rayToWallForwardHit.normal, Color.red);
                    }
                    facingWall = true;
                    wallNormal = rayToWallForwardHit.normal;
                }
            }
        }

        // The old value is kept so the moving-state event fires only on a change and not every
        // frame.
        bool oldIsMoving = isMoving;
        // Only the forward or back stick axis decides moving; pure sideways input counts as
        // turning, not moving.
        isMoving = Mathf.Abs(movementInputScale) > movementInputThreshold;

        if (isMoving != oldIsMoving) {
            CustomEvents.FirePlayerMovingStateChange(isMoving);
        }

        isTurning = Mathf.Abs(turnInputScale) > turnInputThreshold;

        // get local velocity
        localVelocity = body.transform.InverseTransformVector(body.velocity);
    }

    protected virtual void UpdateMovement() {
    }

    /// <summary>
    /// Applies turn and orientation.
    /// </summary>
    /// <param name="context"></param>
    public virtual Quaternion UpdateCharacterOrientation(ICharacterUpdateContext context) {
        // Unless we're trying to turn around, follow the target transform orientation.
        Quaternion desiredWorldOrientation = targetTransform.rotation;

        // Velocity is expressed in the target's frame, so a negative z means the character is
        // moving backwards relative to where it should face.
        Vector3 movementAmount = targetTransform.worldToLocalMatrix.MultiplyVector(body.velocity);

        Vector3 xzMovement = movementAmount;
        xzMovement.y = 0;

        // Are we moving moderately fast, and with a significant backwards component?
        if (xzMovement.sqrMagnitude > 0.0025f && movementAmount.z < 0) {
            // If we're trying to walk backwards, then immediately actually turn around towards where we're going.
            // This is to prevent sliding down a slope while backing up which is dumb, and also helps reverse off of a wall.
            if (context.InputState.DPadInput.Value.y < 0) {
                // Facing the reversed target forward makes the character turn to face its
                // direction of travel while the stick is pulled back.
                desiredWorldOrientation = Quaternion.LookRotation(-targetTransform.forward, targetTransform.up);
            }
        } else {
            desiredWorldOrientation = targetTransform.rotation;
        }

        // Slerping with deltaTime times maxTurnSpeed moves a fraction of the remaining angle each
        // frame, so large gaps close fast and small ones ease out; at 60 fps and speed 4, about
        // 6.7% per frame.
        return Quaternion.Slerp(body.transform.rotation, desiredWorldOrientation, Time.deltaTime * maxTurnSpeed);
    }

    protected virtual void UpdateTurn() {
    }

    /// <summary>
    /// Updates the target orientation transform pose.
    /// </summary>
    public virtual Quaternion UpdateTargetOrientation(ITargetTransformContext context) {
        // If we were too long since out last frame, assume we may have been paused, and reset so we don't lose our turning inputs.
        if (lastUpdateTargetOrientation > 0) {
            float timeDelta = Time.time - lastUpdateTargetOrientation;
            // A gap of 1.5 frame deltas or more since the last call is read as a pause, and
            // turning restarts from rest rather than keeping a stale speed.
            if (timeDelta >= (context.TimeDelta * 1.5f)) { // This assumes we're running at least 2 FPS.  Otherwise turning controls will fail.
                this.currentTurnSpeed = 0.0f;
            }
        }

        // Desired speed is stick x times the context's degrees per second, so half-deflection asks
        // for half the turn rate.
        float desiredTurnSpeed = turnInputScale * context.TargetTurnDegreesPerSecond;
        float currentTurnDifference = desiredTurnSpeed - currentTurnSpeed;
        float absCurrentTurnDifference = Mathf.Abs(currentTurnDifference);

        // Only turn if we're actually having some difference, or if we want to de-accelerate towards a stop.
        if (absCurrentTurnDifference > 0.0001) {
            float proposedTurnAcceleration = turnAcceleration;
            // Deceleration (negative by default) is chosen whenever the speed is above the desired
            // speed, so with turning to the left it acts as the acceleration toward more negative
            // speeds.
            if (this.currentTurnSpeed > desiredTurnSpeed) {
                proposedTurnAcceleration = turnDeceleration;
            }
            float proposedAcceleration = proposedTurnAcceleration * context.TimeDelta;
            // Don't overshoot (if final frame delta is a factor)
            if (Mathf.Abs(proposedAcceleration) > absCurrentTurnDifference) {
                this.currentTurnSpeed = desiredTurnSpeed;
            }
            else {
                this.currentTurnSpeed += proposedAcceleration;
            }
        }
        else {
            this.currentTurnSpeed = desiredTurnSpeed;
        }

        float degreesToTurnThisFrame = currentTurnSpeed * context.TimeDelta;

        // Adjust the directional input axis based on the up vector
        Vector3 turnAxis = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterUpVector;
        // The timestamp is stored at the end so the next call can measure the gap from this one.
        lastUpdateTargetOrientation = Time.time;
        // The rotation is a per-frame delta about the character's up vector, not an absolute
        // orientation.
        return Quaternion.AngleAxis(degreesToTurnThisFrame, turnAxis);
    }

    /// <summary>
    /// Gets a value indicating whether the user is actually attempting to move or not.
    /// </summary>
    public bool IsMoving {
        get { return isMoving; }
    }

    /// <summary>
    /// Gets a value indicating whether the user is actually attempting to turn or not.
    /// </summary>
    public bool IsTurning {
        get { return isTurning; }
    }

    /// <summary>
    /// Gets a value indicating whether the character itself is on the ground. This is based
    /// on direct physical collisions, and so is widely very accurate (there can sometimes be
    /// minor offsets as its just measured via the collider center position which offset based).
    /// </summary>
    public bool IsOnGround {
        get { return !colliderOffGround; }
    }

    private bool CanSeePlayerLocal(Vector3 localPos, ICharacterUpdateContext context) {
        Vector3 worldPos = context.CameraDefaultTransform.TransformPoint(localPos);
        return CanSeePlayer(worldPos, context);
    }

    private bool CanSeePlayer(Vector3 wsPos, ICharacterUpdateContext context) {
        Vector3 raydir = (context.CharacterVisibleTargetTransform.position - wsPos).normalized;
        // cameraPosition keeps the last tested point only so the gizmo can draw it.
        cameraPosition = wsPos;

        Debug.DrawRay(wsPos, raydir * 10, Color.red);

        // The visibility test uses the computed direction with a range of 0 to 50000 and
        // optionally a sphere, so a thin gap the sphere can't pass counts as blocked.
        bool visible = Utils.CanSeePlayer(wsPos, raydir, 0.0f, 50000.0f, checkPlayerVisibilityWithSphereCast, this.checkPlayerVisibilitySphereCastRadius);

        return visible;
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(cameraPosition, checkPlayerVisibilitySphereCastRadius);
    }

    private Vector3 cameraPosition;

    /// <summary>
    /// Searches for an optimal camera height (Y)
    /// </summary>
    /// <returns>
    /// The local shouldered player position including an adjusted height factor.
    /// </returns>
    /// <param name='maxSteps'>
    /// Max number of binary-search steps.
    /// </param>
    /// <param name='localMaxStepSize'>
    /// Maximum step size for finding optimum camera position.
    /// </param>
    /// <param name='localStartPos'>
    /// Initial local shouldered player position.
    /// </param>
    public Vector3 SearchForOptimalCamHeight(int maxSteps, float localMaxStepSize, Vector3 localStartPos, float minY, ICharacterUpdateContext context) {
        Vector3 localOptimalPos = localStartPos;
        Vector3 localTestingPos = localStartPos;

        // The start point's visibility fixes the search direction: visible means probing downward
        // for the lowest clear height, blocked means probing upward until the view clears.
        bool initialCanSee = CanSeePlayerLocal(localStartPos, context);
        bool camUp = !initialCanSee;

        float stepSize = camUp ? localMaxStepSize : -localMaxStepSize;

        localTestingPos.y += stepSize;

        for (int i = 0; i < maxSteps; i++) {
            bool currentCanSeeValue = CanSeePlayerLocal(localTestingPos, context);
            if (initialCanSee) {
                if (currentCanSeeValue) {
                    localTestingPos.y += stepSize;
                } else {
                    // On a change of visibility the step is halved and reversed, so the search
                    // narrows around the edge between visible and blocked; ten iterations at step
                    // 1 resolve it to within about 1/512.
                    stepSize = stepSize * 0.5f;
                    localTestingPos.y -= stepSize;
                }
            } else {
                if (currentCanSeeValue) {
                    stepSize = stepSize * 0.5f;
                    localTestingPos.y -= stepSize;
                } else {
                    localTestingPos.y += stepSize;
                }
            }

            // The floor stops the search entirely, so a downward search never goes below the
            // obstruction height.
            if (localTestingPos.y < minY) {
                localTestingPos.y = minY;
                break;
            }

            localOptimalPos = localTestingPos;
        }


        // The last tested position is returned, which can be a blocked point when the iterations
        // run out on the wrong side.
        return localTestingPos;
    }

    /// <summary>
    /// Updates the camera min height.
    /// </summary>
    /// <param name='context'>
    /// Character update context.
    /// </param>
    public virtual Vector3 UpdateCameraMinHeight(ICharacterUpdateContext context) {
        // When snapped, the new global height will be accurate
        RaycastHit? vertRaycast = Utils.RaycastWorld(context.CameraOffsetTransform.position, Vector3.down, 1000f, 1000000f);
        // With no ground below the camera offset, a zero offset is returned and the smoothed
        // height is left untouched.
        if (!vertRaycast.HasValue) {
            return Vector3.zero;
        }

        // worldspace min height
        Vector3 minCamHeight = context.CameraDefaultTransform.localToWorldMatrix.MultiplyVector(new Vector3(0, minCamGroundHeight, 0));
        Vector3 minCamHeightWorldV3 = vertRaycast.Value.point + minCamHeight;

        // localspace min height
        Vector3 minLocalCamObstructionV3 = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint(minCamHeightWorldV3);
        float minLocalCamObstructionFloat = minLocalCamObstructionV3.y;

        // worldspace pos from vertical raycast test
        Vector3 defaultCamHeightPoint = context.CameraDefaultTransform.localToWorldMatrix.MultiplyPoint(Vector3.up * minLocalCamObstructionFloat);
        bool canSeePlayerOnDefaultCamHeight = CanSeePlayer(defaultCamHeightPoint, context);

        // The minimum is set before any update so the smoothed value can't be driven below ground
        // clearance this frame.
        cameraHeightValue.minValue = minLocalCamObstructionFloat;

        // When the view is clear at the minimum height, or searching is turned off, the camera
        // simply eases toward that minimum.
        if (canSeePlayerOnDefaultCamHeight || !seekOptimalCameraHeight) {
            cameraHeightValue.Update(minLocalCamObstructionFloat, context.TimeDelta);
            return new Vector3(0, cameraHeightValue.currentValue, 0);
        }

        Vector3 initialPosition = context.CameraOffsetTransform.localPosition;

        // The search never starts below the minimum, so the camera doesn't begin inside the
        // obstruction floor.
        if (initialPosition.y < minLocalCamObstructionFloat) {
            initialPosition.y = minLocalCamObstructionFloat;
        }

        // Binary search for optimum height
        Vector3 optimalShouldered = SearchForOptimalCamHeight(playerVisCheckIterations, playerVisCheckStepSize, initialPosition, minLocalCamObstructionFloat, context);

        cameraHeightValue.Update(optimalShouldered.y, context.TimeDelta);
        optimalShouldered.y = cameraHeightValue.currentValue;

        return optimalShouldered;
    }

    /// <summary>
    /// Updates the camera goal.
    /// </summary>
    /// <param name='context'>
    /// Character update context.
    /// </param>
    public virtual Transform UpdateCameraGoal(ICharacterUpdateContext context) {
        return context.CameraOffsetTransform;
    }

    public SmoothApproachedValueWithDampen cameraHeightValue;

    private float VelocityFromDistance(float distance, float minVelocity) {
        // Approach speed is proportional to the remaining distance but never below the minimum, so
        // the camera always reaches the goal in finite time instead of slowing forever.
        return Mathf.Max(distance * cameraSnappingParameters.distanceVelocityFactor, minVelocity);
    }

    private float AngularVelocityFromDegrees(float angleDegs) {
        return angleDegs * cameraSnappingParameters.angleDiffFactor;
    }

    private Vector3 cameraOffsetVelocity = Vector3.zero;

    /// <summary>
    /// Seeks the goal the camera transform.
    /// </summary>
    /// <param name='goal'>
    /// The transform to match the camera up to
    /// </param>
    /// <param name='camera'>
    /// </param>
    public bool SeekCameraGoal(ICharacterUpdateContext context, Transform goal, Transform camera) {
        bool oldSnapped = cameraSnappingParameters.snapped;

        float minMove = cameraSnappingParameters.minLocalMovePerSecond * localToWorldScale;
        float snapBreakDist = cameraSnappingParameters.breakSnapLocalDist * localToWorldScale;

        // A near-zero last-frame goal movement means the goal was still, so no catch-up is needed.
        bool anyLastFrameCameraGoalDifference = !Utils.CloseToZeroFast(context.LastCameraGoalPositionDiff, 0.000001f);

        Vector3 positionDiff = goal.position - camera.position;
        float distanceDiff = positionDiff.magnitude;

        float angularDiff = Quaternion.Angle(goal.rotation, camera.rotation);

        float distanceApproachVelocity = VelocityFromDistance(distanceDiff, minMove);
        float angularApproachVelocity = AngularVelocityFromDegrees(angularDiff);

        float distanceApproachAmount = distanceApproachVelocity * Time.deltaTime;
        float angularApproachAmount = angularApproachVelocity * Time.deltaTime;

        // If we're really close to the goal snap instantly
        if (distanceDiff < snapBreakDist && angularDiff < cameraSnappingParameters.breakSnapDegrees) {
            if (anyLastFrameCameraGoalDifference) {
                // While snapped, the step is at least as large as the goal's own movement last
                // frame, so a moving goal doesn't pull away from the camera.
                distanceApproachAmount = Mathf.Max(context.LastCameraGoalPositionDiff.magnitude, distanceApproachAmount);
                float magnitude;
                Vector3 axis;
                context.LastCameraGoalRotationDiff.ToAngleAxis(out magnitude, out axis);
                angularApproachAmount = Mathf.Max(magnitude, angularApproachAmount);
            }
            cameraSnappingParameters.snapped = true;

            if (cameraSnappingParameters.snapped != oldSnapped) {
                CustomEvents.FireCameraSnapped(context.CameraObject, goal);
            }

            if (distanceDiff > distanceApproachAmount) {
                // Moving along the unit direction by a capped amount avoids overshooting; the else
                // branch handles the final step and a zero distance, which avoids dividing by
                // zero.
                camera.position += (positionDiff / distanceDiff) * distanceApproachAmount;
            }
            else {
                camera.position = goal.position;
            }

            if (angularDiff > angularApproachAmount) {
                camera.rotation = Quaternion.RotateTowards(camera.rotation, goal.rotation, angularApproachAmount);
            }
            else {
                camera.rotation = goal.rotation;
            }


            return true;
        }

        // Outside the limits the camera is marked unsnapped, so only the unsnapped event can fire
        // below.
        cameraSnappingParameters.snapped = false;

        if (distanceDiff > distanceApproachAmount) {
            camera.position += (positionDiff / distanceDiff) * distanceApproachAmount;
        }
        else {
            camera.position = goal.position;
        }

        if (angularDiff > angularApproachAmount) {
            camera.rotation = Quaternion.RotateTowards(camera.rotation, goal.rotation, angularApproachAmount);
        }
        else {
            camera.rotation = goal.rotation;
        }

        if (cameraSnappingParameters.snapped != oldSnapped) {
            if (cameraSnappingParameters.snapped) {
                CustomEvents.FireCameraSnapped(context.CameraObject, goal);
            } else {
                CustomEvents.FireCameraUnsnapped(context.CameraObject, goal);
            }
        }

        return cameraSnappingParameters.snapped;
    }

    public virtual void UpdateInputState(IInputStateContext context) {
        this.movementInputScale = 0;
        this.movementInputMagnitude = 0;
        this.turnInputScale = 0;
        movementInputVector = Vector3.zero;

        // Set these each frame and hand them off to the state machine.
        jumpInput = false;
        jumpInputReleased = false;
        secondaryInput = false;
        backInput = false;

        context.InputState.ActionButtonInput.Enabled = true;
        context.InputState.DPadInput.Enabled = true;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
        context.InputState.BackButtonInput.Enabled = false;
    }

    /// <summary>
    /// Handles logic to adjust when the action button is pressed.
    /// </summary>
    /// <param name="context">Character update context.</param>
    public virtual bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        this.jumpInput = buttonInput.IsPressed;
        this.jumpInputReleased = buttonInput.WasReleasedThisFrame;

        return !context.IsJumping || GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext.CharacterAreaSurfaceType.Trampoline == 1.0f || GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext.CharacterAreaSurfaceType.Ice == 1.0f; // disallow jumping if jumping in progress
    }

    public virtual ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        return ActionButtonIcon.Jumping;
    }

    /// <summary>
    /// Handle movement input.
    /// </summary>
    public virtual void HandleDPadInput(ICharacterUpdateContext context, IVector2Input dpadInput) {
        if (context.InputState.DPadInput.Enabled) {
            movementInputScale = context.InputState.DPadInput.Value.y;
            movementInputMagnitude = context.InputState.DPadInput.ValueMagnitude;
            turnInputScale = context.InputState.DPadInput.Value.x;
            movementInputVector = new Vector3(context.InputState.DPadInput.Value.x, 0, context.InputState.DPadInput.Value.y);
        } else {
            movementInputScale = 0;
            movementInputMagnitude = 0;
            turnInputScale = 0;
            movementInputVector = Vector3.zero;
        }
    }
    /// <summary>
    /// Handle secondary action input.
    /// </summary>
    /// <param name="context">Character update context.</param>
    public virtual void HandleSecondaryActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        secondaryInput = context.InputState.SecondaryActionButtonInput.IsPressed;
    }

    protected bool backInput = false;
    /// <summary>
    /// Handle back input.
    /// </summary>
    public virtual void HandleBackButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        backInput = context.InputState.BackButtonInput.IsPressed;
    }
}
