/*
 * Runs jetpack flight for a rigidbody character: a trigger calls StartHandling, which registers
 * this handler's interfaces on the input stack, reshapes the player collider and calls
 * EnterJetpack to fill the tank and play the launch. Until the JetPackLaunchDone event clears
 * entering, position is frozen and no forces are applied. After that, UpdateMovement applies
 * ground, thrust and extra gravity forces, brakes and caps velocity, and checks for exit. It also
 * drives the fuel needle and the smoke. Update drains thrustTimeLeft while the action button is
 * held; an empty tank or secondary input starts the exit, grounding calls LandJetpack, and the
 * JetPackLandDone event stops handling.
 */
using System;
using UnityEngine;

/// <summary>
/// Acts as one handler on several input-stack interfaces at once. The entering, exiting and landing
/// flags, written by the jetpack and event methods, decide which movement branch runs and which
/// inputs are enabled.
/// </summary>
public class CharacterJetpackMoveHandler : CharacterBaseMoveHandler, ITriggerReceiver, ICameraOffsetUpdater, IDpadFilter, IMoveModeUpdater, ICharacterRollPitchYaw
{
    #region Gauge Jetpack

    /// <summary>
    /// Needle z angles in degrees for a full and an empty tank. UpdateAnimation starts from
    /// fullAngle and moves toward emptyAngle by the used fraction.
    /// </summary>
    public float fullAngle = 260f;
    public float emptyAngle = 60f;

    #endregion

    #region Variables

    public Animator jetpackAnimator;
    public Transform needleTransform;
    /// <summary>
    /// CanThrust allows upward thrust only while the body is at or below this collider's
    /// MaxRecommendedHeight for the body's current position.
    /// </summary>
    public CeilingColliderBase celilingCollider;
    public Collider playerCollider;

    /// <summary>
    /// Captured in Start so that LandJetpack can undo the position and scale that StartHandling
    /// forces onto the collider.
    /// </summary>
    private Vector3 playerColliderStartPosition;
    private Vector3 playerColliderStartScale;

    public AudioSource eventAudioSource;
    public AudioSource loopAudioSource;
    public AudioClip sfxJetpackLaunch;
    public AudioClip sfxJetpackLand;
    public AudioClip sfxJetpackThrust;
    public AudioClip sfxJetpackLoop;

    public ParticleSystem[] particleSystems;

    public float maxFallSpeed = 16.0f;
    public float pitchRollLerpScale = 2.0f;
    public float maxPitch = 16.0f;
    public float maxRoll = 16.0f;

    /// <summary>
    /// CameraOffsetUpdater eases toward this offset scaled by speedFactor, and only while the
    /// player steers backwards.
    /// </summary>
    public Vector3 backwardsCameraOffset = new Vector3(0f, -3, -6);

    /// <summary>
    /// Loop pitch at rest. Update raises it linearly to 1 at maxSpeed, so at half speed the default
    /// gives 0.85 + 0.5 × 0.15 = 0.925.
    /// </summary>
    [Range(0f, 1f)]
    public float jetpackLoopBasePitch = 0.85f;

    /// <summary>
    /// Body speed divided by maxSpeed, clamped to 0..1 in Update. It scales loop pitch, smoke size
    /// and speed, and the backwards camera offset.
    /// </summary>
    private float speedFactor = 1f;
    private Vector3 currentCameraOffset = Vector3.zero;
    private Color particleColor = Color.white;

    public Color lightSmokeColor = Color.white;
    public Color darkSmokeColor = Color.black;

    public float particleMinSpeed = 0.6f;
    public float particleMaxSpeed = 1.4f;
    public float particleMinSize = 0.05f;
    public float particleMaxSize = 0.075f;

    #region Private Variables

    /// <summary>
    /// Accumulated every UpdateExit call and zeroed by EnterJetpack.
    /// </summary>
    float flyTime;

    /// <summary>
    /// entering lasts from EnterJetpack until JetPackLaunchDone. exiting is set by ExitJetpack and
    /// cleared only by EnterJetpack. landing lasts from ExitJetpack until LandJetpack.
    /// </summary>
    bool entering;
    bool exiting;
    bool landing;

    bool thrustInput;

    float warnPercent;

    float currentPitch;
    float currentRoll;

    float particleSpeed;
    float particleSize;

    /// <summary>
    /// Seconds of held-button flight in a full tank; also the full scale of the needle.
    /// </summary>
    public float thrustTime = 30f;
    /// <summary>
    /// Seconds left at which darkening smoke starts to warn of an empty tank.
    /// </summary>
    public float thrustEndWarningDuration = 5;
    public float regularAcceleration = 50f;
    public float thrustAcceleration = 50f;
    public float additionalGravityAcceleration = 5;
    /// <summary>
    /// Fraction of the regular horizontal push that UpdateMove adds when it cannot or does not
    /// thrust.
    /// </summary>
    public float fallHorizontalAccelerationRatio = 0.5f;
    /// <summary>
    /// Height above ground below which ConstraintVelocity brakes a falling, airborne body.
    /// </summary>
    public float fallBrakeHeight = 5f;
    public float maxSpeed = 10;
    public float targetTurnDegreesPerSecond = 35f;
    public float cameraOffsetLerpFactor = 0.5f;

    Vector3 gaugeStartRot;

    /// <summary>
    /// Set to thrustTime on entry and drained in Update. It can end slightly below zero because the
    /// last frame's deltaTime is subtracted whole.
    /// </summary>
    float thrustTimeLeft;
    /// <summary>
    /// These mirror the action button each time HandleActionButton is called; pressedButton is true
    /// only on the frame the button went down.
    /// </summary>
    bool isPressingButton;
    bool pressedButton;

    #endregion Private Variables

    #endregion Variables

    #region MonoBehaviours

    /// <summary>
    /// Stores the collider's authored local pose before any handling changes it.
    /// </summary>
    public override void Start()
    {
        base.Start();
        playerColliderStartPosition = playerCollider.transform.localPosition;
        playerColliderStartScale = playerCollider.transform.localScale;
    }

    void Update()
    {
        // Restarts the thrust clip from the start on each fresh press, cutting off whatever event
        // sound was playing.
        if (pressedButton)

        {
            eventAudioSource.Stop();
            eventAudioSource.clip = sfxJetpackThrust;
            eventAudioSource.Play();
        }

        // At 5 units/s with maxSpeed 10 this gives 0.5; anything at or above maxSpeed gives 1.
        speedFactor = Mathf.Clamp01(body.velocity.magnitude / maxSpeed);
        loopAudioSource.pitch = jetpackLoopBasePitch + (speedFactor*(1f-jetpackLoopBasePitch));

        // Fuel drains whenever the button is held, even where CanThrust refuses lift because the
        // body is above the ceiling height.
        if (isPressingButton && thrustTimeLeft > 0)
            thrustTimeLeft -= Time.deltaTime;
    }

    #endregion MonoBehaviours

    #region Custom Events

    /// <summary>
    /// Each handler ignores its GameObject argument, so any raise of these events acts on this
    /// handler while it is enabled.
    /// </summary>
    void OnEnable()
    {
        CustomEvents.JetPackLaunchDone += CustomEvents_JetPackLaunchDone;
        CustomEvents.JetPackLandDone += CustomEvents_JetPackLandDone;
        CustomEvents.JetPackSmokeStart += CustomEvents_JetPackSmokeStart;
        CustomEvents.JetPackSmokeStop += CustomEvents_JetPackSmokeStop;
    }

    void OnDisable()
    {
        CustomEvents.JetPackLaunchDone -= CustomEvents_JetPackLaunchDone;
        CustomEvents.JetPackLandDone -= CustomEvents_JetPackLandDone;
        CustomEvents.JetPackSmokeStart -= CustomEvents_JetPackSmokeStart;
        CustomEvents.JetPackSmokeStop -= CustomEvents_JetPackSmokeStop;
    }

    #endregion Custom Events

    #region UpdateMovement
    /// <summary>
    /// Forces are applied only outside entry and exit. During exit the landing move runs until
    /// landing clears. The velocity limit, exit check, animation and smoke run on every call, entry
    /// included.
    /// </summary>
    protected override void UpdateMovement()
    {
        if (CanMove())
        {
            UpdateMove();
        }
        else if (exiting && landing)
        {
            UpdateLandingMove();
        }

        ConstraintVelocity();
        UpdateExit();
        UpdateAnimation();
        UpdateSmoke();
    }
    /// <summary>
    /// Mirrors the base IsMoving flag onto both the character and the jetpack animators, then sets
    /// the fuel needle.
    /// </summary>
    void UpdateAnimation()
    {
        if (IsMoving)
        {
            characterAnimator.SetBool("Moving", true);
            jetpackAnimator.SetBool("Moving", true);
        }
        else
        {
            characterAnimator.SetBool("Moving", false);
            jetpackAnimator.SetBool("Moving", false);
        }

        Vector3 rot = needleTransform.rotation.eulerAngles;
        // This is the used fraction of the tank. For example, 12 s left of 30 gives 0.6, so the
        // needle's z becomes 260 − 120 = 140.
        float percent = 1f - Mathf.Clamp01(thrustTimeLeft / thrustTime);
        // With the defaults the needle goes from 260 when full to 260 - 200 × percent, so an empty
        // tank reads 60.
        rot.z = (fullAngle + ((emptyAngle - fullAngle) * percent));
        needleTransform.rotation = Quaternion.Euler(rot);
    }

    /// <summary>
    /// Sets the smoke's size, speed and colour every movement step, using speedFactor and the
    /// remaining thrust.
    /// </summary>
    void UpdateSmoke()
    {
        if (isPressingButton)
        {
            particleSize = Mathf.Lerp(particleMinSize, particleMaxSize, speedFactor);
            particleSpeed = Mathf.Lerp(particleMinSpeed, particleMaxSpeed, speedFactor);
        }
        else
        {
            // After release the size eases back toward the minimum by speedFactor per call, so at
            // zero speed it stays where it was.
            particleSize = Mathf.Lerp(particleSize, particleMinSize, speedFactor);
            particleSpeed = particleMinSpeed;
        }

        particleColor = lightSmokeColor;

        // We are running out of thrust, use warning logic to make smoke dark every so often, randomly, more and more often as time wears on
        if ((isPressingButton && thrustTimeLeft <= thrustEndWarningDuration) || thrustTimeLeft <= 0.001f)
        {
            // With a 5 s warning and 2 s left, progress is 0.6. The 0.85 cap keeps some puffs
            // light even on an empty tank, where the raw value would reach 1 or more.
            float progress = Mathf.Clamp((thrustEndWarningDuration - thrustTimeLeft) / thrustEndWarningDuration, 0f, 0.85f);
            // The chance of a dark puff equals progress, and a dark puff's shade is drawn between
            // progress and full dark.
            bool isThrusterDark = UnityEngine.Random.Range(0f, 1f) < progress;
            float lerpVar = isThrusterDark ? UnityEngine.Random.Range(progress, 1f) : 0f;

            particleColor = Color.Lerp(lightSmokeColor, darkSmokeColor, lerpVar);
        }

        SetParticleAttributes(particleSpeed, particleSize, particleColor);
    }

    /// <summary>
    /// Lift needs fuel and the body at or below the ceiling collider's recommended height at its
    /// position.
    /// </summary>
    private bool CanThrust()
    {
        return body.transform.position.y <= celilingCollider.MaxRecommendedHeight(body.transform.position) && thrustTimeLeft > 0;
    }

    void UpdateMove()
    {
        // Steering follows the shared target transform, which UpdateTargetOrientation turns with
        // D-pad input.
        Transform transform = GlobalInterfaces.Instance.TargetTransformContext.TargetTransform;
        // The double cross product gives a direction perpendicular to the ground normal that
        // tracks the target's forward, so the push follows slopes. It is not normalized.
        Vector3 direction = Vector3.Cross(groundNormal, Vector3.Cross(transform.forward, body.transform.up));

        if (colliderOffGround)
        {
            // In the air the ground normal is ignored and the target's forward is used directly.
            direction = transform.forward.normalized;
        }

        // This is a per-step velocity change scaled by the forward or backward input. A negative
        // movementInputScale pushes backwards.
        Vector3 regularAcceleration = direction * movementInputScale * this.regularAcceleration * Time.fixedDeltaTime;
        // On the ground the push is applied here once, and then either again while thrusting or at
        // fallHorizontalAccelerationRatio otherwise. With thrust this gives 2× on the ground and
        // 1× in the air; without it, 1.5× and 0.5×.
        if (!colliderOffGround)
        {
            body.AddForce(regularAcceleration, ForceMode.VelocityChange);
        }

        if (CanThrust() && isPressingButton)
        {
            body.AddForce(regularAcceleration, ForceMode.VelocityChange);

            Vector3 thrustAcceleration = Vector3.up * this.thrustAcceleration * Time.fixedDeltaTime;
            body.AddForce(thrustAcceleration, ForceMode.VelocityChange);
        }
        else
        {
            body.AddForce(regularAcceleration * this.fallHorizontalAccelerationRatio, ForceMode.VelocityChange);
        }

        Vector3 additionalGravityAcceleration = Vector3.down * this.additionalGravityAcceleration * Time.fixedDeltaTime;

        // Extra downward change applied every step, even while thrusting. With the defaults, net
        // lift per second is 50 − 5 = 45 units/s of velocity.
        body.AddForce(additionalGravityAcceleration, ForceMode.VelocityChange);
    }

    /// <summary>
    /// Eases both visual models back to the body's facing at rate 5 × deltaTime. Once grounded it
    /// lands, and clearing landing there stops this from being called again.
    /// </summary>
    void UpdateLandingMove()
    {
        characterAnimator.transform.rotation = Quaternion.Slerp(characterAnimator.transform.rotation, body.transform.rotation, Time.deltaTime * 5.0f);
        jetpackAnimator.transform.rotation = Quaternion.Slerp(jetpackAnimator.transform.rotation, body.transform.rotation, Time.deltaTime * 5.0f);

        if (!colliderOffGround)
        {
            LandJetpack();
        }
    }

    /// <summary>
    /// Braking is applied before the speed cap, so the cap always has the last word on the velocity
    /// written back.
    /// </summary>
    void ConstraintVelocity()
    {
        Vector3 newVelocity = body.velocity;

        // slow to capsule falls but still let the player control themselves a little, produces a floating lilly pad effect
        if (colliderOffGround && newVelocity.y < 0 && colliderDistanceToGround < fallBrakeHeight)
        {
            // With fallBrakeHeight 5 and 2 units to ground, percent is 0.6, so the whole velocity,
            // horizontal included, drops to 40% of its value.
            float percent = (fallBrakeHeight - colliderDistanceToGround) / fallBrakeHeight;
            Vector3 brakeVelocity = Vector3.Lerp(newVelocity, Vector3.zero, percent);
            newVelocity = brakeVelocity;
        }

        // Limit Speed
        if (newVelocity.sqrMagnitude > (maxSpeed * maxSpeed))
        {
            // For example, velocity (12, 0, 16) has magnitude 20 and becomes (6, 0, 8) with
            // maxSpeed 10.
            newVelocity = newVelocity.normalized * maxSpeed;
        }

        body.velocity = newVelocity;
    }

    /// <summary>
    /// Returns a per-frame turn about the character's up vector, or no turn while the D-pad is
    /// disabled. Turn input 1 at 35°/s over 0.02 s gives 0.7°.
    /// </summary>
    public override Quaternion UpdateTargetOrientation(ITargetTransformContext context)
    {
        if (!context.InputState.DPadInput.Enabled)
        {
            return Quaternion.identity;
        }

        float angle = turnInputScale * targetTurnDegreesPerSecond * context.TimeDelta;
        Vector3 axis = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterUpVector;
        return Quaternion.AngleAxis(angle, axis);
    }

    /// <summary>
    /// An empty tank or secondary input starts the exit once; later calls only add to flyTime.
    /// </summary>
    void UpdateExit()
    {
        flyTime += Time.deltaTime;

        if (!exiting)
        {
            if (thrustTimeLeft <= 0 || secondaryInput)
            {
                ExitJetpack();
            }
        }
    }

    #endregion

    #region Constraints
    /// <summary>
    /// Rotation is always locked so the flight forces cannot tip the body, and position is also
    /// locked during the launch animation.
    /// </summary>
    protected override void UpdateConstraints()
    {
        base.UpdateConstraints();
        body.constraints |= (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ);

        if (entering)
        {
            body.constraints |= (RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ);
        }
    }
    #endregion

    #region Triggers

    /// <summary>
    /// Any trigger starts the jetpack; the context is not read.
    /// </summary>
    public void ReceiveTrigger(ITriggerContext context)
    {
        StartHandling();
    }

    #endregion Triggers

    #region Jet Pack

    /// <summary>
    /// Resets every flight flag and counter so a new flight does not inherit state from the
    /// previous one, then plays the launch on both animators and the audio.
    /// </summary>
    public void EnterJetpack()
    {
        thrustTimeLeft = thrustTime;
        flyTime = 0;
        warnPercent = 0;
        speedFactor = 0f;
        entering = true;
        exiting = false;
        landing = false;
        particleColor = lightSmokeColor;

        characterAnimator.SetTrigger("JP Launch");

        jetpackAnimator.gameObject.SetActive(true);
        jetpackAnimator.SetTrigger("Launch");

        eventAudioSource.clip = sfxJetpackLaunch;
        eventAudioSource.Play();

        // Keeps the needle's current x and y and sets z to the full mark.
        gaugeStartRot = needleTransform.rotation.eulerAngles;
        gaugeStartRot.z = fullAngle;
        needleTransform.rotation = Quaternion.Euler(gaugeStartRot);
    }

    /// <summary>
    /// With exiting set, CanMove fails, so UpdateMovement switches to UpdateLandingMove on its next
    /// call.
    /// </summary>
    public void ExitJetpack()
    {
        exiting = true;
        landing = true;

        // Let everyone know we're beginning the exit
        CustomEvents.FireJetPackExitStarted(this.gameObject);
    }

    /// <summary>
    /// Undoes the collider change made in StartHandling and swaps the flight loop for the landing
    /// sound.
    /// </summary>
    public void LandJetpack()
    {
        playerCollider.transform.localPosition = playerColliderStartPosition;
        playerCollider.transform.localScale = playerColliderStartScale;

        characterAnimator.SetTrigger("JP Land");
        jetpackAnimator.SetTrigger("Land");

        eventAudioSource.clip = sfxJetpackLand;
        eventAudioSource.Play();

        loopAudioSource.Stop();
        // Clearing landing while exiting stays true leaves UpdateMovement applying no movement
        // forces until the land-done event stops handling.
        landing = false;
    }

    #endregion Jet Pack

    #region CustomEvents Related Listeners

    void CustomEvents_JetPackSmokeStart(GameObject player)
    {
        ParticlesPlay();
    }

    void CustomEvents_JetPackSmokeStop(GameObject player)
    {
        ParticlesStop();
    }

    /// <summary>
    /// Ends the entry phase, which unlocks position and re-enables movement and input, and starts
    /// the looping engine sound.
    /// </summary>
    void CustomEvents_JetPackLaunchDone(GameObject player)
    {
        entering = false;

        loopAudioSource.loop = true;
        loopAudioSource.clip = sfxJetpackLoop;
        loopAudioSource.Play();
    }

    /// <summary>
    /// Removes this handler from the input stack, then snaps the visuals to the body and hides the
    /// jetpack before announcing completion.
    /// </summary>
    void CustomEvents_JetPackLandDone(GameObject player)
    {
        StopHandling();

        // Immediately ensure animator is the same facing as jetpack character for visuals
        characterAnimator.transform.rotation = body.transform.rotation;
        jetpackAnimator.transform.rotation = body.transform.rotation;

        jetpackAnimator.gameObject.SetActive(false);

        // Let everyone know we're finished exiting
        CustomEvents.FireJetPackExitCompleted(this.gameObject);
    }

    #endregion CustomEvents Related Listeners

    #region Check Functions
    bool CanMove()
    {
        return (!exiting && !entering);
    }
    #endregion Check Functions

    #region Particle Functions
    /// <summary>
    /// Clear runs before Play so that leftover particles from an earlier flight are not shown.
    /// </summary>
    void ParticlesPlay()
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].Clear();
            particleSystems[i].Play();
        }
    }

    /// <summary>
    /// Applies the same start speed, size and colour to every listed system.
    /// </summary>
    void SetParticleAttributes(float speed, float size, Color color)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].startSpeed = speed;
            particleSystems[i].startSize = size;
            particleSystems[i].startColor = color;
        }
    }

    void ParticlesStop()
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].Stop();
            particleSystems[i].Clear();
        }
    }

    #endregion Particle Functions

    #region InputHandler
    /// <summary>
    /// The base registration comes first, then the jetpack interfaces. The collider is set to a
    /// fixed local height and scale for flight before EnterJetpack starts the launch.
    /// </summary>
    public override void StartHandling()
    {
        base.StartHandling();
        inputStack.StartHandling((ICharacterRollPitchYaw)this);
        inputStack.StartHandling((ICameraOffsetUpdater)this);
        inputStack.StartHandling((IMoveModeUpdater)this);
        inputStack.StartHandling((IDpadFilter)this);

        Vector3 startPosition = playerCollider.transform.localPosition;
        startPosition.y = 1.0f;
        playerCollider.transform.localPosition = startPosition;
        playerCollider.transform.localScale = new Vector3(1.2f, 0.8f, 2f);

        EnterJetpack();
    }

    /// <summary>
    /// Removes the same four interfaces that StartHandling added. The collider is restored by
    /// LandJetpack, not here.
    /// </summary>
    public override void StopHandling()
    {
        base.StopHandling();
        inputStack.StopHandling((ICharacterRollPitchYaw)this);
        inputStack.StopHandling((ICameraOffsetUpdater)this);
        inputStack.StopHandling((IMoveModeUpdater)this);
        inputStack.StopHandling((IDpadFilter)this);
    }

    public override Transform UpdateCameraGoal(ICharacterUpdateContext context)
    {
        return null;
    }

    /// <summary>
    /// Secondary input stays enabled so the player can leave the jetpack. During entry or exit all
    /// three inputs are off, which also zeroes the turn and the pitch and roll targets.
    /// </summary>
    public override void UpdateInputState(IInputStateContext context)
    {
        base.UpdateInputState(context);
        context.InputState.SecondaryActionButtonInput.Enabled = true;

		if (entering || exiting)
		{
			context.InputState.DPadInput.Enabled = false;
			context.InputState.SecondaryActionButtonInput.Enabled = false;
			context.InputState.ActionButtonInput.Enabled = false;
		}
    }

    /// <summary>
    /// Only records the button state; Update, UpdateMove and UpdateSmoke read it later.
    /// </summary>
    public override bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
    {
        isPressingButton = buttonInput.IsPressed;
        jumpInputReleased = buttonInput.WasReleasedThisFrame;
        pressedButton = buttonInput.WasPressedThisFrame;
		return false;
    }
    #endregion InputHandler

    #region ICharacterInterface-Roll/Pitch/Yaw
	/// <summary>
	/// Tilts forward with input strength in either direction and rolls against the turn. With body
	/// angles 0, full input and maxPitch 16, the pitch eases toward 16 at a fraction of deltaTime ×
	/// 2 per call.
	/// </summary>
	public Vector3 UpdateCharacterRollPitchYaw(ICharacterUpdateContext context)
	{
        float targetPitch = (body.transform.eulerAngles.x + maxPitch * Mathf.Abs(movementInputScale));
        float targetRoll = (body.transform.eulerAngles.z - maxRoll * turnInputScale);
		if (!context.InputState.DPadInput.Enabled)
		{
			targetPitch = 0f;
			targetRoll = 0f;
		}

        float lerpScale = Time.deltaTime * pitchRollLerpScale;
        currentPitch = Mathf.Lerp(currentPitch, targetPitch, lerpScale);
        currentRoll = Mathf.Lerp(currentRoll, targetRoll, lerpScale);

        return new Vector3(currentPitch, 0f, currentRoll);
	}
    #endregion  ICharacterInterface-Roll/Pitch/Yaw

    #region ICameraOffsetUpdater
    /// <summary>
    /// Pulls the camera back only while steering backwards past the threshold, and eases back to no
    /// offset otherwise. It uses the fixed timestep, so the easing rate is independent of frame
    /// time.
    /// </summary>
    public Vector3 CameraOffsetUpdater (ICharacterUpdateContext context)
    {
        if (context.InputState.DPadInput.Enabled && movementInputScale < -movementInputThreshold)
        {
            currentCameraOffset = Vector3.Lerp(currentCameraOffset, backwardsCameraOffset * speedFactor, Time.fixedDeltaTime * cameraOffsetLerpFactor);
        }
        else
        {
            currentCameraOffset = Vector3.Lerp(currentCameraOffset, Vector3.zero, Time.fixedDeltaTime * cameraOffsetLerpFactor);
        }
        return currentCameraOffset;
    }
    #endregion ICameraOffsetUpdater

    #region IMoveModeUpdater
    public MoveMode UpdateMoveMode(ICharacterUpdateContext context)
    {
        return MoveMode.Jetpack;
    }
    #endregion

    #region IDpadFilter
    /// <summary>
    /// D-pad input is passed through unchanged.
    /// </summary>
    public Vector2 UpdateDpadInput(Vector2 input)
    {
        return input;
    }
    #endregion
}
