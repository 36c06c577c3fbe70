/*
 * Runs a player's ride on a hang glider as a state machine that a coroutine steps through.
 * ReceiveTrigger stops the character's rigid body and fires a lock-on. When that lock-on completes
 * for this object, HangGlideCoroutine registers the class on the input stack and loops through the
 * Grabbing, Running, Jumping, Gliding/Dismounting, Falling and Landing phases, while CustomEvents
 * handlers move hangGliderState forward as animation events arrive. Each phase sets
 * localBodyVelocity and calls MoveByVelocity, which moves the body and keeps it below the ceiling
 * collider's recommended height. The camera offset, FOV and pitch/roll fields that the loops write
 * are handed back through the updater callbacks. Once the player lets go,
 * HangGliderFlyBackCoroutine flies the glider off, shrinks it, and respawns it after the player
 * has moved far enough away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One instance serves one glider. It acts as many input-stack updaters at once, and the coroutine
/// and the callbacks share state through the public fields below.
/// </summary>
public class HangGliderHandler : CharacterBaseMoveHandler, ITriggerReceiver, ICharacterHeightUpdater, ICameraOffsetUpdater,
    ILookAtOffsetUpdater, ICameraFOVUpdater, ICharacterHeightOffsetBlendUpdater, IDpadFilter, IMoveModeUpdater,
    ICharacterRollPitchYaw, IMultiUpdater {


    /// <summary>
    /// The states are listed in the usual order of a ride. Each phase loop in HangGlideCoroutine
    /// runs only while its own state holds, so an event that jumps ahead makes the skipped loops
    /// fall straight through.
    /// </summary>
    public enum HangGliderState {
        NotGliding,
        Grabbing,
        Running,
        Jumping,
        Gliding,
        Dismounting,
        Falling,
        Landing
    }

    /// <summary>
    /// The glider model. During a ride it is parented to the character, and afterwards it goes back
    /// to spawnParent. HangGliderFlyBackCoroutine then resets it to the spawn pose.
    /// </summary>
    public Transform gliderTransform = null;
    /// <summary>
    /// Found in Start as the first direct child named "Collider". It is disabled while the player
    /// is mounted and enabled again when the glider flies back.
    /// </summary>
    MeshCollider meshCollider = null;

    public ActionAreaTrigger actionAreaTrigger = null;
    IInputStack inputStack;
    public Animator hangGliderAnimator = null;
    public Animator playerAnimator = null;
    /// <summary>
    /// Supplies the ceiling that GetMaxRecommendedHeight and MoveByVelocity clamp against.
    /// </summary>
    public CeilingColliderBase celilingCollider = null;

    public float speed = 8;

    public float grabStartTime = 0f;
    /// <summary>
    /// Elapsed jump time is divided by this value, so jumpLinearPercent reaches 1 once this many
    /// seconds have passed since jumpStartTime.
    /// </summary>
    public float jumpTimeToApexInSeconds = 25f / 120f;
    public float jumpStartTime = 0f;
    /// <summary>
    /// The end value of the quadratic jump ease. Its output is stored in height.
    /// </summary>
    public float jumpHeight = 100f;
    public float dismountStartTime = 0f;
    public float dismountHeight = 0f;
    /// <summary>
    /// slowGlide and fastGlide are local velocities (y is sink, z is forward). The forward stick
    /// position lerps between them. With the defaults, a centred stick gives (0,-3,10).
    /// </summary>
    public Vector3 slowGlide = new Vector3(0f, -1f, 5f);
    public Vector3 fastGlide = new Vector3(0f, -5f, 15f);
    /// <summary>
    /// The live local velocity for the glide, fall and landing phases. ApproachVelocity, the
    /// landing events and the fall lerps all update it.
    /// </summary>
    public Vector3 currentGlideVelocity = Vector3.zero;
    /// <summary>
    /// The per-second cap on horizontal velocity change in ApproachVelocity.
    /// </summary>
    public float acceleration = 10f;
    /// <summary>
    /// maxClimb and maxFall scale the vertical velocity added when the stick is pulled back,
    /// depending on the sign of climbFallFactor.
    /// </summary>
    public float maxClimb = 5f;
    public float maxFall = 5f;
    /// <summary>
    /// Caps how fast the vertical velocity may rise per second in ApproachVelocity. A drop toward a
    /// lower target is not capped.
    /// </summary>
    public float climbFallAcceleration = 100f;
    public float pitchRollLerpScale = 10f;
    public float maxPitchAngle = 20f;
    public float maxRollAngle = 30f;
    /// <summary>
    /// Animator speed is 1 + factor * stick y. With 0.5, full forward gives 1.5 and full back gives
    /// 0.5.
    /// </summary>
    public float animationSpeedScaleFactor = 0.5f;
    public float height = 0f;
    public float fieldOfViewChange = 30f;
    /// <summary>
    /// The FOV change reported by CameraFOVUpdater. The jump eases it up to fieldOfViewChange, and
    /// landing eases it back to 0.
    /// </summary>
    public float cameraFOVChange = 0f;
    /// <summary>
    /// While gliding, the camera offset rises or falls by this amount times the stick's y value.
    /// </summary>
    public float stickCameraHeightChange = 10f;
    public float fallAcceleration = 30f;
    /// <summary>
    /// The downward speed approached during the Falling and Landing phases.
    /// </summary>
    public float maxFallSpeed = 30f;
    public float maxHeight = 150f;
    /// <summary>
    /// Multiplied by the current fall speed to get the ground distance at which the drop-and-roll
    /// animation is triggered.
    /// </summary>
    public float fallAnimationTime = 25f/30f;
    /// <summary>
    /// The full landing duration copied into fullLandAnimationTime. The auto value is used after a
    /// normal jump, and the manual value after a drop from the Falling phase.
    /// </summary>
    public float autoLandAnimationTimeFull = 1.7916666f;
    public float manualLandAnimationTimeFull = 1.5416666f;
    /// <summary>
    /// CheckForForcedBail projects the current sink speed over this many seconds to decide whether
    /// the ground is too close to keep gliding.
    /// </summary>
    public float forceBailTimeToGround = 0.375f;
    /// <summary>
    /// Set by ForceBailout and checked in CheckForForcedBail. It is cleared when each glide phase
    /// starts.
    /// </summary>
    public bool forceBail = false;
    /// <summary>
    /// The camera offset at the end of the jump ease and the base offset while gliding.
    /// </summary>
    public Vector3 cameraOffsetTarget = new Vector3(0f, -6.5f, 0f);
    public Vector3 cameraOffsetCurrent = Vector3.zero;
    /// <summary>
    /// The duration that the landing camera and FOV blend-out is spread across.
    /// </summary>
    public float fullLandAnimationTime = 1.75f;
    public AudioSource eventAudioSource = null;
    public AudioSource loopAudioSource = null;
    public AudioClip sfxHangGliderGrab = null;
    public AudioClip sfxHangGliderLetGo = null;
    public AudioClip sfxHangGliderLand = null;
    public AudioClip sfxHangGliderLoop = null;


    /// <summary>
    /// The last position change computed by MoveLocalDiff or MoveWorldDiff. The coroutine resets it
    /// between phases.
    /// </summary>
    public Vector3 targetPositionDelta = Vector3.zero;
    /// <summary>
    /// The last yaw rotation computed by UpdateTargetOrientation.
    /// </summary>
    public Quaternion targetOrientationDelta = Quaternion.identity;
    /// <summary>
    /// These instructions are cached so that WaitType can return the same objects on every frame.
    /// </summary>
    WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
    WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
    public float grabAnimationLength = 100f / 30f;
    /// <summary>
    /// The glider's pose and parent as recorded in Start, used to restore it after a ride.
    /// </summary>
    Vector3 spawnPosition = Vector3.zero;
    Quaternion spawnRotation = Quaternion.identity;
    Transform spawnParent;
    /// <summary>
    /// When present, its WaterDepth is added to every ground distance from DistanceToGround.
    /// </summary>
    public EverestFloorCollider floorCollider;
    /// <summary>
    /// Disabled while a ride is in progress and enabled again after the glider respawns.
    /// </summary>
    public Collider platformStepCollider = null;

    /// <summary>
    /// Chooses both the yield used between loop iterations (WaitType) and the time step (Delta).
    /// </summary>
    public UpdateMode updateMode;
    /// <summary>
    /// The local velocity that MoveByVelocity turns into world movement. Each phase loop sets it
    /// before moving.
    /// </summary>
    public Vector3 localBodyVelocity = Vector3.zero;
    /// <summary>
    /// Within this vertical distance below the recommended maximum height, MoveByVelocity scales
    /// movement down.
    /// </summary>
    public float velocityDampenRadius = 15f;
    /// <summary>
    /// The margin subtracted from the ceiling collider's recommended height.
    /// </summary>
    public float offsetFromMaxRecommendedHeight = 5f;
    /// <summary>
    /// The glider respawns only after the player is farther than this from spawnPosition.
    /// </summary>
    public float minPlayerDistanceBeforeRespawn = 10f;
    /// <summary>
    /// The lowest fraction of horizontal speed kept when MoveByVelocity dampens near the ceiling.
    /// </summary>
    public float minDampenedHorizontalFactor = 0.2f;
    /// <summary>
    /// Gates stick input into UpdateCharacterRollPitchYaw. It is true only during the Gliding
    /// phase.
    /// </summary>
    bool allowPitchAndRoll = false;

    /// <summary>
    /// currentPitch and currentRoll are smoothed toward stick-driven targets in
    /// UpdateCharacterRollPitchYaw. They are zeroed at the start of each ride.
    /// </summary>
    public SymetricSmoothApproachedValueWithDampen currentPitch;
    public SymetricSmoothApproachedValueWithDampen currentRoll;

    HangGliderState hangGliderState = HangGliderState.NotGliding;
    /// <summary>
    /// Cached in Start. ReceiveTrigger, MoveByVelocity and UpdateConstraints use it.
    /// </summary>
    IRigidBodyCharacterUpdateContext context;

    /// <summary>
    /// Start records the spawn pose and caches the global input stack, animator and rigid-body
    /// context. ReceiveTrigger and the coroutines depend on these fields being set first.
    /// </summary>
    public override void Start() {
        base.Start();

        spawnPosition = gliderTransform.position;
        spawnRotation = gliderTransform.rotation;
        spawnParent = gliderTransform.parent;


        GameObject collider = null;
        // Only direct children are searched, and the loop stops at the first child named
        // "Collider".
        foreach(Transform child in gliderTransform) {
            if(child.gameObject.name.Equals("Collider") ) {
                collider = child.gameObject;
                break;
            }
        }
        if(collider != null) {
            meshCollider = collider.GetComponent<MeshCollider>();
            meshCollider.enabled = true;
        }

        inputStack = GlobalInterfaces.Instance.InputStack;

        // The loop source is set to repeat and stopped here. It only plays once the grab phase
        // ends.
        loopAudioSource.loop = true;
        eventAudioSource.loop = false;
        loopAudioSource.Stop();
        playerAnimator = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterAnimator;
        context = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext;


    }

    /// <summary>
    /// Each subscription here is paired with an unsubscription in OnDisable, so a disabled glider
    /// gets no state changes.
    /// </summary>
    void OnEnable() {
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
        CustomEvents.PlayerHangGliderStartRunning += CustomEvents_PlayerHangGliderStartRunning;
        CustomEvents.PlayerHangGliderJump += CustomEvents_PlayerHangGliderJump;
        CustomEvents.PlayerHangGliderJumpDone += CustomEvents_PlayerHangGliderJumpDone;
        CustomEvents.PlayerHangGliderGrabAnimationDone += CustomEvents_PlayerHangGliderGrabAnimationDone;
        CustomEvents.PlayerHangGliderCanStartFalling += CustomEvents_PlayerHangGliderCanStartFalling;
        CustomEvents.PlayerLanded += CustomEvents_PlayerLanded;
        CustomEvents.PlayerLandAnimationDone += CustomEvents_PlayerLandAnimationDone;
        CustomEvents.PlayerLandingRollDone += CustomEvents_PlayerLandingRollDone;
        CustomEvents.HangGliderBailout += CustomEvents_HangGliderBailout;
    }

    void OnDisable() {
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
        CustomEvents.PlayerHangGliderStartRunning -= CustomEvents_PlayerHangGliderStartRunning;
        CustomEvents.PlayerHangGliderJump -= CustomEvents_PlayerHangGliderJump;
        CustomEvents.PlayerHangGliderJumpDone -= CustomEvents_PlayerHangGliderJumpDone;
        CustomEvents.PlayerHangGliderGrabAnimationDone -= CustomEvents_PlayerHangGliderGrabAnimationDone;
        CustomEvents.PlayerHangGliderCanStartFalling -= CustomEvents_PlayerHangGliderCanStartFalling;
        CustomEvents.PlayerLanded -= CustomEvents_PlayerLanded;
        CustomEvents.PlayerLandAnimationDone -= CustomEvents_PlayerLandAnimationDone;
        CustomEvents.PlayerLandingRollDone -= CustomEvents_PlayerLandingRollDone;
        CustomEvents.HangGliderBailout -= CustomEvents_HangGliderBailout;
    }

    /// <summary>
    /// Only sets forceBail. The landing itself starts at the next CheckForForcedBail during the
    /// glide loop.
    /// </summary>
    void CustomEvents_HangGliderBailout() {
        ForceBailout();
    }

    /// <summary>
    /// ReceiveTrigger fires the lock-on with this gameObject as the source. The check means only
    /// this glider's lock-on starts its ride.
    /// </summary>
    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget) {
        if(source == gameObject) {
            StartCoroutine(HangGlideCoroutine());
        }
    }


    /// <summary>
    /// This handler and the others below ignore the player argument. Any instance subscribed when
    /// the event fires changes its state.
    /// </summary>
    void CustomEvents_PlayerHangGliderStartRunning(GameObject player) {
        hangGliderState = HangGliderState.Running;
    }

    void CustomEvents_PlayerHangGliderJump(GameObject player) {
        hangGliderState = HangGliderState.Jumping;
        jumpStartTime = Time.time;
    }

    /// <summary>
    /// This event moves Grabbing straight to Gliding, so the Running and Jumping loops are skipped.
    /// </summary>
    void CustomEvents_PlayerHangGliderGrabAnimationDone(GameObject player) {
        hangGliderState = HangGliderState.Gliding;
    }

    void CustomEvents_PlayerHangGliderCanStartFalling(GameObject player) {
        hangGliderState = HangGliderState.Falling;
    }

    /// <summary>
    /// Only matters during Landing, where it removes the vertical part of the landing velocity.
    /// </summary>
    void CustomEvents_PlayerLanded(GameObject player) {
        if(hangGliderState == HangGliderState.Landing) {
                        currentGlideVelocity.y = 0f;
        }
    }

    /// <summary>
    /// Zeroing the velocity here stops the landing slide. The final magnitude handed to
    /// TargetMoveVelocity is then 0.
    /// </summary>
    void CustomEvents_PlayerLandingRollDone(GameObject player) {
        currentGlideVelocity = Vector3.zero;
    }

    /// <summary>
    /// Ending Landing makes the landing loop exit and the coroutine run its cleanup.
    /// </summary>
    void CustomEvents_PlayerLandAnimationDone(GameObject player) {
        if(hangGliderState == HangGliderState.Landing) {
            hangGliderState = HangGliderState.NotGliding;
            
        }
    }

    /// <summary>
    /// After a jump, the landing blend uses the automatic-landing duration. A later drop from
    /// Falling replaces it with the manual value.
    /// </summary>
    void CustomEvents_PlayerHangGliderJumpDone(GameObject player) {
        hangGliderState = HangGliderState.Gliding;
        fullLandAnimationTime = autoLandAnimationTimeFull;
    }

    /// <summary>
    /// Registers this object under every role it plays. StopHandling removes the same set.
    /// </summary>
    public override void StartHandling() {
        inputStack.StartHandling((IRigidBodyUpdater)this);
        inputStack.StartHandling((ITargetOrientationUpdater)this);
        inputStack.StartHandling((ICameraGoalUpdater)this);
        inputStack.StartHandling((ICameraGoalSeeker)this);
        inputStack.StartHandling((IInputStateUpdater)this);
        inputStack.StartHandling((IActionButtonHandler)this);
        inputStack.StartHandling((ISecondaryActionButtonHandler)this);
        inputStack.StartHandling((IBackButtonHandler)this);
        inputStack.StartHandling((IDPadHandler)this);

        inputStack.StartHandling((ICharacterOrientationUpdater)this);
        inputStack.StartHandling((ICharacterHeightUpdater)this);
        inputStack.StartHandling((ICharacterHeightOffsetBlendUpdater)this);
        inputStack.StartHandling((ICameraOffsetUpdater)this);
        inputStack.StartHandling((ILookAtOffsetUpdater)this);
        inputStack.StartHandling((ICameraFOVUpdater)this);
        inputStack.StartHandling((ICharacterRollPitchYaw)this);
        inputStack.StartHandling((IMoveModeUpdater)this);
        inputStack.StartHandling((IDpadFilter)this);
    }

    public override void StopHandling() {
        inputStack.StopHandling((IRigidBodyUpdater)this);
        inputStack.StopHandling((ITargetOrientationUpdater)this);
        inputStack.StopHandling((ICameraGoalUpdater)this);
        inputStack.StopHandling((ICameraGoalSeeker)this);
        inputStack.StopHandling((IInputStateUpdater)this);
        inputStack.StopHandling((IActionButtonHandler)this);
        inputStack.StopHandling((ISecondaryActionButtonHandler)this);
        inputStack.StopHandling((IBackButtonHandler)this);
        inputStack.StopHandling((IDPadHandler)this);

        inputStack.StopHandling((ICharacterOrientationUpdater)this);
        inputStack.StopHandling((ICharacterHeightUpdater)this);
        inputStack.StopHandling((ICharacterHeightOffsetBlendUpdater)this);
        inputStack.StopHandling((ICameraOffsetUpdater)this);
        inputStack.StopHandling((ILookAtOffsetUpdater)this);
        inputStack.StopHandling((ICameraFOVUpdater)this);
        inputStack.StopHandling((ICharacterRollPitchYaw)this);
        inputStack.StopHandling((IMoveModeUpdater)this);
        inputStack.StopHandling((IDpadFilter)this);
    }

    /// <summary>
    /// Freezes the character's body and turns off gravity before the lock-on. The glider collider
    /// is disabled so it cannot push the player while the player attaches.
    /// </summary>
    public void ReceiveTrigger(ITriggerContext triggerContext) {


        context.CharacterRigidBody.useGravity = false;
        context.CharacterRigidBody.velocity = Vector3.zero;
        context.CharacterRigidBody.angularVelocity = Vector3.zero;

        if(meshCollider != null) {
            meshCollider.enabled = false;
        }

        LockTarget target = new LockTarget(gliderTransform, true, true, (IAnimationSegment)null, false, true);
        CustomEvents.FireLockOn(gameObject, target);
    }

    /// <summary>
    /// A fresh press while Gliding starts the dismount. Returning false does not claim the button.
    /// </summary>
    public override bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        if(hangGliderState == HangGliderState.Gliding) {
            if(buttonInput.WasPressedThisFrame == true) {
                StartDismount();
            }
        }
        return false;
    }

    /// <summary>
    /// Shows the backpack icon only while gliding, which matches when UpdateInputState enables the
    /// action button.
    /// </summary>
    public override ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        if(hangGliderState == HangGliderState.Gliding) {
            return ActionButtonIcon.Backpack;
        }
        return ActionButtonIcon.Default;
    }

    /// <summary>
    /// The action button and D-pad work only in Gliding. In all other phases they are off, so
    /// UpdateTargetOrientation does not yaw then.
    /// </summary>
    public override void UpdateInputState(IInputStateContext context) {
        context.InputState.ActionButtonInput.Enabled = hangGliderState == HangGliderState.Gliding;
        context.InputState.DPadInput.Enabled = hangGliderState == HangGliderState.Gliding;
        context.InputState.BackgroundDrag.Enabled = false;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
    }

    /// <summary>
    /// Removes the action button handler at once, so further presses cannot restart the dismount.
    /// The let-go animation is expected to raise the falling event that ends Dismounting.
    /// </summary>
    void StartDismount() {
        dismountStartTime = Time.time;
        dismountHeight = 0f;
        hangGliderState = HangGliderState.Dismounting;
        playerAnimator.SetTrigger("HG Let Go Fast");
        inputStack.StopHandling((IActionButtonHandler)this);
        }

    public void SetInputStack(IInputStack inputStack) {
        this.inputStack = inputStack;
    }

    /// <summary>
    /// Casts along the character's down axis from the target position. The local branch maps the
    /// hit distance d through worldToLocalMatrix, which under a uniform scale of 2 turns a 10-unit
    /// hit into 5. A miss returns 0.
    /// </summary>
    public float DistanceToGround(ICharacterUpdateContext context, bool worldspace) {
    
        RaycastHit? raycastHit = Utils.RaycastLayerMask(context.TargetTransform.position, -context.CharacterTransform.up, (int)raycastLayerMask, 0f, 1000000f);

        if(raycastHit.HasValue) {
            float localDistance = raycastHit.Value.distance;
            if(floorCollider != null) {
                localDistance += floorCollider.WaterDepth;
            }
            if(worldspace == true) {
                return localDistance;
            } else {
                return context.TargetTransform.worldToLocalMatrix.MultiplyVector(new Vector3(localDistance, 0f, 0f)).magnitude;
            }
        } else {
            return 0f;
        }
    }

    /// <summary>
    /// Converts a local displacement to world space. When alongGround is set, the move is resolved
    /// by a raycast against the target's down axis. It places the rigid body and records the delta
    /// actually applied.
    /// </summary>
    public void MoveLocalDiff(Vector3 localDiff, ICharacterUpdateContext context, bool alongGround) {

        Vector3 posDiff = context.TargetTransform.TransformVector(localDiff);

        Vector3 newPos;
        if(alongGround == true) {
            Vector3 aimDirWorld = (-context.TargetTransform.localToWorldMatrix.GetColumn(1)).normalized;
            newPos = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, posDiff, aimDirWorld, 2, 0.001f, 1000f);
        } else {
            newPos = context.TargetTransform.position + posDiff;
        }

        this.context.CharacterRigidBody.position = newPos;
        targetPositionDelta = newPos - context.TargetTransform.position;
    }

    /// <summary>
    /// Computes the same new position as MoveLocalDiff from a world-space displacement, but only
    /// records targetPositionDelta and does not move the body.
    /// </summary>
    public void MoveWorldDiff(Vector3 displacementWorldSpace, ICharacterUpdateContext context, bool alongGround) {

        Vector3 newPos;
        if(alongGround == true) {

            Vector3 aimDirWorld = (-context.TargetTransform.localToWorldMatrix.GetColumn(1)).normalized;
            newPos = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, displacementWorldSpace, aimDirWorld, 2, 0.001f, 1000f);
        } else {
            newPos = context.TargetTransform.position + displacementWorldSpace;
        }

     
        targetPositionDelta = newPos - context.TargetTransform.position;
    }

    void HandlePitchAndRoll(ICharacterUpdateContext context) {
        HandlePitchAndRoll(context, Vector2.zero);
    }

    void HandlePitchAndRoll(ICharacterUpdateContext context, Vector2 dPadValue, float snapThreshold = 0.00001f) {

        float targetPitch = dPadValue.y * currentPitch.maxValue;
        float targetRoll = -dPadValue.x * currentRoll.maxValue;
    }

    /// <summary>
    /// Projects the fall distance over forceBailTimeToGround. For example, a velocity y of -8 and
    /// 0.375 s gives 3, so a ground distance of 3 or less (or a set forceBail) switches to Landing
    /// and triggers the let-go-and-land animation.
    /// </summary>
    bool CheckForForcedBail(ICharacterUpdateContext context) {
        float distanceToGround = DistanceToGround(context, false);
        float projectedFallDistance = -currentGlideVelocity.y * forceBailTimeToGround;

        if(forceBail == true || projectedFallDistance >= distanceToGround) {
            hangGliderState = HangGliderState.Landing;
            context.CharacterAnimator.SetTrigger("HG Let Go and Land");

            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs in three stages. The glider accelerates straight up until it leaves the view, then
    /// shrinks while it keeps moving, and finally waits for the player to move away before it
    /// respawns.
    /// </summary>
    public IEnumerator HangGliderFlyBackCoroutine(Vector3 localGlideVelocity) {
        if(meshCollider != null) {
            meshCollider.enabled = true;
        }

        // Drops the vertical part so the glider starts from its horizontal speed. Its velocity
        // then lerps over one second toward a straight-up speed of fastGlide's length (about 15.8
        // with the defaults).
        localGlideVelocity.y = 0f;
        Vector3 targetLocalVelocity = Vector3.up * fastGlide.magnitude;
        Vector3 startingVel = transform.TransformVector(localGlideVelocity);
        Vector3 targetVel = transform.TransformVector(targetLocalVelocity).magnitude * Vector3.up;
        Vector3 curVelocity = startingVel;
        float timeToTargetVelocity = 1f;

        float startTime = Time.time;
        yield return null;
        while(true) {
            float ellapsed = Time.time - startTime;
            float velocityLerpFactor = Mathf.Clamp01(ellapsed / timeToTargetVelocity);
            curVelocity = Vector3.Lerp(startingVel, targetVel, velocityLerpFactor);

            Vector3 posDelta = curVelocity * Time.deltaTime;
            gliderTransform.position += posDelta;
            // Points the glider along its motion, using this object's up axis as the up hint.
            gliderTransform.rotation = Quaternion.LookRotation(posDelta.normalized, transform.localToWorldMatrix.GetColumn(1).normalized);

            Vector3 viewportPos = Camera.main.WorldToViewportPoint(gliderTransform.position);
            // Leaves only after the speed ramp has finished and the glider is above or below the
            // viewport.
            if((viewportPos.y > 1f || viewportPos.y < 0f) && velocityLerpFactor == 1f) {
                break;
            }
            yield return null;
        }

        float scaleStart = Time.time;
        // The scale eases from 1 to 0.001 over the same one-second span while the glider keeps its
        // last velocity.
        while(true ) {
            float scaleLerp = Mathf.Clamp01((Time.time - scaleStart) / timeToTargetVelocity);
            float scale = Mathf.Lerp(1f, 0.001f, scaleLerp);
            gliderTransform.localScale = new Vector3(scale, scale, scale);

            Vector3 posDelta = curVelocity * Time.deltaTime;
            gliderTransform.position += posDelta;

            if(scaleLerp == 1f) {
                break;
            }

            yield return null;
        }

        // Compares squared distances, so the default 10 becomes 100. The respawn waits until the
        // player is farther than that from spawnPosition.
        float sqrDistanceToRespawnPoint = (spawnPosition - GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position).sqrMagnitude;
        while(sqrDistanceToRespawnPoint <= (minPlayerDistanceBeforeRespawn * minPlayerDistanceBeforeRespawn)) {
            sqrDistanceToRespawnPoint = (spawnPosition - GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.position).sqrMagnitude;
            yield return null;
        }

        // Restores the spawn pose, resets the glider animator and grows the model back in over one
        // second. It then re-arms the trigger so the glider can be used again.
        gliderTransform.position = spawnPosition;
        gliderTransform.rotation = spawnRotation;
        hangGliderAnimator.SetTrigger("Reset");
        StartCoroutine(Utils.ScaleOverTimeCoroutine(gliderTransform, new EaseInOutController(0.0001f, 1f, EasingType.Quadratic), 1f));
        actionAreaTrigger.TriggerActive = true;
        if(platformStepCollider != null) {
            platformStepCollider.enabled = true;
        }
    }

    /// <summary>
    /// Horizontal speed moves toward the target by at most acceleration*step. For example, z goes
    /// from 10 toward 15 with 10 and 0.02, giving 10.2. The vertical part snaps to the target if it
    /// is lower or within climbFallAcceleration*step (2 with 100 and 0.02), and otherwise rises by
    /// that cap.
    /// </summary>
    Vector3 ApproachVelocity(Vector3 current, Vector3 target, float step) {
        float startY = current.y;
        float targetY = target.y;

        current.y = 0f;
        target.y = 0f;

        Vector3 approachTarget = target - current;
        Vector3 maxMove = approachTarget.normalized * acceleration * step;

        Vector3 approached;
        if(approachTarget.magnitude < maxMove.magnitude) {
            approached = target;
        } else {
            approached = current + maxMove;
        }

        float climbFallDelta = targetY - startY;
        float climbFallMaxDelta = climbFallAcceleration * step;
        if(climbFallDelta < climbFallMaxDelta) {
            approached.y = targetY;
        } else {
            approached.y = startY + climbFallMaxDelta;
        }
       return approached;
    }


    /// <summary>
    /// Manual mode yields null, which resumes the coroutine next frame. Any other mode gets the
    /// matching cached instruction.
    /// </summary>
    public YieldInstruction WaitType {
        get {
            switch(updateMode) {
                case UpdateMode.Manual: {
                        return null;
                    }
                case UpdateMode.FixedUpdate: {
                        return waitForFixedUpdate;
                    }
                case UpdateMode.Update: {
                        return waitForEndOfFrame;
                    }
            }
            return null;
        }
    }

    /// <summary>
    /// The fixed time step is used only in FixedUpdate mode. Every other case uses the frame delta.
    /// </summary>
    public float Delta {
        get {
            switch(updateMode) {
                case UpdateMode.Manual: {
                        return Time.deltaTime;
                    }
                case UpdateMode.Update: {
                        return Time.deltaTime;
                    }
                case UpdateMode.FixedUpdate: {
                        return Time.fixedDeltaTime;
                    }
            }
            return Time.deltaTime;
        }
    }

    /// <summary>
    /// Near the ceiling, the movement is scaled by factor = remaining distance /
    /// velocityDampenRadius. A distance of 6 with a radius of 15 gives 0.4 on y and max(0.2, 0.4)
    /// on x and z. At or above the limit, y becomes 0 and horizontal keeps 0.2. After moving, y is
    /// clamped to the limit again.
    /// </summary>
    void MoveByVelocity() {
        Vector3 moveVelocityWorld = context.TargetTransform.TransformVector(localBodyVelocity);
        Vector3 currentPosition = context.CharacterRigidBody.position;
        float maxRecommendedHeight = GetMaxRecommendedHeight(currentPosition);
        float distanceFromMaxRecommendedHeight = maxRecommendedHeight - currentPosition.y;
        if(distanceFromMaxRecommendedHeight <= velocityDampenRadius) {
            float factor = Mathf.Clamp01(distanceFromMaxRecommendedHeight/velocityDampenRadius);
            moveVelocityWorld.y *= factor;
            moveVelocityWorld.x *= Mathf.Max(minDampenedHorizontalFactor, factor);
            moveVelocityWorld.z *= Mathf.Max(minDampenedHorizontalFactor, factor);
            
        }
        context.CharacterRigidBody.transform.position += moveVelocityWorld * Delta;
        currentPosition = context.CharacterRigidBody.position;
        currentPosition.y = Mathf.Min(GetMaxRecommendedHeight(currentPosition), currentPosition.y);
        context.CharacterRigidBody.position = currentPosition;
    }

    float GetMaxRecommendedHeight(Vector3 position) {
        return celilingCollider.MaxRecommendedHeight(position) - offsetFromMaxRecommendedHeight;
    }

    /// <summary>
    /// Drives one whole ride. It resets the per-ride fields, then waits in each phase loop until an
    /// event or a check changes hangGliderState. The local context shadows the field, and
    /// this.context is used where the cached field is meant.
    /// </summary>
    public IEnumerator HangGlideCoroutine() {
        IRigidBodyCharacterUpdateContext context = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext;

        targetPositionDelta = Vector3.zero;
        targetOrientationDelta = Quaternion.identity;

        grabStartTime = Time.time;
        hangGliderState = HangGliderState.Grabbing;
        dismountStartTime = 0f;
        jumpStartTime = 0f;
        dismountHeight = 0f;
        currentPitch.targetValue = 0f;
        currentRoll.targetValue = 0f;
        currentPitch.currentValue = 0f;
        currentRoll.currentValue = 0f;
        currentGlideVelocity = Vector3.zero;
        cameraOffsetCurrent = Vector3.zero;
        allowPitchAndRoll = false;

        // The camera offset ease runs from 0 to 1 and scales cameraOffsetTarget. The FOV ease runs
        // from 0 to fieldOfViewChange. Both run forward during the jump and backward during
        // landing.
        EaseInOutController cameraOffsetHeightController = new EaseInOutController(0f, 1f, EasingType.Sinusoidal);
        EaseInOutController fovController = new EaseInOutController(0f, fieldOfViewChange, EasingType.Sinusoidal);

        hangGliderAnimator.SetTrigger("TakeOff");
        playerAnimator.SetTrigger("HG Grab");
        StartHandling();

        if(platformStepCollider != null) {
            platformStepCollider.enabled = false;
        }
        yield return WaitType;

        // This is the midpoint forward speed, 10 with the defaults. speedSpanZ is the gap from
        // there to fastGlide, which is 5.
        float normalGlideSpeed = Vector3.Lerp(slowGlide, fastGlide, 0.5f).z;
        float speedSpanZ = fastGlide.z - normalGlideSpeed;

        eventAudioSource.clip = sfxHangGliderGrab;
        StartCoroutine(Utils.PlaySoundAfterDelay(eventAudioSource, 17f, 24f));

        while(hangGliderState == HangGliderState.Grabbing) {
            yield return WaitType;
        }

        loopAudioSource.clip = sfxHangGliderLoop;
        loopAudioSource.Play();

        // Attaches the glider to the character's collision offset with a zeroed local pose, so it
        // follows the body for the rest of the ride.
        gliderTransform.parent = context.CharacterCollisionOffset;
        gliderTransform.localPosition = Vector3.zero;
        gliderTransform.localRotation = Quaternion.identity;
        gliderTransform.localScale = Vector3.one;

        while(hangGliderState == HangGliderState.Running) {
            // While running, the character moves straight ahead at the midpoint glide speed.
            localBodyVelocity = new Vector3(0f, 0f, normalGlideSpeed);
            MoveByVelocity();


            yield return WaitType;
        }

        targetPositionDelta = Vector3.zero;

        EaseInOutController jumpController = new EaseInOutController(0f, jumpHeight, EasingType.Quadratic);
        while(hangGliderState == HangGliderState.Jumping) {

            // For example, 0.1 s into a jump with an apex time of about 0.208 s gives a percent of
            // about 0.48. That value drives the camera offset, FOV, height and an upward velocity
            // that grows with it.
            float timeDiff = Time.time - jumpStartTime;
            float jumpLinearPercent = Mathf.Clamp(timeDiff / jumpTimeToApexInSeconds, 0, 1);
            cameraOffsetCurrent = cameraOffsetHeightController.GetValue(jumpLinearPercent) * cameraOffsetTarget;
            cameraFOVChange = fovController.GetValue(jumpLinearPercent);
            height = jumpController.GetValue(jumpLinearPercent);
            localBodyVelocity = new Vector3(0f, jumpLinearPercent * normalGlideSpeed, normalGlideSpeed);
            MoveByVelocity();
            yield return WaitType;
        }

        // The glide starts at the midpoint velocity, (0,-3,10) with the defaults. Any earlier bail
        // request is cleared.
        speed = context.TargetMoveVelocity.maxVelocity;
        currentGlideVelocity = Vector3.Lerp(slowGlide, fastGlide, 0.5f);
        forceBail = false;
        allowPitchAndRoll = true;
        while(hangGliderState == HangGliderState.Gliding || hangGliderState == HangGliderState.Dismounting) {
            Vector2 input = context.InputState.DPadInput.Value;
            // Dismounting reuses this loop with the stick neutralised, so the glider coasts toward
            // the midpoint velocity until the falling event arrives.
            if(hangGliderState == HangGliderState.Dismounting) {
                input = Vector2.zero;
                allowPitchAndRoll = false;
            }

            // Maps stick y from the range -1..1 to 0..1. Full back gives slowGlide and full
            // forward gives fastGlide.
            float forwardFactor = (input.y + 1f) * 0.5f;
            Vector3 targetVelocity = Vector3.Lerp(slowGlide, fastGlide, forwardFactor);

            // When the stick is pulled back, speed above normal turns into climb. With the
            // defaults, z of 12.5 gives a factor of 1 and +5 up, z of 7.5 gives 0, and z of 5
            // gives -0.5, which is 2.5 down.
            if(input.y < 0f) {

                float climbFallFactor = Mathf.Clamp((currentGlideVelocity.z - normalGlideSpeed + speedSpanZ / 2) / (speedSpanZ), -1f, 1f);

                if(climbFallFactor > 0d) {
                    targetVelocity += climbFallFactor * maxClimb * Vector3.up;
                } else {
                    targetVelocity += climbFallFactor * maxFall * Vector3.up;
                }
            }
            currentGlideVelocity = ApproachVelocity(currentGlideVelocity, targetVelocity, Delta);
            localBodyVelocity = currentGlideVelocity;
            MoveByVelocity();

            hangGliderAnimator.speed = 1f + animationSpeedScaleFactor * input.y;
            context.CharacterAnimator.speed = 1f + animationSpeedScaleFactor * input.y;

            // Keeps the body's rotation matched to the target orientation that the D-pad yaws.
            context.CharacterRigidBody.transform.rotation = context.TargetTransform.rotation;

            // A switch to Landing here ends the loop and also skips the Falling loop, so the
            // landing starts directly.
            CheckForForcedBail(context);
            yield return WaitType;
        }

        // Clears the glide-only effects before the glider is released.
        allowPitchAndRoll = false;

        hangGliderAnimator.speed = 1f;
        context.CharacterAnimator.speed = 1f;

        targetPositionDelta = Vector3.zero;
        targetOrientationDelta = Quaternion.identity;

        gliderTransform.parent = spawnParent;


        CustomEvents.FirePlayerHangGliderStopColliding(context.CharacterAnimator.gameObject);
        // The glider flies off using the player's local velocity at release, while the player
        // continues without it.
        StartCoroutine(HangGliderFlyBackCoroutine(currentGlideVelocity));
        loopAudioSource.Stop();
        eventAudioSource.clip = sfxHangGliderLetGo;
        eventAudioSource.Play();

        while(hangGliderState == HangGliderState.Falling) {
            HandlePitchAndRoll(context, Vector2.zero);

            // Eases the velocity toward a straight fall at maxFallSpeed, at a rate of Delta*5 per
            // step.
            currentGlideVelocity = Vector3.Lerp(currentGlideVelocity, new Vector3(0f, -maxFallSpeed, 0f), Delta * 5f);

            float localDistanceToGround = DistanceToGround(context, false);

            // At a fall speed of 30, the default time gives a trigger height of 25. Once the
            // ground is that close or closer, the drop-and-roll starts and the manual landing
            // duration is used.
            float landAnimationTriggerHeight = -currentGlideVelocity.y * fallAnimationTime;


            if(localDistanceToGround <= landAnimationTriggerHeight) {
                playerAnimator.SetTrigger("HG Drop and Roll");
                hangGliderState = HangGliderState.Landing;
                fullLandAnimationTime = manualLandAnimationTimeFull;
                break;
            }
            localBodyVelocity = currentGlideVelocity;
            MoveByVelocity();
            yield return WaitType;
        }

        // Landing turns gravity back on. The camera and FOV blend out over fullLandAnimationTime.
        bool hitGround = false;
        float landAnimationStartTime = Time.time;

        loopAudioSource.Stop();
        eventAudioSource.clip = sfxHangGliderLand;
        eventAudioSource.Play();
        this.context.CharacterRigidBody.useGravity = true;
        while(hangGliderState == HangGliderState.Landing) {
            float animationTimeDiff = Time.time - landAnimationStartTime;
            float landAnimationPercent = Mathf.Clamp01(animationTimeDiff / fullLandAnimationTime);

            HandlePitchAndRoll(context, Vector2.zero);
            float localDistanceToGround = DistanceToGround(context, false);

            cameraOffsetCurrent = cameraOffsetHeightController.GetValue(1f - landAnimationPercent) * cameraOffsetTarget;
            cameraFOVChange = fovController.GetValue(1f - landAnimationPercent);

            // Before contact, the fall speed keeps rising. After contact, the landed event fires
            // on every step and forward speed drops by 1 unit per second.
            if(hitGround == false) {
                currentGlideVelocity = Vector3.Lerp(currentGlideVelocity, new Vector3(0f, -maxFallSpeed, 0f), Delta * 5f);
            } else {
                CustomEvents.FirePlayerHangGliderLanded(context.CharacterAnimator.gameObject);
                float decelleration = 1f;
                float vDelta = decelleration * Delta;
                currentGlideVelocity += vDelta * Vector3.back;
            }

            Vector3 localPositionDiff = currentGlideVelocity * Delta;

            // Clamps the step so it cannot go below the ground. On contact, the vertical velocity
            // is dropped and at least 10% of normal glide speed is kept forward, which is 1 with
            // the defaults.
            if(localPositionDiff.y < -localDistanceToGround) {
                localPositionDiff.y = -localDistanceToGround;
                hitGround = true;
                Vector3 projectGlideVel = Vector3.ProjectOnPlane(currentGlideVelocity, Vector3.up);
                Vector3 minForwardSpeed = new Vector3(0f, 0f, normalGlideSpeed) * 0.1f;
                currentGlideVelocity = projectGlideVel.magnitude > minForwardSpeed.magnitude ? projectGlideVel : minForwardSpeed;

            }
            localBodyVelocity = currentGlideVelocity;
            MoveByVelocity();
            yield return WaitType;
        }
        // Runs after the land-animation event ends Landing. It zeroes the local rotation, passes
        // the remaining speed on to TargetMoveVelocity, unregisters from the input stack and
        // announces that the ride is complete.
        cameraFOVChange = 0f;
        context.CharacterTransform.localEulerAngles = Vector3.zero;
        context.TargetMoveVelocity.velocity = currentGlideVelocity.magnitude;
        this.context.CharacterRigidBody.useGravity = true;
        StopHandling();
        CustomEvents.FirePlayerHangGliderComplete(context.CharacterAnimator.gameObject);
    }

    /// <summary>
    /// Movement is applied by MoveByVelocity from the coroutine, so this callback changes nothing.
    /// </summary>
    public override void UpdateRigidBody(IRigidBodyCharacterUpdateContext context) {
    }

    /// <summary>
    /// The yaw equals stick x times the turn rate times Delta. For example, 0.5 at 90°/s with Delta
    /// 0.02 turns 0.9° about the target's up axis.
    /// </summary>
    public override Quaternion UpdateTargetOrientation(ITargetTransformContext context) {

        if(context.InputState.DPadInput.Enabled == true) {
            float dPadFactor = context.InputState.DPadInput.Value.x;
            float yaw = dPadFactor * context.TargetTurnDegreesPerSecond * Delta;
            Vector3 axis = context.TargetTransform.up.normalized;
            targetOrientationDelta = Quaternion.AngleAxis(yaw, axis);
            return targetOrientationDelta;
        } else {
            return Quaternion.identity;

        }
    }

    public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context) {
        return Vector3.zero;
    }

    public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context) {
        return 1f;
    }

    /// <summary>
    /// While gliding, the stick moves the offset above or below cameraOffsetTarget. With the
    /// defaults, full forward gives (0,3.5,0). In other phases it returns what the coroutine last
    /// wrote.
    /// </summary>
    public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context) {

        if(hangGliderState == HangGliderState.Gliding) {
            cameraOffsetCurrent = cameraOffsetTarget + stickCameraHeightChange * context.InputState.DPadInput.Value.y * Vector3.up;
        }
        return cameraOffsetCurrent;
    }

    /// <summary>
    /// The look-at point uses the same offset as the camera, so the two move together.
    /// </summary>
    public Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context) {
        return cameraOffsetCurrent;

    }

    public float CameraFOVUpdater(ICharacterUpdateContext context) {
        return cameraFOVChange;
    }

    /// <summary>
    /// The pitch target follows stick y and the roll target follows negated stick x. The result
    /// holds pitch in x and roll in z, with no yaw.
    /// </summary>
    public Vector3 UpdateCharacterRollPitchYaw(ICharacterUpdateContext context) {

        Vector2 dPadValue = Vector2.zero;
        if(allowPitchAndRoll == true) {
            dPadValue = context.InputState.DPadInput.Value;
        }
        float targetPitch = dPadValue.y * currentPitch.maxValue;
        float targetRoll = -dPadValue.x * currentRoll.maxValue;

        currentPitch.Update(targetPitch, Delta);
        currentRoll.Update(targetRoll, Delta);

        Vector3 ret = new Vector3(currentPitch.currentValue, 0f, currentRoll.currentValue);
        return ret;
    }

    /// <summary>
    /// Only takes effect during the glide loop, because each glide start sets forceBail back to
    /// false.
    /// </summary>
    public void ForceBailout() {
        forceBail = true;
    }

    /// <summary>
    /// Freezes rotation so physics cannot tip the character while the coroutine sets its rotation.
    /// </summary>
    protected override void UpdateConstraints() {
        context.CharacterRigidBody.constraints = RigidbodyConstraints.FreezeRotation;
    }

    public MoveMode UpdateMoveMode(ICharacterUpdateContext context) {
        return MoveMode.Walk;
    }

    /// <summary>
    /// Returns the D-pad input unchanged.
    /// </summary>
    public Vector2 UpdateDpadInput(Vector2 input) {
        return input;
    }
}
