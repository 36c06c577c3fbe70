/*
 * Drives a hang-glider ride for the player, from grabbing the glider to landing. ReceiveTrigger
 * fires a lock-on for this object, and the matching LockOnComplete event starts
 * HangGlideCoroutine. That coroutine registers this component with the input stack and then passes
 * through one waiting loop per hangGliderState: grab, run, jump, glide or dismount, fall and land.
 * Animation events from CustomEvents move the state forward, and each loop exits once the state no
 * longer matches it. The loops write per-frame deltas and camera values into fields that the
 * updater methods return, and after the glide ends a second coroutine flies the unparented glider
 * off screen and restores its spawn pose.
 */
using System.Collections;
using UnityEngine;

public class HangGliderTrigger : MonoBehaviour, ITriggerReceiver, IActionButtonHandler, ICharacterHeightUpdater, ICameraOffsetUpdater, ILookAtOffsetUpdater, IInputStateUpdater, ICameraFOVUpdater, ICharacterHeightOffsetBlendUpdater, ITargetPositionUpdater, ITargetOrientationUpdater, ICharacterRollPitchYaw, IMultiUpdater
{
    /// <summary>
    /// Set in Start from GlobalInterfaces, or replaced through SetInputStack; used to register and
    /// unregister every updater role of this component.
    /// </summary>
    IInputStack inputStack;
    /// <summary>
    /// Trigger context saved by ReceiveTrigger and cleared again when the ride coroutine starts.
    /// </summary>
    ITriggerContext context;

    public Animator hangGliderAnimator;
    public Animator playerAnimator;

    /// <summary>
    /// Phases of a ride; each loop in HangGlideCoroutine runs only while its phase holds, and
    /// reaching NotGliding is what ends the landing loop.
    /// </summary>
    public enum HangGliderState
    {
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
    /// Starts at NotGliding and is reset to Grabbing at the start of each ride.
    /// </summary>
    HangGliderState hangGliderState;

    // How high up to jump, in gameunits
    public float jumpHeight = 100;
    // how long the jump takes to get to the apex
    public float jumpTimeToApexInSeconds = 0.20833333f;
    /// <summary>
    /// Local velocities in units per second, blended by the D-pad's up/down value while gliding;
    /// their midpoint (0, -3, 10) is the starting glide velocity, and its z of 10 is the run speed.
    /// </summary>
    public Vector3 slowGlide = new Vector3(0, -1, 5);
    public Vector3 fastGlide = new Vector3(0, -5, 15);
    public Vector3 currentGlideVelocity = Vector3.zero;
    /// <summary>
    /// Rate factor multiplied by Time.deltaTime for the pitch/roll and glide velocity blends; at 60
    /// fps the default of 10 gives a blend of about 0.17 per frame.
    /// </summary>
    public float pitchRollLerpScale = 10;
    public float maxPitchAngle = 20;
    public float maxRollAngle = 30;
    public float animationSpeedScaleFactor = 0.5f;
    public float fieldOfViewChange = 30;
    public float fallAcceleration = 30;
    public float maxFallSpeed = 30;
    public float maxHeight = 150;

    /// <summary>
    /// Lead times in seconds: multiplied by the downward speed they give the ground distance at
    /// which a landing animation is triggered.
    /// </summary>
    public float fallAnimationTime = 5.0f/6.0f;
    /// <summary>
    /// Landing durations in seconds copied into fullLandAnimationTime: the auto value when a jump
    /// completes, the manual value when a dismount fall turns into a landing.
    /// </summary>
    public float autoLandAnimationTimeFull = 43.0f/24.0f;
    public float manualLandAnimationTimeFull = 37.0f/24.0f;
    public float forceBailTimeToGround = 9.0f/24.0f;

    /// <summary>
    /// Camera and look-at offset at full progress; scaled by an eased 0..1 factor during the jump
    /// and eased back to zero while landing.
    /// </summary>
    public Vector3 cameraOffsetTarget = new Vector3(0, -6.5f, 0);
    public Vector3 cameraOffsetCurrent = Vector3.zero;
    // in seconds
    public float fullLandAnimationTime = 1.75f;

    public float currentPitch;
    public float currentRoll;
    public float speed;

    /// <summary>
    /// Per-frame movement and turn requested by the coroutine and returned as they are by
    /// UpdateTargetPosition and UpdateTargetOrientation; reset to zero or identity whenever a phase
    /// stops driving movement.
    /// </summary>
    public Vector3 targetPositionDelta = Vector3.zero;
    public Quaternion targetOrientationDelta = Quaternion.identity;

    public float grabStartTime;
    public float jumpStartTime;
    public float dismountStartTime;
    public float dismountHeight;
    public float height;

    public float grabAnimationLength = 80.0f/24.0f;
    /// <summary>
    /// Extra field of view returned by CameraFOVUpdater, eased between 0 and fieldOfViewChange.
    /// </summary>
    public float cameraFOVChange;

    /// <summary>
    /// Pose captured in Start so that the end of gliding and the fly-back coroutine can restore the
    /// glider's parent, position and rotation.
    /// </summary>
    private Vector3 spawnPosition = Vector3.zero;
    private Quaternion spawnRotation = Quaternion.identity;
    private Transform spawnParent;

    /// <summary>
    /// Set by ForceBailout, read each glide frame, and cleared just before gliding begins, so a
    /// bailout requested earlier in the ride is discarded.
    /// </summary>
    public bool forceBail;

    public AudioSource eventAudioSource;
    public AudioSource loopAudioSource;

    public AudioClip sfxHangGliderGrab;
    public AudioClip sfxHangGliderLetGo;
    public AudioClip sfxHangGliderLand;
    public AudioClip sfxHangGliderLoop;

    void Start()
    {
        spawnPosition = transform.position;
        spawnRotation = transform.rotation;
        spawnParent = transform.parent;

        inputStack = GlobalInterfaces.Instance.InputStack;

        // The loop source repeats the flight sound and stays stopped until the glide phase starts
        // it.
        loopAudioSource.loop = true;
        eventAudioSource.loop = false;

        loopAudioSource.Stop();
    }

    void OnEnable()
    {
        // Each subscription is paired with a removal in OnDisable, so a disabled glider receives
        // no ride events.
        CustomEvents.LockOnComplete += this.CustomEvents_LockOnComplete;

        CustomEvents.PlayerHangGliderStartRunning += this.CustomEvents_PlayerHangGliderStartRunning;
        CustomEvents.PlayerHangGliderJump += this.CustomEvents_PlayerHangGliderJump;
        CustomEvents.PlayerHangGliderJumpDone += this.CustomEvents_PlayerHangGliderJumpDone;
        CustomEvents.PlayerHangGliderGrabAnimationDone += this.CustomEvents_PlayerHangGliderGrabAnimationDone;
        CustomEvents.PlayerHangGliderCanStartFalling += this.CustomEvents_PlayerHangGliderCanStartFalling;

        CustomEvents.PlayerLanded += this.CustomEvents_PlayerLanded;
        CustomEvents.PlayerLandAnimationDone += this.CustomEvents_PlayerLandAnimationDone;

        CustomEvents.PlayerLandingRollDone += this.CustomEvents_PlayerLandingRollDone;

        CustomEvents.HangGliderBailout += this.CustomEvents_HangGliderBailout;
    }

    void OnDisable()
    {
        CustomEvents.LockOnComplete -= this.CustomEvents_LockOnComplete;

        CustomEvents.PlayerHangGliderStartRunning -= this.CustomEvents_PlayerHangGliderStartRunning;
        CustomEvents.PlayerHangGliderJump -= this.CustomEvents_PlayerHangGliderJump;
        CustomEvents.PlayerHangGliderJumpDone -= this.CustomEvents_PlayerHangGliderJumpDone;
        CustomEvents.PlayerHangGliderGrabAnimationDone -= this.CustomEvents_PlayerHangGliderGrabAnimationDone;
        CustomEvents.PlayerHangGliderCanStartFalling -= this.CustomEvents_PlayerHangGliderCanStartFalling;

        CustomEvents.PlayerLanded -= this.CustomEvents_PlayerLanded;
        CustomEvents.PlayerLandAnimationDone -= this.CustomEvents_PlayerLandAnimationDone;

        CustomEvents.PlayerLandingRollDone -= this.CustomEvents_PlayerLandingRollDone;

        CustomEvents.HangGliderBailout -= this.CustomEvents_HangGliderBailout;
    }

    void CustomEvents_HangGliderBailout()
    {
        this.ForceBailout();
    }

    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget)
    {
        // Lock-on events for other objects are ignored; only the lock-on this component fired for
        // itself starts a ride.
        if (source == this.gameObject)
        {
            StartCoroutine(HangGlideCoroutine());
        }
    }

    void CustomEvents_PlayerHangGliderStartRunning(GameObject player)
    {
        // These handlers only set the state; HangGlideCoroutine sees the change on its next frame
        // and moves on to the matching loop.
        this.hangGliderState = HangGliderState.Running;
    }

    void CustomEvents_PlayerHangGliderJump(GameObject player)
    {
        this.hangGliderState = HangGliderState.Jumping;
        // The jump loop measures its progress from this time.
        this.jumpStartTime = Time.time;
    }

    void CustomEvents_PlayerHangGliderGrabAnimationDone(GameObject player)
    {
        // If this arrives while the state is still Grabbing, the coroutine skips the run and jump
        // loops.
        this.hangGliderState = HangGliderState.Gliding;
    }

    void CustomEvents_PlayerHangGliderCanStartFalling(GameObject player)
    {
        this.hangGliderState = HangGliderState.Falling;
    }

    void CustomEvents_PlayerLanded(GameObject player)
    {
        // Vertical speed is cancelled only during Landing, so the rest of the landing moves
        // horizontally.
        if (this.hangGliderState == HangGliderState.Landing)
        {
            this.currentGlideVelocity.y = 0;
        }
    }

    void CustomEvents_PlayerLandingRollDone(GameObject player)
    {
        // Stops whatever landing slide remains.
        this.currentGlideVelocity = Vector3.zero;
    }

    void CustomEvents_PlayerLandAnimationDone(GameObject player)
    {
        if (this.hangGliderState == HangGliderState.Landing)
        {
            // Moving to NotGliding here is what ends the landing loop and so the ride.
            this.hangGliderState = HangGliderState.NotGliding;
        }
    }

    void CustomEvents_PlayerHangGliderJumpDone(GameObject player)
    {
        this.hangGliderState = HangGliderState.Gliding;
        // Also selects the automatic landing duration used if the glide later ends in a forced
        // landing.
        fullLandAnimationTime = autoLandAnimationTimeFull;
    }

    void StartHandlingAll()
    {
        // Registers ten updater roles with the input stack; StopHandlingAll removes the same ten
        // at the end of landing.
        inputStack.StartHandling(this as IInputStateUpdater);
        inputStack.StartHandling(this as IActionButtonHandler);
        inputStack.StartHandling(this as ITargetPositionUpdater);
        inputStack.StartHandling(this as ITargetOrientationUpdater);
        inputStack.StartHandling(this as ICharacterHeightUpdater);
        inputStack.StartHandling(this as ICharacterHeightOffsetBlendUpdater);
        inputStack.StartHandling(this as ICameraOffsetUpdater);
        inputStack.StartHandling(this as ILookAtOffsetUpdater);
        inputStack.StartHandling(this as ICameraFOVUpdater);
        inputStack.StartHandling(this as ICharacterRollPitchYaw);
    }

    void StopHandlingAll()
    {
        inputStack.StopHandling(this as IInputStateUpdater);
        inputStack.StopHandling(this as IActionButtonHandler);
        inputStack.StopHandling(this as ITargetPositionUpdater);
        inputStack.StopHandling(this as ITargetOrientationUpdater);
        inputStack.StopHandling(this as ICharacterHeightUpdater);
        inputStack.StopHandling(this as ICharacterHeightOffsetBlendUpdater);
        inputStack.StopHandling(this as ICameraOffsetUpdater);
        inputStack.StopHandling(this as ILookAtOffsetUpdater);
        inputStack.StopHandling(this as ICameraFOVUpdater);
        inputStack.StopHandling(this as ICharacterRollPitchYaw);
    }

    public void ReceiveTrigger(ITriggerContext context)
    {
        // Entry point of a ride: caches the player's Animator, then requests a lock-on whose
        // completion event starts the coroutine.
        this.context = context;
        playerAnimator = context.Player.GetComponent<Animator>();
        CustomEvents.FireLockOn(this.gameObject, new LockTarget(this.transform, true, true, null));
    }

    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
    {
        // Currently only let go when in glide state
        if (this.hangGliderState == HangGliderState.Gliding && buttonInput.WasPressedThisFrame)
        {
            // Only a fresh press while Gliding starts a dismount; the method returns false in
            // every case.
            StartDismount();
        }

        return false;
    }

public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
{
    return ActionButtonIcon.HangGlide;
}

    public void UpdateInputState(IInputStateContext context)
    {
        // The action button and D-pad work only while gliding; background drag stays disabled for
        // the whole ride.
        context.InputState.ActionButtonInput.Enabled = (this.hangGliderState == HangGliderState.Gliding);
        context.InputState.DPadInput.Enabled = (this.hangGliderState == HangGliderState.Gliding);
        context.InputState.BackgroundDrag.Enabled = false;
    }

    void StartDismount()
    {
        this.dismountStartTime = Time.time;
        this.dismountHeight = 0;
        // Dismounting keeps the glide loop running with zero input until the CanStartFalling event
        // switches the state to Falling.
        this.hangGliderState = HangGliderState.Dismounting;

        playerAnimator.SetTrigger("HG Let Go Fast");
    }

    public void SetInputStack(IInputStack inputStack)
    {
        this.inputStack = inputStack;
    }

    public float DistanceToGround(ICharacterUpdateContext context, bool worldspace)
    {
        // Casts from the target position along the character's down direction for up to 1,000,000
        // units. With worldspace false, the hit distance goes through the target's world-to-local
        // matrix as an x-axis vector, so it is rescaled by that transform's scale. No hit yields
        // 0, which the fall and forced-bail checks treat as being at the ground.
        RaycastHit? hit = Utils.RaycastWorld(context.TargetTransform.position, -context.CharacterTransform.up, 0, 1000000);
        if (hit.HasValue)
        {
            if (worldspace)
            {
                return hit.Value.distance;
            }

            Matrix4x4 localDir = context.TargetTransform.worldToLocalMatrix;
            return localDir.MultiplyVector(new Vector3(hit.Value.distance, 0, 0)).magnitude;
        }
        else
        {
            return 0;
        }
    }

    // if alongGround == true, distance is along the ground
    // if alongGround = false, distance is straight by delta
    public void MoveLocalDiff(Vector3 localDiff, ICharacterUpdateContext context, bool alongGround)
    {
        // TransformVector applies the target's rotation and scale, so localDiff is in the target's
        // local units.
        Vector3 movementVector = context.TargetTransform.TransformVector(localDiff);
        Vector3 position;
        if (alongGround == false)
        {
            position = context.TargetTransform.position + movementVector;
        }
        else
        {
            // Down is the negative of the target's local up axis; the ground-following move casts
            // along it.
            Vector3 worldDown = 1.0f*-context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;
            position = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, movementVector, worldDown, 2);
        }
        // Stored as an offset from the current position, not as an absolute position.
        this.targetPositionDelta = position - context.TargetTransform.position;
    }

    public void MoveWorldDiff(Vector3 displacementWorldSpace, ICharacterUpdateContext context, bool alongGround)
    {
        Vector3 position;
        if (alongGround == false)
        {
            // Same as MoveLocalDiff, but the displacement is already given in world space.
            position = context.TargetTransform.position + displacementWorldSpace;
        }
        else
        {
            Vector3 worldDown = -context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;
            position = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, displacementWorldSpace, worldDown, 2);
        }
        this.targetPositionDelta = position - context.TargetTransform.position;
    }

    void HandlePitchAndRoll(ICharacterUpdateContext context)
    {
        HandlePitchAndRoll(context, Vector2.zero);
    }

    void HandlePitchAndRoll(ICharacterUpdateContext context, Vector2 dPadValue, float snapThreshold = .00001f)
    {
        // Maps the D-pad to target angles and eases toward them. Example: a D-pad of (0.5, 1)
        // gives pitch 20 and roll -15, since right input rolls negative. The snap cuts off the
        // tail of the gradual approach once the angle is within the threshold.
        float targetPitch = dPadValue.y * this.maxPitchAngle;
        float targetRoll = -dPadValue.x * this.maxRollAngle;

        float t = Time.deltaTime * this.pitchRollLerpScale;
        this.currentPitch = Mathf.Lerp(this.currentPitch, targetPitch, t);
        this.currentRoll = Mathf.Lerp(this.currentRoll, targetRoll, t);

        if (Mathf.Abs(this.currentPitch - targetPitch) < snapThreshold)
        {
            this.currentPitch = targetPitch;
        }
        if (Mathf.Abs(this.currentRoll - targetRoll) < snapThreshold)
        {
            this.currentRoll = targetRoll;
        }
    }

    bool CheckForForcedBail(ICharacterUpdateContext context)
    {
        // Forces a landing when a bailout was requested, or when the ground lies within the
        // distance covered in forceBailTimeToGround at the current sink rate. Example: a glide
        // velocity y of -3 gives 3 × 0.375 = 1.125 units. Setting Landing ends the glide loop and
        // makes the coroutine skip the fall loop.
        float localDistanceToGround = DistanceToGround(context, false);
        float landAnimationTriggerHeight = -this.currentGlideVelocity.y * this.forceBailTimeToGround;
        if (this.forceBail || landAnimationTriggerHeight >= localDistanceToGround)
        {
            this.hangGliderState = HangGliderState.Landing;
            context.CharacterAnimator.SetTrigger("HG Let Go and Land");
            return true;
        }
        return false;
    }

    public IEnumerator HangGliderFlyBackCoroutine(Vector3 localGlideVelocity)
    {
        // Runs after the rider lets go: it accelerates the detached glider from its last glide
        // velocity to a straight-up world velocity, flies it until it leaves the main camera's
        // view vertically, shrinks it, then puts it back at its spawn pose and grows it back.
        if (Debug.isDebugBuild)
        {
          Debug.Log("HangGliderFlyBackCoroutine() started");
        }

        // Kill initial glide velocity's upward value, so we don't fly through the sky
        // This avoids this+1st person camera offset problems from flying off the screen
        localGlideVelocity.y = 0;

        Vector3 targetLocalVelocity = Vector3.up * fastGlide.magnitude;
        
        Vector3 startingVel = transform.TransformVector(localGlideVelocity);
        // Target speed is fastGlide's magnitude, about 15.8 with the defaults, scaled by this
        // transform and pointed along world up.
        Vector3 targetVel = transform.TransformVector(targetLocalVelocity).magnitude * Vector3.up;

        Vector3 curVelocity = startingVel;
        float timeToTargetVelocity = 1.0f;
        float startTime = Time.time;

        yield return null;

        while (true)
        {
            float ellapsed = Time.time - startTime;
            // Reaches 1 after timeToTargetVelocity seconds, and the loop cannot exit before that.
            float velocityLerpFactor = Mathf.Clamp01(ellapsed/timeToTargetVelocity);
            curVelocity = Vector3.Lerp(startingVel, targetVel, velocityLerpFactor);

            Vector3 posDelta = curVelocity*Time.deltaTime;
            transform.position += posDelta;

            // Points the glider along its motion each frame.
            transform.rotation = Quaternion.LookRotation(posDelta.normalized, transform.localToWorldMatrix.GetColumn(1).normalized);

            // if we are off screen, and velocity is at target
            Vector3 vp = Camera.main.WorldToViewportPoint(transform.position);
            // The off-screen test uses only the viewport's vertical coordinate.
            if ((vp.y > 1.0f || vp.y < 0.0f ) & velocityLerpFactor == 1.0f)
            {
                break;
            }
            yield return null;
        }

        if (Debug.isDebugBuild)
        {
          Debug.Log("Hang Glider off screen");
        }

        float scaleStart = Time.time;
        // Keeps moving at the final velocity while the scale drops toward zero, and exits once
        // scaleLerp is 1.
        while (true)
        {
            float scaleLerp = Mathf.Clamp01(Time.time- scaleStart/timeToTargetVelocity);
            float scale = Mathf.Lerp(1.0f, 0.0f, scaleLerp);
            transform.localScale = new Vector3(scale, scale, scale);

            Vector3 posDelta = curVelocity*Time.deltaTime;
            transform.position += posDelta;

            if (scaleLerp == 1.0f) 
                break;

            yield return null;
        }

        // Restores the spawn pose; the parent was already restored when gliding ended, and the
        // scale is eased back from nearly zero to 1 over one second.
        transform.position = spawnPosition;
        transform.rotation = spawnRotation;
        hangGliderAnimator.SetTrigger("Reset");
        StartCoroutine (Utils.ScaleOverTimeCoroutine (transform, new EaseInOutController(.0001f, 1.0f, EasingType.Cubed), 1.0f));

        if (Debug.isDebugBuild)
        {
          Debug.Log("HangGliderFlyBackCoroutine() ended");
        }
    }

    public IEnumerator HangGlideCoroutine()
    {
        // The context saved by ReceiveTrigger is not used here; the ride reads the global
        // character context.
        ICharacterUpdateContext context = GlobalInterfaces.Instance.CharacterUpdateContext;

        if (Debug.isDebugBuild)
        {
          Debug.Log("Starting Hang Glide Coroutine...");
        }

        // Each ride starts with cleared motion, pitch, roll and velocity, so a previous ride
        // leaves nothing behind.
        this.targetPositionDelta = Vector3.zero;
        this.targetOrientationDelta = Quaternion.identity;

        this.grabStartTime = Time.time;
        this.hangGliderState = HangGliderState.Grabbing;
        this.dismountStartTime = 0;
        this.jumpStartTime = 0;
        this.dismountHeight = 0;
        this.currentPitch = 0;
        this.currentRoll = 0;
        this.currentGlideVelocity = Vector3.zero;

        this.cameraOffsetCurrent = Vector3.zero;
        // Both controllers are driven by jump progress, from 0 to 1 for the camera offset and from
        // 0 to fieldOfViewChange for the FOV, and are run backwards during landing.
        EaseInOutController cameraOffsetHeightController = new EaseInOutController(0, 1, EasingType.Slerp);
        EaseInOutController fovController = new EaseInOutController(0, this.fieldOfViewChange, EasingType.Slerp);

        this.hangGliderAnimator.SetTrigger("TakeOff");
        this.playerAnimator.SetTrigger("HG Grab");

        // Clear out any previsou trigger
        this.context = null;

        StartHandlingAll();
        yield return null;

        // Midpoint of slowGlide and fastGlide along z: (5 + 15) / 2 = 10 units per second with the
        // defaults.
        float runSpeed = Vector3.Lerp(this.slowGlide, this.fastGlide, 0.5f).z;

        eventAudioSource.clip = sfxHangGliderGrab;
        eventAudioSource.Play();

        while (this.hangGliderState == HangGliderState.Grabbing)
            yield return null;

        loopAudioSource.clip = sfxHangGliderLoop;
        loopAudioSource.Play();

        // Parenting the glider to the character with a reset local pose makes it move with the
        // rider from here on.
        transform.parent = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        while (this.hangGliderState == HangGliderState.Running)
        {
            float moveAmount = runSpeed * context.TimeDelta;
            // Runs forward at runSpeed, with alongGround set so the move follows the surface.
            this.MoveLocalDiff(new Vector3(0, 0, moveAmount), context, true);
            yield return null;
        }

        this.targetPositionDelta = Vector3.zero;

        float prevHeight = 0;
        EaseInOutController jumpController = new EaseInOutController(0, this.jumpHeight, EasingType.Cubed);
        // Progress runs from 0 to 1 over jumpTimeToApexInSeconds. Height is eased toward
        // jumpHeight and only its change since the last frame is moved, so the total climb equals
        // the eased height: 100 units by the apex with the defaults. Past the apex, progress stays
        // at 1 and the climb stops while forward motion goes on.
        while (this.hangGliderState == HangGliderState.Jumping)
        {
            float timeDiff = Time.time - this.jumpStartTime;
            float jumpLinearPercent = Mathf.Clamp(timeDiff / this.jumpTimeToApexInSeconds, 0f, 1f);
            this.cameraOffsetCurrent = cameraOffsetHeightController.GetValue(jumpLinearPercent) * this.cameraOffsetTarget;
            this.cameraFOVChange = fovController.GetValue(jumpLinearPercent);
            this.height = jumpController.GetValue(jumpLinearPercent);

            float moveAmount = runSpeed * context.TimeDelta;
            this.MoveLocalDiff(new Vector3(0, height - prevHeight, moveAmount), context, false);

            prevHeight = height;
            yield return null;
        }

        this.speed = context.TargetMoveVelocity.maxVelocity;
        // Gliding starts at the midpoint velocity, (0, -3, 10) with the defaults.
        this.currentGlideVelocity = Vector3.Lerp(this.slowGlide, this.fastGlide, 0.5f);
        this.forceBail = false;

        // Turns by D-pad x times the character's turn rate, and blends velocity toward a speed
        // picked by D-pad y: -1 is slow, 0 the midpoint, 1 fast. Animator speeds follow, ranging
        // from 0.5 to 1.5 with the default factor.
        while (this.hangGliderState == HangGliderState.Gliding ||
               this.hangGliderState == HangGliderState.Dismounting)
        {
            Vector2 input = context.InputState.DPadInput.Value;
            if (this.hangGliderState == HangGliderState.Dismounting)
            {
                input = Vector2.zero;
            }

            float turnValue = input.x;
            float turnDegrees = turnValue * context.TargetTurnDegreesPerSecond * context.TimeDelta;
            Vector3 up = context.TargetTransform.up.normalized;
            this.targetOrientationDelta = Quaternion.AngleAxis (turnDegrees, up);
            float forwardFactor = (input.y + 1) * .5f;
            Vector3 targetVelocity = Vector3.Lerp(this.slowGlide, this.fastGlide, forwardFactor);
            this.currentGlideVelocity = Vector3.Lerp(this.currentGlideVelocity, targetVelocity, this.pitchRollLerpScale * Time.deltaTime);

            this.MoveLocalDiff(currentGlideVelocity * Time.deltaTime, context, false);
            this.HandlePitchAndRoll(context, input);
            this.hangGliderAnimator.speed = 1 + this.animationSpeedScaleFactor * input.y;
            context.CharacterAnimator.speed = 1 + this.animationSpeedScaleFactor * input.y;

            CheckForForcedBail(context);
            yield return null;
        }
        // Restores animator speeds and stops steering before the rider lets go.
        this.hangGliderAnimator.speed = 1.0f;
        context.CharacterAnimator.speed = 1.0f;
        this.targetPositionDelta = Vector3.zero;
        this.targetOrientationDelta = Quaternion.identity;

        // Detaches the glider and passes the last glide velocity to the fly-back coroutine.
        transform.parent = this.spawnParent;
        CustomEvents.FirePlayerHangGliderStopColliding(context.CharacterAnimator.gameObject);

        StartCoroutine(this.HangGliderFlyBackCoroutine(this.currentGlideVelocity));

        loopAudioSource.Stop();
        eventAudioSource.clip = sfxHangGliderLetGo;
        eventAudioSource.Play();

        // Velocity eases toward straight down at maxFallSpeed. The drop-and-roll starts when the
        // ground is within fallAnimationTime of travel, which at full speed is 30 × 5/6 = 25
        // units, and the manual landing duration is chosen at that point.
        while (this.hangGliderState == HangGliderState.Falling)
        {
            this.HandlePitchAndRoll(context);
            this.currentGlideVelocity = Vector3.Lerp(this.currentGlideVelocity, new Vector3(0, -this.maxFallSpeed, 0), Time.deltaTime * 5);

            float localDistanceToGround = DistanceToGround(context, false);
            float landAnimationTriggerHeight = -this.currentGlideVelocity.y * this.fallAnimationTime;

            if (localDistanceToGround <= landAnimationTriggerHeight)
            {
                this.playerAnimator.SetTrigger("HG Drop and Roll");
                this.hangGliderState = HangGliderState.Landing;
                this.fullLandAnimationTime = this.manualLandAnimationTimeFull;
                break;
            }
            // The move happens only on frames that did not switch to Landing.
            this.MoveLocalDiff(currentGlideVelocity * Time.deltaTime, context, false);
            yield return null;
        }

        bool hitGround = false;
        float landAnimationStartTime = Time.time;

        loopAudioSource.Stop();
        eventAudioSource.clip = sfxHangGliderLand;
        eventAudioSource.Play();

        // Runs until the land-animation event sets NotGliding, while the camera offset and FOV
        // ease back out as landing progress goes from 0 to 1.
        while (this.hangGliderState == HangGliderState.Landing)
        {
            float animationTimeDiff = Time.time - landAnimationStartTime;
            float landAnimationPercent = Mathf.Clamp01(animationTimeDiff / this.fullLandAnimationTime);

            this.HandlePitchAndRoll(context);

            float localDistanceToGround = DistanceToGround(context, false);

            this.cameraOffsetCurrent = cameraOffsetHeightController.GetValue(1.0f - landAnimationPercent) * this.cameraOffsetTarget;
            this.cameraFOVChange = fovController.GetValue(1.0f - landAnimationPercent);

            if (!hitGround)
            {
                this.currentGlideVelocity = Vector3.Lerp(this.currentGlideVelocity, new Vector3(0, -this.maxFallSpeed, 0), Time.deltaTime * 5);
            }
            else
            {
                // After touchdown, velocity gains 1 unit per second each second along
                // Vector3.back, which slows a forward slide.
                float decelleration = 1.0f;
                float vDelta = decelleration * Time.deltaTime;
                this.currentGlideVelocity += vDelta * Vector3.back;
            }

            Vector3 localPositionDiff = this.currentGlideVelocity * Time.deltaTime;
            // A step that would pass below the ground is cut to end exactly at it, and from then
            // on movement follows the ground.
            if (localPositionDiff.y < -localDistanceToGround)
            {
                localPositionDiff.y = -localDistanceToGround;
                hitGround = true;

                if (Debug.isDebugBuild)
                {
                    Debug.Log("fall vel: " + currentGlideVelocity + "||" + currentGlideVelocity.magnitude);
                }
                // On touchdown only the part of the velocity in the plane normal to Vector3.up is
                // kept, with a floor of runSpeed × 0.1, which is 1 unit per second forward with
                // the defaults.
                Vector3 projectGlideVel =  Vector3.ProjectOnPlane(this.currentGlideVelocity, Vector3.up);
                Vector3 minForwardSpeed = new Vector3(0, 0, runSpeed) * 0.1f;
                this.currentGlideVelocity = projectGlideVel.magnitude > minForwardSpeed.magnitude ? projectGlideVel : minForwardSpeed;
                if (Debug.isDebugBuild)
                {
                    Debug.Log("forward vel: " + currentGlideVelocity + "||" + currentGlideVelocity.magnitude);
                }
            }

            this.MoveLocalDiff(localPositionDiff, context, hitGround);

            yield return null;
        }

        // Resets the FOV and the character's tilt, passes the remaining speed on as the move
        // velocity, and unregisters before announcing completion.
        this.cameraFOVChange = 0;
        context.CharacterTransform.localEulerAngles = Vector3.zero;

        context.TargetMoveVelocity.velocity = this.currentGlideVelocity.magnitude;
        StopHandlingAll();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Hang Glide Coroutine COMPLETE");
        }
        CustomEvents.FirePlayerHangGliderComplete(context.CharacterAnimator.gameObject);

    }

    /// <summary>
    /// Returns the turn the coroutine set for this frame.
    /// </summary>
    public Quaternion UpdateTargetOrientation(ITargetTransformContext context)
    {
        return targetOrientationDelta;
}

public Vector3 UpdateTargetPosition(ITargetTransformContext context)
{
    return targetPositionDelta;
}

/// <summary>
/// Height stays zero and the blend stays full for the whole ride.
/// </summary>
public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context)
{
    return Vector3.zero;
}

public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context)
{
    return 1.0f;
}

/// <summary>
/// Camera and look-at both use the same eased offset.
/// </summary>
public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context)
{
    return this.cameraOffsetCurrent;
}

public Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context)
{
    return this.cameraOffsetCurrent;
}

public float CameraFOVUpdater(ICharacterUpdateContext context)
{
    return this.cameraFOVChange;
}

/// <summary>
/// Pitch goes in x and roll in z; yaw is left at 0 because turning goes through the orientation
/// delta.
/// </summary>
public Vector3 UpdateCharacterRollPitchYaw(ICharacterUpdateContext context)
{
    return new Vector3(this.currentPitch, 0, this.currentRoll);
}

/// <summary>
/// Only raises a flag; the glide loop acts on it on its next frame through CheckForForcedBail.
/// </summary>
public void ForceBailout()
{
    this.forceBail = true;
}
}
