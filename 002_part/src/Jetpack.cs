/*
 * Drives the player's jetpack ride. While active it registers on the global input stack in seven
 * character-update roles, whose callbacks supply input enabling, hover height, bobbing, tilt,
 * target movement and a fixed camera. ReceiveTrigger resets the component, starts the launch
 * animations, a ride timer and a height blend from 0 to 1. Controls open when JetPackLaunchDone
 * fires; the timer moves the fuel needle, adds sputter and darker smoke near the end, then closes
 * controls and arms landing. Landing plays once the smoothed height nears the ground, and
 * JetPackLandDone hides the jetpack and unregisters it.
 */
using UnityEngine;
using System.Collections;

public class Jetpack : MonoBehaviour, ITriggerReceiver, IActionButtonHandler,
ICharacterHeightUpdater,
IInputStateUpdater,
ICharacterHeightOffsetBlendUpdater,
ITargetPositionUpdater,
ICameraGoalSeeker,
ICharacterRollPitchYaw
{
    public Animator jetpackAnimator;
    public GameObject player;
    public Animator playerAnimator;
    public Transform needleTransform;

    public IInputStack inputStack;

    public bool controlsAvailable;

    public LimitedVelocity jetPackVelocity;

    public ParticleSystem[] particleSystems;
    public float runBlendLerpness = 0.1f;
    public float particleMinSpeed = 0.6f;
    public float particleMaxSpeed = 1.4f;
    public float particleMinSize = 0.05f;
    public float particleMaxSize = 0.075f;

    public float maxRollAngle = 15f;
    public float maxPitchAngle = 15f;
    public float pitchRollLerpScale = 2f;
    /// <summary>
    /// Pitch and roll snap to their targets once closer than this, so the lerp in
    /// UpdateCharacterRollPitchYaw ends exactly on the target.
    /// </summary>
    public float snapThreshold = 0.0001f;

    public float targetRunBlend = 0;
    public float runBlend = 0;
    public float bobTimeScale = 1;
    public float bobMagMin = 1;
    public float bobMagMax = 1;
    public float currentPitch;
    public float currentRoll;

    public float rideTime = 30f;
    public float warningPercent = 0.9f;
    public float rideHeight = 5f;

    /// <summary>
    /// Height smoothing for the ride; UpdateTargetPosition resets its current value to the
    /// transform's y on each call, then moves it toward the ground or toward maxJetpackHeight.
    /// </summary>
    public SmoothApproachedValueWithDampen smoothedFallValue = new SmoothApproachedValueWithDampen();
    public float launchBlendTime = 2;
    public float landBlendTime = 3;
    public float maxJetpackHeight = 100f;
    public float nonBoostAcceleration = 5.0f;
    public float boostAcceleration = 15.0f;
    bool triggerLandingWhenClose = false;

    private float heightBlend = 0;
    public AudioSource eventAudioSource;
    public AudioSource loopAudioSource;
    public AudioClip sfxJetpackLaunch;
    public AudioClip sfxJetpackLand;
    public AudioClip sfxJetpackThrust;
    public AudioClip sfxJetpackLoop;

    public Color lightSmokeColor = Color.white;
    public Color darkSmokeColor = Color.black;
    private float colorBlend = 0;

    /// <summary>
    /// Gauge needle z angles in degrees for full and empty fuel; with the defaults the needle turns
    /// from 200 down to 60 during the warning phase.
    /// </summary>
    public float fullAngle = 200;
    public float emptyAngle = 60;

    /// <summary>
    /// Scales the blend used for particle size: 1 normally, 0.3 on a sputtering frame and 0.2 once
    /// fuel has run out.
    /// </summary>
    private float sputterMult = 1;

    public float minBurstTime = 1.0f;
    /// <summary>
    /// Starts far in the past so Time.time - lastActionDownTime is far above minBurstTime and no
    /// burst is active before the first press.
    /// </summary>
    private float lastActionDownTime = -1e12f;

    public bool allowExitButton;
    /// <summary>
    /// Set by the secondary button; it ends both loops of TimedExitCoroutine early and so goes
    /// straight to arming the landing.
    /// </summary>
    private bool playerCanceled = false;

    private Vector3 guageStartRot;

    private bool bursting = false;

    // Use this for initialization
    void Start() {
        if (jetpackAnimator == null) {
            jetpackAnimator = GetComponent<Animator>();
        }

        inputStack = GlobalInterfaces.Instance.InputStack;

        ParticlesStop();
        loopAudioSource.loop = true;
        eventAudioSource.loop = false;
        loopAudioSource.Stop();
        eventAudioSource.clip = sfxJetpackLaunch;
        eventAudioSource.Play();

        playerCanceled = false;

        guageStartRot = needleTransform.rotation.eulerAngles;
        guageStartRot.z = fullAngle;
        needleTransform.rotation = Quaternion.Euler(guageStartRot);
    }

    void ParticlesPlay() {
        for (int i = 0; i < particleSystems.Length; ++i) {
            particleSystems[i].Clear();
            particleSystems[i].Play();
        }
    }

    void SetParticleAttributes(float speed, float size, Color color) {
        for (int i = 0; i < particleSystems.Length; ++i) {
            particleSystems[i].startSpeed = speed;
            particleSystems[i].startSize = size;
            particleSystems[i].startColor = color;
        }
    }

    void ParticlesStop() {
        for (int i=0; i< particleSystems.Length; ++i) {
            particleSystems[i].Stop();
            particleSystems[i].Clear();
        }
    }

    /// <summary>
    /// Moves heightBlend from one value to the other over time seconds along the easing curve; the
    /// loop stops once t reaches 1, so heightBlend ends on the to value.
    /// </summary>
    public IEnumerator HeightBlendOverTime(float from, float to, float time) {
        float startTime = Time.time;
        yield return null;

        while (true) {
            float ellapsed = Time.time - startTime;
            float t = Mathf.Clamp01(ellapsed / time);
            t = Easing.EaseInOut((double)t);
            heightBlend = Mathf.Lerp(from, to, t);
            if (t == 1.0f) {
                break;
            }
            yield return null;
        }
    }

    void OnEnable() {
        CustomEvents.PlayerMovingStateChange += CustomEvents_PlayerMovingStateChange;
        CustomEvents.JetPackLaunchDone += CustomEvents_JetPackLaunchDone;
        CustomEvents.JetPackLandDone += CustomEvents_JetPackLandDone;
        CustomEvents.JetPackSmokeStart += CustomEvents_JetPackSmokeStart;
        CustomEvents.JetPackSmokeStop += CustomEvents_JetPackSmokeStop;
    }

    void OnDisable() {
        CustomEvents.PlayerMovingStateChange -= CustomEvents_PlayerMovingStateChange;
        CustomEvents.JetPackLaunchDone -= CustomEvents_JetPackLaunchDone;
        CustomEvents.JetPackLandDone -= CustomEvents_JetPackLandDone;
        CustomEvents.JetPackSmokeStart -= CustomEvents_JetPackSmokeStart;
        CustomEvents.JetPackSmokeStop -= CustomEvents_JetPackSmokeStop;
    }

    private void CustomEvents_PlayerMovingStateChange(bool moving) {
        if (jetpackAnimator) {
            jetpackAnimator.SetBool("Moving", moving);
        }
    }

    private void CustomEvents_JetPackLaunchDone(GameObject player) {
        // Controls open only once the launch animation reports done; until then UpdateInputState
        // keeps the D-pad and action button disabled.
        controlsAvailable = true;
        loopAudioSource.clip = sfxJetpackLoop;
        loopAudioSource.Play();
    }

    private void CustomEvents_JetPackLandDone(GameObject player) {
        // Hides the jetpack model and unregisters from every role, ending the ride's influence on
        // the character.
        jetpackAnimator.gameObject.SetActive(false);
        StopHandling();
    }

    private void CustomEvents_JetPackSmokeStart(GameObject player) {
        ParticlesPlay();
    }

    private void CustomEvents_JetPackSmokeStop(GameObject player) {
        ParticlesStop();
    }

    public void StartHandling() {
        // Registers the same object under each role; StopHandling removes the same seven, so the
        // two lists must be changed together.
        inputStack.StartHandling((IActionButtonHandler)this);
        inputStack.StartHandling((IInputStateUpdater)this);
        inputStack.StartHandling((ITargetPositionUpdater)this);
        inputStack.StartHandling((ICharacterHeightUpdater)this);
        inputStack.StartHandling((ICharacterRollPitchYaw)this);
        inputStack.StartHandling((ICharacterHeightOffsetBlendUpdater)this);
        inputStack.StartHandling((ICameraGoalSeeker)this);
    }

    public void StopHandling() {
        inputStack.StopHandling((IActionButtonHandler)this);
        inputStack.StopHandling((IInputStateUpdater)this);
        inputStack.StopHandling((ITargetPositionUpdater)this);
        inputStack.StopHandling((ICharacterHeightUpdater)this);
        inputStack.StopHandling((ICharacterRollPitchYaw)this);
        inputStack.StopHandling((ICharacterHeightOffsetBlendUpdater)this);
        inputStack.StopHandling((ICameraGoalSeeker)this);
    }

    public void ReceiveTrigger(ITriggerContext context) {
        gameObject.SetActive(true);

        // Start is called directly to reset audio, particles, the gauge and inputStack for each
        // ride; it must come before StartHandling, which uses inputStack.
        Start();

        StartHandling();

        player = context.Player;
        playerAnimator = player.GetComponent<Animator>();
        playerAnimator.SetTrigger("JP Launch");
        jetpackAnimator.SetTrigger("Launch");

        StartCoroutine(TimedExitCoroutine(rideTime));

        controlsAvailable = false;
        // Cleared here so a landing armed by an earlier ride cannot fire during this launch.
        triggerLandingWhenClose = false;

        heightBlend = 0.0f;
        StartCoroutine(HeightBlendOverTime(0.0f, 1.0f, launchBlendTime));
    }

    /// <summary>
    /// Example with rideTime 30 and warningPercent 0.9: 27 seconds pass with no change, then over 3
    /// seconds the needle turns from 200 toward 60. At 1.5 seconds in, percentUsed is 0.5, the
    /// needle is at 130, each frame has a 50% chance of sputtering, and a sputter darkens the smoke
    /// by a random 0.5 to 1.
    /// </summary>
    public IEnumerator TimedExitCoroutine(float rideTime) {
        guageStartRot = needleTransform.rotation.eulerAngles;
        guageStartRot.z = fullAngle;
        needleTransform.rotation = Quaternion.Euler(guageStartRot);

        float delta = emptyAngle - fullAngle;
        colorBlend = 0;
        sputterMult = 1;

        float warningTime = warningPercent * rideTime;
        float postWarningTime = (1.0f - warningPercent) * rideTime;
        float waitTime = 0;

        // The first phase sums frame deltas, while the second measures from Time.time; both only
        // count frames while the coroutine runs.
        while (waitTime < warningTime && !playerCanceled) {
            waitTime += Time.deltaTime;
            yield return null;
        }

        float startTime = Time.time;
        while (!playerCanceled) {
            // The used fraction of the warning phase, 0 to 1, so sputter odds and smoke darkness
            // rise toward the end.
            float percentUsed = Mathf.Clamp01((Time.time - startTime) / postWarningTime);
            Vector3 cur = needleTransform.rotation.eulerAngles;
            cur.z = fullAngle + (delta * percentUsed);
            needleTransform.rotation = Quaternion.Euler(cur);

            bool sputter = UnityEngine.Random.Range(0.0f, 1.0f) < percentUsed;
            colorBlend = sputter ? UnityEngine.Random.Range(percentUsed, 1.0f) : 0;
            sputterMult = sputter ? 0.3f : 1.0f;

            if (percentUsed == 1.0f) {
                break;
            }
            yield return null;
        }

        // From here until the landing the smoke is fully dark and the particles stay small.
        colorBlend = 1;
        sputterMult = 0.2f;

        // Closing controls also closes the action button, so no new burst starts and the smoothed
        // height falls toward the ground until the landing check fires.
        triggerLandingWhenClose = true;
        controlsAvailable = false;
    }
	
    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        // Returns false, so the action button is not consumed here; thrust is read from
        // ActionButtonInput in UpdateTargetPosition.
        return false;
    }
	
    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        return ActionButtonIcon.Jump;
    }
    
    /// <summary>
    /// The D-pad and action button follow controlsAvailable, background drag is always off, and the
    /// exit button is shown only when allowExitButton is set and controls are open.
    /// </summary>
    public void UpdateInputState(IInputStateContext context) {
        context.InputState.DPadInput.Enabled = controlsAvailable;
        context.InputState.ActionButtonInput.Enabled = controlsAvailable;
        context.InputState.BackgroundDrag.Enabled = false;

        if (allowExitButton) {
            if (controlsAvailable) {
                context.InputState.SecondaryActionButtonInput.Enabled = true;
            } else {
                context.InputState.SecondaryActionButtonInput.Enabled = false;
            }

            if (context.InputState.SecondaryActionButtonInput.WasPressedThisFrame && !playerCanceled) {
                playerCanceled = true;
            }
        }
    }

    /// <summary>
    /// Forward speed comes from the D-pad y through jetPackVelocity. At near-zero speed the target
    /// is the ground point hit straight below, or the current position if nothing is hit; otherwise
    /// the move goes along the local forward axis, raycast with up holding the negated local up
    /// axis. Height then approaches maxJetpackHeight while bursting, or the ground height
    /// otherwise, with minValue set to the ground height.
    /// </summary>
    public Vector3 UpdateTargetPosition(ITargetTransformContext context) {
        smoothedFallValue.currentValue = context.TargetTransform.position.y;

        if (context.InputState.DPadInput.Enabled) {
            targetRunBlend = context.InputState.DPadInput.Value.y;
        } else {
            targetRunBlend = 0.0f;
        }

        Vector3 actualTarget = context.TargetTransform.position;
        float val = (jetPackVelocity.StepToTargetVelocityByScaling(targetRunBlend, context.TimeDelta));

        if (Mathf.Abs(val) < 1e-08f) {
            RaycastHit? hit = Utils.RaycastWorld(context.TargetTransform.position, Vector3.down);
            if (hit != null) {
                actualTarget = hit.Value.point;
            }
        } else {
            Vector3 move = context.TargetTransform.TransformVector(new Vector3(0.0f, 0.0f, val));
            Vector3 up = -context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;
            actualTarget = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, move, up);
        }
        
        // The thrust sound plays only when a burst begins; holding the button just keeps extending
        // lastActionDownTime.
        if (context.InputState.ActionButtonInput.Enabled && context.InputState.ActionButtonInput.IsPressed) {
            lastActionDownTime = Time.time;
            if (!bursting) {
                eventAudioSource.clip = sfxJetpackThrust;
                eventAudioSource.Play();
            }
        }

        // A burst lasts minBurstTime past the last press, e.g. with 1 second, releasing at t = 10
        // keeps bursting until t = 11.
        bursting = Time.time - lastActionDownTime < minBurstTime;
        smoothedFallValue.minValue = actualTarget.y;

        if (bursting) {
            smoothedFallValue.acceleration = boostAcceleration;
            smoothedFallValue.Update(maxJetpackHeight, context.TimeDelta);
        } else {
            smoothedFallValue.acceleration = nonBoostAcceleration;
            smoothedFallValue.Update(actualTarget.y, context.TimeDelta);
        }

        // Runs once per ride, since the flag is cleared here, when the smoothed height is within 1
        // unit of the ground height.
        if (triggerLandingWhenClose && Mathf.Abs(smoothedFallValue.currentValue - actualTarget.y) < 1.0f) {
            playerAnimator.SetTrigger("JP Land");
            jetpackAnimator.SetTrigger("Land");
            StartCoroutine(HeightBlendOverTime(1.0f, 0.0f, landBlendTime));
            triggerLandingWhenClose = false;
            eventAudioSource.clip = sfxJetpackLand;
            eventAudioSource.Play();
            loopAudioSource.Stop();
        }

        actualTarget.y = smoothedFallValue.currentValue;
        return actualTarget - context.TargetTransform.position; //NOTE: UpdateTargetPosition's return value is a DELTA from context.TargetTransform.position.  DO NOT FORGET!!
    }

    /// <summary>
    /// runBlend moves runBlendLerpness of the gap per call and snaps within 0.0001. A burst forces
    /// 1.5; Mathf.Lerp clamps to 1, so speed is at most particleMaxSpeed, but sputter scales only
    /// the size blend, e.g. 1.5 × 0.3 = 0.45 gives size 0.05 + 0.45 × 0.025 = 0.06125. The returned
    /// offset is rideHeight plus a sine bob, e.g. 5 ± 1 with bobMag 1.
    /// </summary>
    public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context) {
        if (Mathf.Abs(runBlend - targetRunBlend) > 0.0001f) {
            runBlend = Mathf.Lerp(runBlend, targetRunBlend, runBlendLerpness);
        } else {
            runBlend = targetRunBlend;
        }

        jetpackAnimator.SetFloat("RunBlend", runBlend);
        context.CharacterAnimator.SetFloat("RunBlend", runBlend);

        float finalRunBlend = runBlend;
        if (bursting) {
            finalRunBlend = 1.5f;
        }

        float speed = Mathf.Lerp(particleMinSpeed, particleMaxSpeed, finalRunBlend);
        finalRunBlend = finalRunBlend * sputterMult;
        float size = Mathf.Lerp(particleMinSize, particleMaxSize, finalRunBlend);
        Color color = Color.Lerp(lightSmokeColor, darkSmokeColor, colorBlend);
        SetParticleAttributes(speed, size, color);

        float bobMag = Mathf.Lerp(bobMagMin, bobMagMax, runBlend);
        return context.CharacterUpVector * ((Mathf.Sin(Time.time * bobTimeScale) * bobMag) + rideHeight);
    }

    public Vector3 UpdateCharacterRollPitchYaw(ICharacterUpdateContext context) {
        // Abs makes both forward and backward D-pad input pitch the same way; roll is the negated
        // x input.
        float targetPitch = Mathf.Abs(context.InputState.DPadInput.Value.y * maxPitchAngle);
        float targetRoll = -context.InputState.DPadInput.Value.x * maxRollAngle;

        if (!context.InputState.DPadInput.Enabled) {
            targetPitch = 0f;
            targetRoll = 0f;
        }

        // Each frame closes deltaTime × pitchRollLerpScale of the gap, so the tilt eases toward
        // its target and returns to level when the D-pad is disabled.
        float lerpAmt = Time.deltaTime * pitchRollLerpScale;
        currentPitch = Mathf.Lerp(currentPitch, targetPitch, lerpAmt);
        currentRoll = Mathf.Lerp(currentRoll, targetRoll, lerpAmt);

        if (Mathf.Abs(currentPitch - targetPitch) < snapThreshold) {
            currentPitch = targetPitch;
        }
        if (Mathf.Abs(currentRoll - targetRoll) < snapThreshold) {
            currentRoll = targetRoll;
        }

        Vector3 resultRollPitchYaw = new Vector3(currentPitch, 0f, currentRoll);
        return resultRollPitchYaw;
    }

    public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context) {
        // Driven by HeightBlendOverTime: it rises from 0 to 1 over launchBlendTime at launch and
        // falls back over landBlendTime at landing.
        return heightBlend;
    }

    public bool SeekCameraGoal(ICharacterUpdateContext context, Transform goal, Transform camera) {
        // The camera is placed on the goal each frame with no smoothing, and true is returned.
        camera.position = goal.position;
        camera.rotation = goal.rotation;
        return true;
    }
}
