/*
 * Runs a balloon ride for the character once a lock-on onto an object carrying a BalloonTrigger
 * completes. The ride coroutine moves through a timed grab, a rise whose height grows linearly
 * until the action button requests a pop, and an accelerating fall to height 0. It fires a
 * CustomEvents notification at each stage and drives fog density from the height. While the ride
 * runs, the component is registered on the input stack under seven interfaces, and those callbacks
 * turn balloonState into character height, camera and look-at offsets, field of view, and input
 * enablement. SetInputStack has to be called before a lock-on arrives, because the lock-on handler
 * uses inputStack.
 */
using UnityEngine;
using System.Collections;

public class BalloonRide : MonoBehaviour, IActionButtonHandler, ICharacterHeightUpdater, ICameraOffsetUpdater, ILookAtOffsetUpdater, IInputStateUpdater, ICameraFOVUpdater, ICharacterHeightOffsetBlendUpdater, IBalloonRideContext, IMultiUpdater {

    public GameObject balloonObject;
    public BalloonParameters balloonParameters = new BalloonParameters();
    public BalloonState balloonState = new BalloonState();

    private ICharacterUpdateContext context;
    private IInputStack inputStack;

    /// <summary>
    /// Constant-zero placeholders until a ride starts, so early evaluations return 0.
    /// </summary>
    private IController cameraHeightController = new ConstantController(0f);
    private IController cameraFOVController = new ConstantController(0f);
    private IController fogController = new ConstantController(0f);
    /// <summary>
    /// Set by HandleActionButton and polled by the rising loop in the coroutine.
    /// </summary>
    private bool popRequest = false;



    private void OnEnable() {
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
    }

    private void OnDisable() {
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
    }

    private void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget) {

        BalloonTrigger balloonTrigger = source.GetComponent<BalloonTrigger>();
        // Lock-ons from objects without a BalloonTrigger are ignored.
        if (balloonTrigger == null) {
            return;
        }

        balloonObject = source;
        context = GlobalInterfaces.Instance.CharacterUpdateContext;

        cameraHeightController = new EaseOutController(0f, 1f, EasingType.Quadratic);
        cameraFOVController = new EaseInOutController(0f, 1f, EasingType.Quadratic);
        // Captures the fog density at ride start as the controller's first value; the coroutine
        // evaluates it at heightPercent while riding and at 0 on landing.
        fogController = new EaseInOutController(RenderSettings.fogDensity, 0.00015f, EasingType.Quadratic);

        // StartCoroutine runs the body up to its first yield immediately, so popRequest and
        // balloonState are reset before the handlers below start being queried.
        StartCoroutine(BalloonRideCoroutine());

        inputStack.StartHandling(this as ICharacterHeightUpdater);
        inputStack.StartHandling(this as ICameraOffsetUpdater);
        inputStack.StartHandling(this as ILookAtOffsetUpdater);
        inputStack.StartHandling(this as IInputStateUpdater);
        inputStack.StartHandling(this as ICameraFOVUpdater);
        inputStack.StartHandling(this as IActionButtonHandler);
        inputStack.StartHandling(this as ICharacterHeightOffsetBlendUpdater);
    }
    
    public IEnumerator BalloonRideCoroutine() {
        popRequest = false;
        balloonState = new BalloonState();

        if (Debug.isDebugBuild) {
            Debug.Log("Balloon Coroutine Started");
        }

        yield return null;
               
        float startTime = Time.time;
        context.CharacterAnimator.SetTrigger("Grab Balloon");
        CustomEvents.FireBalloonRideBegin(this);

        // The grab phase lasts grabAnimationTime seconds, counted from after the one-frame wait.
        while (Time.time - startTime <= balloonParameters.grabAnimationTime) {
            yield return null;
        }

        float risingStartTime = Time.time;
        balloonState.grabbingBalloon = false;
        balloonState.rising = true;
        balloonState.speed = balloonParameters.riseSpeed;

        CustomEvents.FireBalloonRideGrabComplete(this);

        while (!popRequest) {
            float sinceRiseStart = Time.time - risingStartTime;
            // Height is riseSpeed times elapsed time, capped at maxHeight. With riseSpeed 10 after
            // 3 seconds the height is 30; with maxHeight 25 it stays at 25 and heightPercent is 1.
            balloonState.height = Mathf.Clamp(balloonParameters.riseSpeed * sinceRiseStart, 0f, balloonParameters.maxHeight);

            balloonState.heightPercent = balloonState.height / balloonParameters.maxHeight;

            RenderSettings.fogDensity = fogController.GetValue(balloonState.heightPercent);

            yield return null;
        }
        balloonState.popped = true;
        balloonState.rising = false;
        balloonState.falling = true;
        balloonState.speed = 0;
        balloonState.popHeight = balloonState.height;
        balloonState.popHeightPercent = balloonState.heightPercent;

        CustomEvents.FireBalloonRidePop(this);

        context.CharacterAnimator.SetTrigger("Fall");

        bool landingAnimationTriggered = false;
        float landAnimationTriggerHeight = 0;
        // The do-while yields first, so falling starts on the frame after the pop.
        do {
            yield return null;

            // Simple integration: speed grows by fallAcceleration·dt up to maxFallSpeed, then
            // height drops by speed·dt and is clamped at 0.
            balloonState.speed += balloonParameters.fallAcceleration * Time.deltaTime;
            balloonState.speed = Mathf.Clamp(balloonState.speed, 0, balloonParameters.maxFallSpeed);

            balloonState.height -= balloonState.speed * Time.deltaTime;
            balloonState.height = Mathf.Clamp(balloonState.height, 0, balloonParameters.maxHeight);

            balloonState.heightPercent = balloonState.height / balloonParameters.maxHeight;

            // Distance covered at the current speed during the landing animation. At speed 20 with
            // landAnimationTime 0.5 the Land trigger fires once height is 10 or less, about when
            // the animation should meet the ground.
            landAnimationTriggerHeight = balloonState.speed * balloonParameters.landAnimationTime;

            RenderSettings.fogDensity = fogController.GetValue(balloonState.heightPercent);

            // The flag keeps Land from firing more than once per fall.
            if (!landingAnimationTriggered && balloonState.height <= landAnimationTriggerHeight) {
                landingAnimationTriggered = true;
                CustomEvents.FireBalloonRideTriggerLandAnimation(this);
                context.CharacterAnimator.SetTrigger("Land");
            }
        } while (balloonState.height > 0);

        RenderSettings.fogDensity = fogController.GetValue(0);

        balloonState.height = 0;
        balloonState.heightPercent = 0;
        balloonState.complete = true;

        CustomEvents.FireBalloonRideEnd(this);

        // Unregisters exactly the interfaces registered in the lock-on handler.
        inputStack.StopHandling(this as ICharacterHeightUpdater);
        inputStack.StopHandling(this as ICameraOffsetUpdater);
        inputStack.StopHandling(this as ILookAtOffsetUpdater);
        inputStack.StopHandling(this as IInputStateUpdater);
        inputStack.StopHandling(this as ICameraFOVUpdater);
        inputStack.StopHandling(this as IActionButtonHandler);
        inputStack.StopHandling(this as ICharacterHeightOffsetBlendUpdater);

        if (Debug.isDebugBuild) {
            Debug.Log("Balloon Coroutine Ended");
        }

        yield return null;
    }

    
    public void SetInputStack(IInputStack inputStack) {
        this.inputStack = inputStack;
    }

    #region ICharacterHeightUpdater

    public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context) {
        return balloonState.height * Vector3.up;
    }

    #endregion

    #region ICameraOffsetUpdater

    public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context) {
        // Camera rises with the character plus an eased extra of up to additionalCameraHeight at
        // full height.
        return Vector3.up * cameraHeightController.GetValue(balloonState.heightPercent) * balloonParameters.additionalCameraHeight + Vector3.up * balloonState.height;
    }

    #endregion

    #region ILookAtOffsetUpdater

    public Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context) {
        // heightPercent times maxHeight equals the current height, so the look-at point follows
        // the character.
        return Vector3.up * balloonState.heightPercent * balloonParameters.maxHeight;
    }

    #endregion

    #region IInputStateUpdater

    public void UpdateInputState(IInputStateContext context) {

        // Popping is allowed only after the grab, above the minPopHeight fraction, and before a
        // pop, so a ride pops at most once.
        context.InputState.ActionButtonInput.Enabled = !balloonState.grabbingBalloon && balloonState.heightPercent > balloonParameters.minPopHeight && !balloonState.popped;
        context.InputState.DPadInput.Enabled = !balloonState.grabbingBalloon; // because we need to be able to look around
    }

    #endregion

    #region ICameraFOVUpdater

    public float CameraFOVUpdater(ICharacterUpdateContext context) {
        // Widens the field of view by up to fieldOfViewExand as the height eases from 0 to 1.
        return cameraFOVController.GetValue(balloonState.heightPercent) * balloonParameters.fieldOfViewExand;
    }
    #endregion

    #region ICharacterHeightOffsetBlendUpdater

    public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context) {
        // Ramps from 0 to 1 over the first 1% of maxHeight; at heightPercent 0.005 the blend is
        // 0.5.
        return Mathf.Clamp(State.heightPercent * 100f, 0f, 1f);
    }

    #endregion

    #region IActionButtonHandler

    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        if (buttonInput.WasPressedThisFrame) {
            // The press is not checked against the input state here; the rising loop sees the
            // request on its next frame.
            popRequest = true;
        }
        return false;
    }

    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        if (balloonState.popped) {
            return ActionButtonIcon.POP_WHITE;
        } else {
            return ActionButtonIcon.POP_BLACK;
        }
    }

    #endregion

    public ICharacterUpdateContext CharacterUpdateContext {
        // Reads the global context every time rather than the field cached at lock-on.
        get { return GlobalInterfaces.Instance.CharacterUpdateContext; }
    }

    public BalloonParameters Parameters {
        get { return balloonParameters; }
    }

    public BalloonState State {
        get { return balloonState; }
    }

    public GameObject BalloonObject {
        get { return balloonObject; }
    }
}
