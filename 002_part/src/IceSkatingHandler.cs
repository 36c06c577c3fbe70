/*
 * Puts the character into ice skating while the area surface's Ice weight is high and takes it out
 * when the weight drops. Entering at enterThreshold or above and exiting at exitThreshold or below
 * means a weight between the two keeps the current state. While on ice, the handler registers with
 * the input stack for target position and action button. D-pad Y then drives moveVelocity, the
 * skate animations, the loop sound and hard-stop detection, and the action button starts a jump.
 * The jump coroutine holds height handling for its whole length. jumping delays releasing handlers
 * when the character leaves the ice mid-jump. The move speed is copied into moveVelocity on entry
 * and back on exit. SetInputStack must run before the character first enters ice.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PhysicalCharacterCameraRigController))]
public class IceSkatingHandler : MonoBehaviour, IActionButtonHandler, ICharacterHeightUpdater, ICharacterHeightOffsetBlendUpdater, ITargetPositionUpdater, IAreaSurfaceTypeUpdater, IMultiUpdater
{
    public GameObject iceSkatesGameObject;
    public Animator iceSkatesAnimator;
    public LimitedVelocity moveVelocity;
    public JumpDetails jumpDetails;

    public float localJumpHeight = 3.0f;
    public float minIceVelocity = 0.5f;
    /// <summary>
    /// Exit when Ice weight is at or below this value, and enter at enterThreshold or above. With
    /// the defaults 0 and 1, a weight of 0.5 leaves the state unchanged.
    /// </summary>
    public float exitThreshold;
    public float enterThreshold = 1.0f;
    /// <summary>
    /// Animation speed range used while skating; the value is picked by lerping with the last d-pad
    /// Y.
    /// </summary>
    public float minAnimationSpeed = 0.5f;
    public float maxAnimationSpeed = 1.0f;

    public bool jumping;
    public bool onIce;
    /// <summary>
    /// Set by a quick release from strong input. While it is set, Moving stays false and animation
    /// speed is not rescaled; any nonzero input clears it.
    /// </summary>
    private bool hardStopping;

    private ICharacterUpdateContext context;
    private IInputStack inputStack;
    /// <summary>
    /// Last d-pad Y read in UpdateTargetPosition. UpdateAreaSurfaceType also uses it for animation
    /// speed.
    /// </summary>
    private float clampedInput = 1.0f;
    
    public AudioSource eventAudioSource;
    public AudioSource loopAudioSource;
    public AudioClip sfxIceSkateJump;
    public AudioClip sfxIceSkateStop;
    public AudioClip sfxIceSkateLoop;

    void Start()
    {
        if (iceSkatesAnimator == null) {
            iceSkatesAnimator = iceSkatesGameObject.GetComponent<Animator>();
        }
        eventAudioSource.loop = false;
        loopAudioSource.loop = true;
        loopAudioSource.clip = sfxIceSkateLoop;
        context = GlobalInterfaces.Instance.CharacterUpdateContext;
    }

    void CustomEvents_JumpEnd(GameObject source, JumpDetails details)
    {
        JumpEnd();
    }
    
    void JumpBegin()
    {
        // The jump animation and coroutine only run on ice. jumping is set either way, which
        // blocks further jumps and defers handler release.
        if (onIce) {
            context.CharacterAnimator.SetTrigger("Jump");
			context.CharacterAnimator.speed = 1.0f;
			iceSkatesAnimator.speed = 1.0f;
            iceSkatesAnimator.SetTrigger("Jump");
            StartCoroutine(IceJumpCoroutine(jumpDetails));
        }
        jumping = true;
    }
    
    void JumpEnd()
    {
        jumping = false;
    }

    IEnumerator IceJumpCoroutine(JumpDetails details)
    {
        // Height handling is held only for the jump, so UpdateCharacterHeight lifts the character
        // by jumpDetails.heightPercent times localJumpHeight; for example, 0.5 times 3 gives 1.5
        // units up.
        inputStack.StartHandling(this as ICharacterHeightUpdater);
        inputStack.StartHandling(this as ICharacterHeightOffsetBlendUpdater);
        
        details.startTime = Time.time;

        loopAudioSource.Stop();
        eventAudioSource.clip = sfxIceSkateJump;
        eventAudioSource.Play();

        bool inAir = false;
        // Runs until details.Update reports the jump finished, and pushes the In Air flag to the
        // animator only on frames where it changes.
        while (!details.Update(Time.time)) {
            if (inAir != details.inAir) {
                inAir = details.inAir;
                context.CharacterAnimator.SetBool("In Air", inAir);
            }
            yield return null;
        }
        context.CharacterAnimator.SetBool("In Air", false);
        
        inputStack.StopHandling(this as ICharacterHeightUpdater);
        inputStack.StopHandling(this as ICharacterHeightOffsetBlendUpdater);

        jumping = false;
        // If the character left the ice mid-jump, ExitIcePatch skipped releasing these handlers,
        // so they are released here.
        if (!onIce) {
            inputStack.StopHandling(this as ITargetPositionUpdater);
            inputStack.StopHandling(this as IActionButtonHandler);
        }
    }
    
    public void EnterIcePatch(ICharacterUpdateContext context)
    {
		context.CharacterAnimator.speed = 1.0f;
		iceSkatesAnimator.speed = 1.0f;

        onIce = true;
        iceSkatesGameObject.SetActive(true);
        iceSkatesAnimator.SetTrigger("Ice");
        context.CharacterAnimator.SetBool("Ice",true);
        context.CharacterAnimator.SetTrigger("On Ice");
        // If a jump is in progress, these handlers are still registered from before it. The jump's
        // end keeps them because onIce is true again.
        if (!jumping) {
            inputStack.StartHandling(this as ITargetPositionUpdater);
            inputStack.StartHandling(this as IActionButtonHandler);
        }

        // Copy current move speed to this handler's velocity state so they stay in sync
        moveVelocity.velocity = context.TargetMoveVelocity.velocity;
    }

    public void ExitIcePatch(ICharacterUpdateContext context)
    {
        onIce = false;
        iceSkatesAnimator.SetTrigger("NoIce");
        context.CharacterAnimator.SetBool("Ice",false);
        context.CharacterAnimator.SetTrigger("Off Ice");
        iceSkatesGameObject.SetActive(false);
        // A jump in progress still needs the handlers; the jump coroutine releases them when it
        // ends off ice.
        if (!jumping) {
            inputStack.StopHandling(this as ITargetPositionUpdater);
            inputStack.StopHandling(this as IActionButtonHandler);
        }
		context.CharacterAnimator.speed = 1.0f;
		iceSkatesAnimator.speed = 1.0f;

        // Copy our move velocity back to the main velocity so they can continue from here
        context.TargetMoveVelocity.velocity = moveVelocity.velocity;
        
        loopAudioSource.Stop();
        eventAudioSource.Stop();
    }

    public Vector3 UpdateTargetPosition(ITargetTransformContext context)
    {
        Vector3 targetMove = Vector3.zero;
        if (context.InputState.DPadInput.Enabled) {

            // Keeps the previous frame's input so a sudden release can be detected below.
            float lastInput = clampedInput;
            clampedInput = context.InputState.DPadInput.Value.y;
            iceSkatesAnimator.SetFloat("DPad Y", clampedInput);
            iceSkatesAnimator.SetFloat("DPad Y Abs", Mathf.Abs(clampedInput));

            if (hardStopping) {
                if (clampedInput != 0) {
                    hardStopping = false;
                    iceSkatesAnimator.SetBool("Moving", true);
                } else {
                    iceSkatesAnimator.SetBool("Moving", false);
                }
            } else {
                if (!loopAudioSource.isPlaying && !jumping) {
                    loopAudioSource.Play();
                }
                // Outside a hard stop, the skates mirror the character animator's own Moving flag.
                iceSkatesAnimator.SetBool("Moving", this.context.CharacterAnimator.GetBool("Moving"));
            }
            if (clampedInput == 0 && loopAudioSource.isPlaying) {
                loopAudioSource.Stop();
            }

            // Perform hard stop if the user released input very quickly from max input
            if (lastInput > 0.5f && clampedInput < 0.01f && !jumping) {
                hardStopping = true;
				iceSkatesAnimator.speed = 1.0f;
				this.context.CharacterAnimator.speed = 1.0f;
                iceSkatesAnimator.SetTrigger("Stop");
                this.context.CharacterAnimator.SetTrigger("Ice Skate Stop");
                loopAudioSource.Stop();
                eventAudioSource.clip = sfxIceSkateStop;
                eventAudioSource.Play();
            }

            // Gives this frame's forward step from the input and TimeDelta. The velocity state
            // inside moveVelocity is what gets copied in and out on entry and exit.
            float moveStepped = moveVelocity.StepToTargetVelocityByScaling(clampedInput, context.TimeDelta);

            // Turns the local forward step into world space, so skating follows the target's
            // facing.
            Vector3 targetMoveVector = context.TargetTransform.TransformVector(new Vector3(0, 0, moveStepped));

            // Raycast to the ground to determine our targetMove
            Vector3 surfaceNormal = -context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized; // Assume normal is simply (0,-1,0) transformed
            Vector3 nextPosition;
            if (context.NavigationScene != null) {
                // SafeMove works on flattened XZ positions. The downward ray then restores the
                // ground height, and if the ray misses, nextPosition keeps the height SafeMove
                // returned.
                Vector3 currentPosition = new Vector3(context.TargetTransform.position.x, 0, context.TargetTransform.position.z);
                Vector3 vectorXZOnly = new Vector3(targetMoveVector.x, 0, targetMoveVector.z);
                nextPosition = context.NavigationScene.SafeMove(new MoveRequest(currentPosition, currentPosition + vectorXZOnly, context.PlayerCollisionRadius), context);
                RaycastHit? hitInfo = Utils.RayCastWorldOrEnvObjects(nextPosition, surfaceNormal);
                if (hitInfo != null) {
                    nextPosition.Set(nextPosition.x, hitInfo.Value.point.y, nextPosition.z);
                }
            } else {
                nextPosition = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, targetMoveVector, surfaceNormal,
                    2, 0.001f);
            }
            // Callers get a displacement, not an absolute position; it stays zero when the d-pad
            // is disabled.
            targetMove = nextPosition - context.TargetTransform.position;
        }
        return targetMove;
    }

    public void UpdateAreaSurfaceType(ICharacterUpdateContext context)
    {
        if (onIce) {
            if (context.CharacterAreaSurfaceType.Ice <= exitThreshold) {
                ExitIcePatch(context);
            } else {
                // For example, min 0.5, max 1 and input 0.5 give speed 0.75. Lerp clamps its
                // factor, so backward input gives min speed.
                if (!jumping && !hardStopping) {
                    float speed = Mathf.Lerp(minAnimationSpeed, maxAnimationSpeed, clampedInput);
                    context.CharacterAnimator.speed = Mathf.Abs(speed);
                    iceSkatesAnimator.speed = Mathf.Abs(speed);
                }
            }
        } else {
            if (context.CharacterAreaSurfaceType.Ice >= enterThreshold) {
                EnterIcePatch(context);
            }
        }
    }

    public void SetInputStack(IInputStack inputStack)
    {
        this.inputStack = inputStack;
    }

    public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context)
    {
        return Vector3.up * jumpDetails.heightPercent * localJumpHeight;
    }

    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
    {
        bool flying = context.CharacterAnimator.GetBool("In Air");
        // Also checks the animator's In Air flag, so a press cannot start a new jump while the
        // character is airborne.
        if (buttonInput.Enabled && !jumping && buttonInput.IsPressed && !flying) {
            JumpBegin();
        }
        // Always returns false, whether or not a jump started.
        return false;
    }

    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
    {
        return ActionButtonIcon.Jump;
    }

    public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context)
    {
        // A full blend while the jump holds this handler, so the jump height is applied
        // completely.
        return 1.0f;
    }
}
