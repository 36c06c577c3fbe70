/*
 * Runs the water valve interaction. ReceiveTrigger registers a camera goal and the action button,
 * locks the player onto the nearest animation target, and closes the gate unless its target state
 * is OPEN. When that lock-on completes, the valve and player animations start, a delayed sound
 * plays, the valve event fires, and WaitUntilAnimationIsDone takes over input. For animationLength
 * seconds it pulses the FOV and, late in the animation, slides the target toward the matching
 * backup point. It then releases every handler.
 */
using UnityEngine;
using System.Collections;
using Networking.Data.Structures;


public class WaterValveHandler : MonoBehaviour, ITriggerReceiver, IActionButtonHandler, IInputStateUpdater, ICameraFOVUpdater, ITargetPositionUpdater, ICameraGoalUpdater, ICharacterOrientationUpdater, ICharacterPositionUpdater {
  
    public Animator valveAnimator;
    public Animator playerAnimator;

    /// <summary>
    /// backUpTargets is indexed by the position of the lock target in animationTargets, so the two
    /// arrays pair up by index.
    /// </summary>
    public Transform[] animationTargets;
    public Transform[] backUpTargets;

	public bool valveOn = false;

    public float fovMaxChange = 15;
    public EasingType fovEasing = EasingType.Quadratic;
    private float fovDiff = 0;
    public float animationLength = 3.75f;
    
    public float backupStartTimePercentage = 0.75f;
    public float backupAmount = 0.5f;
    
    /// <summary>
    /// -1 until a lock-on completes. It is then the index of the locked target in animationTargets.
    /// </summary>
    private int targetIndex = -1;
    private Vector3 targetPositionOffset = Vector3.zero;
    private Quaternion characterOrientation = Quaternion.identity;

    public Transform heroCameraTransform;
    public GateHandler gateHandler;

	public AudioSource waterValveAudioSource;

    private IInputStack inputStack;
    /// <summary>
    /// While set, the next lock-on completion only clears it instead of starting the valve.
    /// </summary>
    private bool waitingForWalkOff = false;

	// Use this for initialization
	void Start () 
	{
        
		if (valveAnimator == null)
		{
			valveAnimator = GetComponent<Animator>();
		}

        inputStack = GlobalInterfaces.Instance.InputStack;
	}

    void Update()
    {
        // Re-read every frame so later calls use the current global input stack.
        inputStack = GlobalInterfaces.Instance.InputStack;
    }
	
    void OnEnable()
    {
        CustomEvents.LockOnComplete += this.CustomEvents_LockOnComplete;
    }

    void OnDisable()
    {
        CustomEvents.LockOnComplete -= this.CustomEvents_LockOnComplete;
    }

    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget)
    {
        if (source == this.gameObject)
        {
            // The first completion after a set flag is consumed by the flag.
            if (waitingForWalkOff) {
                waitingForWalkOff = false;
            } else {
                this.targetIndex = GetLockTargetIndex(lockTarget);

                valveAnimator.SetTrigger("Turn On");
                playerAnimator.SetTrigger("Water Valve On");

                StartCoroutine(Utils.PlaySoundAfterDelay(waterValveAudioSource, 17, 24));

                CustomEvents.FireWaterValveStateChange(true);
                valveOn = !valveOn;

                StartCoroutine(WaitUntilAnimationIsDone(GlobalInterfaces.Instance.CharacterUpdateContext, lockTarget.TargetTransform, backUpTargets[targetIndex]));
            }
        }
    }

    private IEnumerator WaitUntilAnimationIsDone(ICharacterUpdateContext context, Transform target, Transform backupTarget)
    {
        
        inputStack.StartHandling((IInputStateUpdater)this);
        inputStack.StartHandling((ICameraFOVUpdater)this);
        inputStack.StartHandling((ITargetPositionUpdater)this);
        inputStack.StartHandling((ICharacterOrientationUpdater)this);
        inputStack.StartHandling((ICharacterPositionUpdater)this);

        
		// The character's facing is frozen at its surface rotation for the whole animation.
		characterOrientation = context.CharacterSurfaceTransform.rotation;
        targetPositionOffset = Vector3.zero;

        fovDiff = 0;

        float startTime = Time.time;
        //Wait on frame for the character to pause
        yield return null;


        while(true)
        {

            float percentDone = Mathf.Clamp01((Time.time - startTime) / animationLength);

            // A triangle wave over the animation: 0 at the start, 1 at the midpoint, 0 at the end.
            // With 3.75 seconds, at 0.9375 s percentDone is 0.25 and halfPercent is 0.5.
            float halfPercent = percentDone < 0.5f ? percentDone * 2f : 1f - ((percentDone - 0.5f)*2f);

            // The eased triangle makes the FOV peak at fovMaxChange halfway through.
            fovDiff = Easing.EaseInOut(halfPercent, fovEasing) * fovMaxChange;

            //Make the target move towards the back up point
            if (backupTarget != null && percentDone > 0.65f) {


                // Starts at 65% and reaches the backup point at 90%. Lerp clamps past that, so the
                // target holds there. At 77.5% it is halfway. The offset is recomputed against the
                // target's current position each frame.
                Vector3 wsPos = Vector3.Lerp(target.position, backupTarget.position, (percentDone - 0.65f)/0.25f);
                targetPositionOffset = wsPos - context.TargetTransform.position;
                
            }

            // percentDone is clamped, so it equals exactly 1 once animationLength has elapsed,
            // ending the loop.
            if (percentDone == 1)
            {
                break;
            }
            yield return null;      
        }

		// Movement animation and velocity are cleared before input is released, so the character
		// resumes standing still.
		context.CharacterAnimator.SetBool("Moving", false);
		context.CharacterAnimator.SetFloat("RunBlend", 0);
		context.TargetMoveVelocity.velocity = 0;

        // Also removes the camera goal and action-button handlers registered in ReceiveTrigger.
        inputStack.StopHandling((IActionButtonHandler)this);
        inputStack.StopHandling((IInputStateUpdater)this);
        inputStack.StopHandling((ICameraFOVUpdater)this);
        inputStack.StopHandling((ICameraGoalUpdater)this);
        inputStack.StopHandling((ITargetPositionUpdater)this);
        inputStack.StopHandling((ICharacterOrientationUpdater)this);
        inputStack.StopHandling((ICharacterPositionUpdater)this);
        
    }

    /// <summary>
    /// Linear nearest search, where ties keep the earlier entry. An empty array logs an error and
    /// returns null.
    /// </summary>
    private Transform GetClosestAnimationTarget(Transform source)
    {
        if (animationTargets.Length == 0)
        {
            Debug.LogError("No possible animation target transforms were set in the editor: " + name);
            return null;
        }
        Transform desiredTarget = animationTargets[0];
        float targetDist = Vector3.Distance (source.position, desiredTarget.position);

        for (int i = 1; i < animationTargets.Length; i++)
        {
            float currentDist = Vector3.Distance(source.position, animationTargets[i].position);
            if (currentDist < targetDist)
            {
                desiredTarget = animationTargets[i];
                targetDist = currentDist;
            }
        }

        return desiredTarget;
    }

    /// <summary>
    /// Matches by reference and returns -1 when the lock target is not in animationTargets.
    /// </summary>
    private int GetLockTargetIndex(LockTarget target)
    {
        for (int i = 0; i < animationTargets.Length; i++)
        {
            if (animationTargets[i] == target.TargetTransform)
            {
                return i;
            }
        }
        return -1;
    }


    //Act like an event and needs to know which target is closest to the player	
    public void ReceiveTrigger(ITriggerContext context) {
      
        this.playerAnimator = context.Player.GetComponent<Animator>();

		inputStack.StartHandling((ICameraGoalUpdater)this);
		inputStack.StartHandling((IActionButtonHandler)this);
       
        
        // The lock-on completes later in CustomEvents_LockOnComplete with this object as its
        // source.
        CustomEvents.FireLockOn(gameObject, new LockTarget(GetClosestAnimationTarget(context.Player.transform), true, true, null, false, true));

        if (gateHandler.TargetState != GateState.OPEN)
        {
            gateHandler.Close();
        }
	}

	/// <summary>
	/// All buttons and the D-pad are disabled while the valve animation runs.
	/// </summary>
	public void UpdateInputState(IInputStateContext context) {
            context.InputState.DPadInput.Enabled = false;
            context.InputState.ActionButtonInput.Enabled = false;
            context.InputState.BackButtonInput.Enabled = false;
            context.InputState.SecondaryActionButtonInput.Enabled = false;
    }
    
    public float CameraFOVUpdater(ICharacterUpdateContext context) {
        return fovDiff;
    }

    public Transform UpdateCameraGoal(ICharacterUpdateContext context)
    {
        return heroCameraTransform;
    }

    public Vector3 UpdateTargetPosition(ITargetTransformContext context)
    {
        return targetPositionOffset;
    }

    public Quaternion UpdateCharacterOrientation(ICharacterUpdateContext context)
    {
        return characterOrientation;
    }

    public Vector3 UpdateCharacterPosition(ICharacterUpdateContext context)
    {
        // The move animation is forced off on every call, so position offsets never show running.
        context.CharacterAnimator.SetBool("Moving", false);
        context.CharacterAnimator.SetFloat("RunBlend", 0);

        return targetPositionOffset;
    }

    /// <summary>
    /// The action button does nothing here and shows a blank icon. Returning false leaves the press
    /// unconsumed.
    /// </summary>
    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
        return false;
    }
    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        return ActionButtonIcon.BLANK;
    }
}
