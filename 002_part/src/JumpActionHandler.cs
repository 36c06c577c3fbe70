/*
 * Runs the character's vertical jump arc. A jump starts from an action-button press while none is
 * running, or from a TargetedJumpBegin event. Either way it registers this object on the input
 * stack as height and height-blend updater and fires JumpBegin. UpdateCharacterHeight then
 * advances JumpDetails each frame and returns a sine-shaped offset. At the end it fires JumpEnd
 * and either deregisters or, with the button still held, chains a new jump. A non-null jumpDetails
 * is the jumping state every member checks.
 */
using UnityEngine;

public class JumpActionHandler : MonoBehaviour, IActionButtonHandler, ICharacterHeightUpdater, ICharacterHeightOffsetBlendUpdater, IMultiUpdater {
    IInputStack inputStack;

    GameObject jumpSource;
    JumpTarget jumpTarget;
    JumpDetails jumpDetails;

    bool startedJumpingThisFrame = false;

    void OnEnable() {
        CustomEvents.TargetedJumpBegin += CustomEvents_TargetedJumpBegin;
    }

    void OnDisable() {
        CustomEvents.TargetedJumpBegin -= CustomEvents_TargetedJumpBegin;
    }

    void Start() {
        SetInputStack(GlobalInterfaces.Instance.InputStack);
    }

    void CustomEvents_TargetedJumpBegin(GameObject source, JumpTarget target) {
        jumpSource = source;
        jumpTarget = target;
        jumpDetails = new JumpDetails(jumpTarget.targetPosition);
        jumpDetails.source = jumpSource;
        StartHandling(jumpDetails);
    }

    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput actionButtonInput) {
        if (!actionButtonInput.Enabled) {
            return true;
        }

        // A press during a running jump is ignored. Every path returns true.
        if (actionButtonInput.WasPressedThisFrame && (jumpDetails == null)) {
            jumpDetails = new JumpDetails(null);
            jumpDetails.source = jumpSource;
            StartHandling(jumpDetails);
        }
        else {
            startedJumpingThisFrame = false;
        }
        return true;
    }

    void StartHandling(JumpDetails details) {
        // jumpDetails is set before registering, because the updaters read it as soon as they run.
        jumpDetails = details;
        inputStack.StartHandling((ICharacterHeightUpdater)this);
        inputStack.StartHandling((ICharacterHeightOffsetBlendUpdater)this);
        CustomEvents.FireJumpBegin(jumpDetails.source, jumpDetails);
        startedJumpingThisFrame = true;
    }

    void StopHandling() {
        inputStack.StopHandling((ICharacterHeightUpdater)this);
        inputStack.StopHandling((ICharacterHeightOffsetBlendUpdater)this);
        jumpDetails = null;
        jumpSource = null;
        jumpTarget = null;
    }

    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        return ActionButtonIcon.JUMP;
    }

    public void SetInputStack(IInputStack stack) {
        inputStack = stack;
    }

    public bool IsJumping {
        get {
            return (jumpDetails != null);
        }
    }

    public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context) {
        if (jumpDetails == null) {
            // With no jump running, the handler removes itself from the stack and adds no height.
            StopHandling();
            return Vector3.zero;
        }

        jumpDetails.Update(Time.time);
        // Sine of the clamped air time gives 0 at take-off and landing and peaks at 0.5 (sin π/2 =
        // 1), where the height is jumpHeight * jumpScale.
        float jumpAmount = Mathf.Sin(Mathf.Clamp(jumpDetails.airTimeNormalized, 0, 1) * Mathf.PI);
        Vector3 jumpHeight = Vector3.up * jumpAmount * context.JumpParameters.jumpHeight * context.JumpParameters.jumpScale;

        if (jumpDetails.normalizedTime >= 1) {
            CustomEvents.FireJumpEnd(gameObject, jumpDetails);
            jumpSource = null;
            jumpTarget = null;

            if (context.InputState.ActionButtonInput.IsNotPressed) {
                StopHandling();
            }
            else {
                // Holding the button chains another jump with default details, and the flag
                // re-fires the animation trigger below.
                startedJumpingThisFrame = true;
                jumpDetails = new JumpDetails();
            }
        }

        if (startedJumpingThisFrame) {
            context.CharacterAnimator.SetTrigger("Jumping");
            startedJumpingThisFrame = false;
        }

        return jumpHeight;
    }

    public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context) {
        if (jumpDetails == null) {
            return 0.0f;
        }

        // The blend reaches 1 at heightPercent 0.5; for example, 0.25 gives 0.5.
        return Mathf.Clamp(jumpDetails.heightPercent * 2, 0, 1);
    }
}
