/*
 * Runs a sled ride for the character. A trigger calls StartHandling, which registers extra
 * updaters, shows the sled and starts a push coroutine and an audio coroutine. The push applies
 * impulses along the ground until the SledMoveStart event sets sledding. While sledding, each
 * movement update adds downhill, downward and d-pad side impulses, keeps velocity along the ground
 * and caps speed, and the orientation, tilt, height and camera updaters follow the motion. After
 * the minimum ride time, an action press or a near stop starts the drop coroutine, which waits for
 * SledStopDone and then calls StopHandling. The start and stop events also move the player's
 * shadow projector under shadowRoot and back.
 */
using UnityEngine;
using System.Collections;

public class CharacterSledMoveHandler : CharacterBaseMoveHandler, ITriggerReceiver, ICameraOffsetUpdater, ICharacterHeightOffsetBlendUpdater, IMoveModeUpdater, ICharacterRollPitchYaw, ICharacterSurfaceOffsetUpdater {
    public Animator sledAnimator;

    public AudioSource loopAudioSource;
    public AudioSource eventAudioSource;
    
    public AudioClip sfxSnowDiscGroundLoop;
    public AudioClip sfxSnowDiscAirLoop;
    public AudioClip sfxSnowDiscDrop;
    public AudioClip sfxSnowDiscGrab;
    public AudioClip sfxSnowDiscLand;
    public AudioClip sfxSnowDiscJump;

    /// <summary>
    /// When set, the d-pad turns the camera around the look-at point; otherwise only
    /// fixedCameraOffset applies.
    /// </summary>
    public bool dPadControlsCamera;
    public Vector3 fixedCameraOffset;

    public float minInitialPushForce = 1.0f;
    public float maxInitialPushForce = 2.0f;
    public float maxSideForceMagnitude = 0.2f;

    /// <summary>
    /// Used only when the push phase exceeds maxMoveSpeed; the velocity is then cut to this lower
    /// speed.
    /// </summary>
    public float maxInitialPushSpeed = 4.0f;
    public float maxMoveForce = 8.0f;
    public float maxDownForce = 4.0f;
    public float maxMoveSpeed = 12.0f;

    public float rotationSlerpFactor = 2.0f;
    public float characterRotationSlerpFactor = 2.0f;

    /// <summary>
    /// Speed at or below which the ride ends, checked only after the minimum ride time.
    /// </summary>
    public float stopVelocityThreshold = 0.5f;
    public float characterHeightOffset = 0.2f;

    private bool sledding;
    private bool inAir;
    private bool ending;
    /// <summary>
    /// Counts up while sledding but is clamped at minRideTime, so it only tells whether 0.5 s of
    /// riding have passed.
    /// </summary>
    private float rideTime;
    private float minRideTime = 0.5f;
    public bool dPadControlsSled = true;
    /// <summary>
    /// Set from the latest action button press and read in UpdateMovement to end the ride.
    /// </summary>
    private bool rideCanceledInput;

    public float lookAroundMaxAngle = 30.0f;
    public float lookAroundLerpFactor = 4.0f;
    private bool waitingForExit;
    /// <summary>
    /// Blend toward the sled height offset; it eases up to 1 while sledding and back down to 0
    /// after.
    /// </summary>
    private float heightFactor;

    private void OnEnable() {
        CustomEvents.SledMoveStart += CustomEvents_SledMoveStart;
        CustomEvents.SledMoveStop += CustomEvents_SledMoveStop;
        CustomEvents.SledStopDone += CustomEvents_SledStopDone;
    }

    private void OnDisable() {
        CustomEvents.SledMoveStart -= CustomEvents_SledMoveStart;
        CustomEvents.SledMoveStop -= CustomEvents_SledMoveStop;
        CustomEvents.SledStopDone -= CustomEvents_SledStopDone;
    }

    private GameObject shadow;
    private Vector3 shadowLocalPosition;
    private Vector3 shadowLocalScale;
    private Quaternion shadowLocalRotation;
    public Transform shadowRoot;
    private Transform previousShadowRoot;

    /// <summary>
    /// Finds the player's shadow projector, saves its local pose, moves it under shadowRoot and
    /// reapplies the saved local pose. SetParent keeps the world pose by default, which is why the
    /// local values are written back, so the shadow keeps the same offset from its new parent.
    /// </summary>
    private void CustomEvents_SledMoveStart(GameObject player) {
        sledding = true;

        shadow = player.GetComponentInChildren<Projector>().gameObject;

        shadowLocalPosition = shadow.transform.localPosition;
        shadowLocalScale = shadow.transform.localScale;
        shadowLocalRotation = shadow.transform.localRotation;

        previousShadowRoot = shadow.transform.parent;
        shadow.transform.SetParent(shadowRoot);

        shadow.transform.localPosition = shadowLocalPosition;
        shadow.transform.localRotation = shadowLocalRotation;
        shadow.transform.localScale = shadowLocalScale;
    }

    /// <summary>
    /// Returns the shadow to its previous parent with the saved local pose. It relies on
    /// SledMoveStart having run first to set shadow.
    /// </summary>
    private void CustomEvents_SledMoveStop(GameObject player) {
        sledding = false;

        shadow.transform.SetParent(previousShadowRoot);

        shadow.transform.localPosition = shadowLocalPosition;
        shadow.transform.localRotation = shadowLocalRotation;
        shadow.transform.localScale = shadowLocalScale;
    }

    private void CustomEvents_SledStopDone(GameObject player) {
        waitingForExit = false;
    }

    protected override void UpdateMovement() {
        base.UpdateMovement();
        UpdateMove();

        // The end check waits for the minimum ride time and skips while a drop is already running,
        // so the end coroutine starts once per ride.
        if (!ending && rideTime >= minRideTime) {
            if (rideCanceledInput || body.velocity.magnitude <= stopVelocityThreshold) {
                EndSledRide();
            }
        }
    }

    private void UpdateMove() {
        if (!sledding) {
            return;
        }

        rideTime += Time.deltaTime;
        rideTime = Mathf.Clamp(rideTime, 0.0f, minRideTime);

        // The part of gravity along the slope points downhill; its size grows with the
        // slope and is zero on flat ground.
        Vector3 moveForce = Vector3.ProjectOnPlane(Vector3.down, groundNormal) * maxMoveForce;
        // Applied on every update, on the ground or in the air, pressing the sled onto the slope.
        Vector3 downForce = Vector3.down * maxDownForce;

        // In the air only the downward and side pushes remain.
        if (colliderOffGround) {
            moveForce = Vector3.zero;
        }

        Debug.DrawRay(body.transform.position, moveForce.normalized * 4, Color.black);

        Vector3 sideForce = Vector3.zero;
        if (dPadControlsSled) {
            // D-pad x, from -1 to 1, pushes along the body's right axis by up to
            // maxSideForceMagnitude.
            sideForce = body.transform.right * GlobalInterfaces.Instance.CharacterUpdateContext.InputState.DPadInput.Value.x * maxSideForceMagnitude;
        }
        Vector3 force = downForce + moveForce + sideForce;
        // Applied as an impulse, so the velocity change per update does not scale with the time
        // step.
        body.AddForce(force, ForceMode.Impulse);


        if (!colliderOffGround) {
            // On the ground the velocity is turned into the slope plane while keeping its speed,
            // so the sled follows the surface instead of leaving it or pressing into it.
            body.velocity = Vector3.ProjectOnPlane(body.velocity, groundNormal).normalized * body.velocity.magnitude; 
        }

        adjustedVelocity = body.velocity;

        float speedY =  adjustedVelocity.y;
        // The cap scales the whole vector, then the vertical speed is restored, so only horizontal
        // speed is reduced. Example with maxMoveSpeed 12: (12, -9, 0) has speed 15, scales to
        // (9.6, -7.2, 0) and becomes (9.6, -9, 0), about 13.2.
        if (adjustedVelocity.magnitude > maxMoveSpeed) {
            adjustedVelocity = adjustedVelocity.normalized * maxMoveSpeed;
        }
        if (colliderOffGround) {
            speedY = body.velocity.y;
        }
        adjustedVelocity.y = speedY;
        body.velocity = adjustedVelocity;

        // A looser airborne test than colliderOffGround, used only to switch the audio loops.
        inAir = colliderDistanceToGround > 0.5f;

        Debug.DrawRay(body.transform.position, body.velocity.normalized * 4, Color.green);
    }

    /// <summary>
    /// Left empty so no turn is applied here; heading comes from UpdateTargetOrientation following
    /// the velocity.
    /// </summary>
    protected override void UpdateTurn() {

    }

    /// <summary>
    /// Turns the target transform part of the way toward the horizontal velocity direction each
    /// update. With rotationSlerpFactor 2 and a 0.02 s step it covers 4% of the remaining angle.
    /// The change is returned as a local rotation: the current rotation times the result equals the
    /// new orientation.
    /// </summary>
    public override Quaternion UpdateTargetOrientation(ITargetTransformContext context) {
        Quaternion turnDiff = Quaternion.identity;
        if (!sledding) {
            return turnDiff;
        }

        Vector3 adjustedSpeedVec = body.velocity;
        adjustedSpeedVec.y = 0.0f;

        Quaternion moveOrientation = Utils.LookRotationUpPriority(adjustedSpeedVec.normalized, GlobalInterfaces.Instance.CharacterUpdateContext.CharacterUpVector);

        Quaternion targetOrientation = Quaternion.Slerp(context.TargetTransform.rotation, moveOrientation, rotationSlerpFactor * context.TimeDelta);

        turnDiff = Quaternion.Inverse(context.TargetTransform.rotation) * targetOrientation;
        return turnDiff;
    }

    public override void UpdateInputState(IInputStateContext context) {
        base.UpdateInputState(context);

        context.InputState.DPadInput.Enabled = true;
        // The stop button works only once the minimum ride time has passed.
        context.InputState.ActionButtonInput.Enabled = sledding && rideTime >= minRideTime;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
    }

    private void EndSledRide() {
        StartCoroutine(EndSledRideCoroutine());
    }

    /// <summary>
    /// Push phase before the ride starts. Cross(target.right, groundNormal) lies in the ground
    /// plane and points forward for a level target (right x, normal y gives z). Stronger input
    /// pushes harder: half input gives 1.5 with the defaults. The push repeats each fixed step
    /// until the SledMoveStart event sets sledding.
    /// </summary>
    private IEnumerator StartSledRideCoroutine() {
        characterAnimator.SetTrigger("Sled Grab");
        sledAnimator.SetTrigger("Grab");

        Transform target = GlobalInterfaces.Instance.TargetTransformContext.TargetTransform;
        float initialPushForce = Mathf.Lerp(minInitialPushForce, maxInitialPushForce, movementInputMagnitude);

        rideTime = 0.0f;

        while (!sledding) {
            Vector3 initialPushDir = Vector3.Cross(target.right, groundNormal);
            body.AddForce(initialPushDir * initialPushForce, ForceMode.Impulse);

            adjustedVelocity = body.velocity;
            float speedY = body.velocity.y;
            // Only a speed above maxMoveSpeed is cut, and then to maxInitialPushSpeed; between the
            // two limits the push keeps adding speed.
            if (body.velocity.magnitude > maxMoveSpeed) {
                body.velocity = body.velocity.normalized * maxInitialPushSpeed;
            }

            if (colliderOffGround && speedY > 0) {
                speedY = 0;
            }

            Debug.DrawRay(body.transform.position, initialPushDir * 12, Color.black);
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Setting ending blocks a second end in UpdateMovement, and clearing sledding stops UpdateMove
    /// and lets the audio coroutine leave its loop. The body is halted, then the coroutine waits
    /// each fixed step until SledStopDone clears waitingForExit before releasing the handlers.
    /// </summary>
    private IEnumerator EndSledRideCoroutine() {
        ending = true;

        characterAnimator.SetTrigger("Sled Drop");
        sledAnimator.SetTrigger("Drop");
        eventAudioSource.clip = sfxSnowDiscDrop;
        eventAudioSource.Play();
        sledding = false;

        adjustedVelocity = Vector3.zero;
        body.velocity = adjustedVelocity;

        waitingForExit = true;
        while (waitingForExit) {
            yield return new WaitForFixedUpdate();
        }

        ending = false;
        StopHandling();
        yield return null;
    }

    /// <summary>
    /// Follows the ride state by polling sledding and inAir each frame. The grab sound plays first,
    /// the ground loop starts once sledding begins, the loops swap on each air or ground change,
    /// and the drop sound plays when sledding ends.
    /// </summary>
    public IEnumerator SledRideAudioCoroutine() {

        // once sled is grabbed! 
        eventAudioSource.clip = sfxSnowDiscGrab;
        eventAudioSource.pitch = 1.0f;
        eventAudioSource.volume= 1.0f;
        eventAudioSource.Play();

        // waiting for sled to be sledding...
        while (!sledding) {
            yield return null;
        }

        // once sledding....
        loopAudioSource.clip = sfxSnowDiscGroundLoop;
        loopAudioSource.Play();
        yield return null;

        // while sledding...
        while (sledding) {
            // set pitch loop based on snow disc speed..
            float sledSpeed = body.velocity.magnitude;
            // Pitch runs from 0.5 to 1. It stays at 0.5 up to speed 5, then rises linearly (speed
            // 7 gives 0.7) and reaches 1 at speed 10 and above.
            float speedFactor = Mathf.Clamp01(sledSpeed / 10);

            float pitchMod = (1 - speedFactor);
            pitchMod = 1.0f - Mathf.Clamp(pitchMod, 0.0f, 0.5f);
            loopAudioSource.pitch = pitchMod;

            // check if snow disc is off the ground ..
            if (inAir && loopAudioSource.clip == sfxSnowDiscGroundLoop) {
                // if air...
                loopAudioSource.Stop();
                loopAudioSource.clip = sfxSnowDiscAirLoop;
                loopAudioSource.Play();

                // The jump sound needs speed above 5. At speed 8 it plays at volume 0.48 and pitch
                // 0.68.
                if (sledSpeed > 5) {
                    eventAudioSource.volume = speedFactor * 0.6f;
                    eventAudioSource.pitch = 1.0f - speedFactor * 0.4f;
                    eventAudioSource.clip = sfxSnowDiscJump;
                    eventAudioSource.Play();
                }
            }

            if (!inAir && loopAudioSource.clip == sfxSnowDiscAirLoop) {
                // if ground...
                loopAudioSource.Stop();
                loopAudioSource.clip = sfxSnowDiscGroundLoop;
                loopAudioSource.Play();

                // Landing volume follows speedFactor, while pitch stays as last set.
                eventAudioSource.volume = speedFactor;
                eventAudioSource.clip = sfxSnowDiscLand;
                eventAudioSource.Play();
            }

            yield return null;
        }

        // once not sledding...
        loopAudioSource.Stop();
        eventAudioSource.clip = sfxSnowDiscDrop;
        eventAudioSource.volume = 1.0f; 
        eventAudioSource.pitch = 1.0f;
        eventAudioSource.Play();

        yield return null;
    }

    private bool RideCanceled() {
        return RideStarted() && rideCanceledInput;
    }

    private bool RideStarted() {
        return rideTime >= minRideTime;
    }

    protected override void UpdateConstraints() {
        base.UpdateConstraints();
        // Adds rotation freezing to the base constraints instead of replacing them.
        body.constraints = body.constraints | RigidbodyConstraints.FreezeRotation;
    }

    /// <summary>
    /// Any trigger received starts the ride.
    /// </summary>
    public void ReceiveTrigger(ITriggerContext context) {
        StartHandling();
    }

    /// <summary>
    /// Registers tilt, surface offset, height blend, move mode and camera offset on top of the base
    /// handlers; StopHandling removes the same five.
    /// </summary>
    public override void StartHandling() {
        base.StartHandling();
        inputStack.StartHandling(this as ICharacterRollPitchYaw);
        inputStack.StartHandling(this as ICharacterSurfaceOffsetUpdater);
        inputStack.StartHandling(this as ICharacterHeightOffsetBlendUpdater);
        inputStack.StartHandling(this as IMoveModeUpdater);
        inputStack.StartHandling(this as ICameraOffsetUpdater);
        sledAnimator.gameObject.SetActive(true);

        StartCoroutine(StartSledRideCoroutine());
        StartCoroutine(SledRideAudioCoroutine());
    }

    public override void StopHandling() {
        base.StopHandling();
        inputStack.StopHandling(this as ICharacterRollPitchYaw);
        inputStack.StopHandling(this as ICharacterSurfaceOffsetUpdater);
        inputStack.StopHandling(this as ICharacterHeightOffsetBlendUpdater);
        inputStack.StopHandling(this as IMoveModeUpdater);
        inputStack.StopHandling(this as ICameraOffsetUpdater);
        sledAnimator.gameObject.SetActive(false);
    }

    public override bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        // Stores only whether the press happened this frame, so the flag reflects the latest call.
        rideCanceledInput = context.InputState.ActionButtonInput.WasPressedThisFrame;
        return false;
    }

    public override ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        return ActionButtonIcon.SledStop;
    }

    /// <summary>
    /// Tilts the character toward the ground normal, expressed in the collision offset's parent
    /// space; in the air the target is upright. The result is slerped from the current local
    /// rotation by characterRotationSlerpFactor times the time step and returned as Euler angles.
    /// </summary>
    public Vector3 UpdateCharacterRollPitchYaw(ICharacterUpdateContext context) {
        if (!sledding) {
            return Vector3.zero;
        }

        IRigidBodyCharacterUpdateContext rigidBodyContext = context as IRigidBodyCharacterUpdateContext;

        Vector3 surfaceNormal = rigidBodyContext.CharacterCollisionOffset.parent.worldToLocalMatrix.MultiplyVector(groundNormal).normalized;
        if (colliderOffGround) {
            surfaceNormal = Vector3.up;
        }
        Debug.DrawRay(body.transform.position, rigidBodyContext.CharacterCollisionOffset.up * 3, Color.cyan);
        Debug.DrawRay(body.transform.position, groundNormal * 3, Color.yellow);
        Quaternion rollPitch = Quaternion.FromToRotation(Vector3.up, surfaceNormal);
        Quaternion characterOrientation = Quaternion.Slerp(rigidBodyContext.CharacterCollisionOffset.localRotation, rollPitch, characterRotationSlerpFactor * rigidBodyContext.TimeDelta);
        return characterOrientation.eulerAngles;
    }

    /// <summary>
    /// Eases toward 1 while sledding and toward 0 otherwise. A factor of 2 with a 0.02 s step
    /// closes 4% of the remaining gap each update.
    /// </summary>
    public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context) {
        if (sledding) {
            heightFactor = Mathf.Lerp(heightFactor, 1, context.TimeDelta * characterRotationSlerpFactor);
        }
        else {
            heightFactor = Mathf.Lerp(heightFactor, 0, context.TimeDelta * characterRotationSlerpFactor);
        }

        return heightFactor;
    }

    public float UpdateCharacterSurfaceOffset(ICharacterUpdateContext context) {
        return characterHeightOffset;
    }

    public MoveMode UpdateMoveMode(ICharacterUpdateContext context) {
        return MoveMode.Sled;
    }

    /// <summary>
    /// D-pad y and x become pitch and yaw of up to lookAroundMaxAngle, so full up gives -30 degrees
    /// with the default. Each angle eases toward its target and snaps once within 0.001.
    /// </summary>
    public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context) {
        if (dPadControlsCamera) {
            if (ending) {
                // While the ride is ending the offset is zero, with no fixed offset.
                return Vector3.zero;
            }     

            float lookAroundUpDownTarget = context.InputState.DPadInput.Enabled
                ? -context.InputState.DPadInput.Value.y * lookAroundMaxAngle
                : 0.0f;
            float lookAroundLeftRightTarget = context.InputState.DPadInput.Enabled
                ? context.InputState.DPadInput.Value.x * lookAroundMaxAngle
                : 0.0f;

            if (Mathf.Abs(currentLookUpDown - lookAroundUpDownTarget) <= 0.001f) {
                currentLookUpDown = lookAroundUpDownTarget;
            }
            else {
                currentLookUpDown = Mathf.Lerp(currentLookUpDown, lookAroundUpDownTarget, Time.deltaTime * lookAroundLerpFactor);
            }

            if (Mathf.Abs(currentLookLeftRight - lookAroundLeftRightTarget) <= 0.001f) {
                currentLookLeftRight = lookAroundLeftRightTarget;
            }
            else {
                currentLookLeftRight = Mathf.Lerp(currentLookLeftRight, lookAroundLeftRightTarget, Time.deltaTime * lookAroundLerpFactor);
            }

            // calculate the lookat direction local to the target..
            Vector3 cameraLocalLookAt = Vector3.zero;
            // Takes the default camera position, expresses it relative to the look-at transform
            // and rotates it there by yaw, then pitch. The result goes back into the default
            // camera's local space, giving the offset that moves the camera around the look-at
            // point.
            Vector3 cameraWorldPosition = context.CameraDefaultTransform.TransformPoint(cameraLocalLookAt);
            Vector3 cameraTargetLocalPosition = context.CameraLookAtTransform.worldToLocalMatrix.MultiplyPoint(cameraWorldPosition);

            // apply look rotations...
            Vector3 cameraNextLocalLookAt = Quaternion.AngleAxis(currentLookLeftRight, Vector3.up) * Quaternion.AngleAxis(currentLookUpDown, Vector3.right) * cameraTargetLocalPosition;
            Vector3 cameraNextWorldLookAt = context.CameraLookAtTransform.TransformPoint(cameraNextLocalLookAt);
            Vector3 cameraNextLocalPosition = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint(cameraNextWorldLookAt);

            //apply fixed offset
            return cameraNextLocalPosition + fixedCameraOffset;
        }

        return Vector3.zero + fixedCameraOffset;
    }

    /// <summary>
    /// Eases cameraFOVDiff from start to end over duration seconds with a quadratic ease in-out. It
    /// starts one frame after the call and stops once the factor reaches 1.
    /// </summary>
    public IEnumerator AnimateFOV(float start, float end, float duration) {
        float startTime = Time.time;
        yield return null;

        while (true) {
            float factor = Mathf.Clamp01((Time.time - startTime) / duration);
            float easedFactor = Easing.EaseInOut(factor, EasingType.Quadratic);

            cameraFOVDiff = Mathf.Lerp(start, end, easedFactor);

            if (factor == 1f) {
                break;
            }

            yield return null;
        }
    }

    private float currentLookUpDown;
    private float currentLookLeftRight;
    private float cameraFOVDiff;
}
