/*
 * Runs the umbrella ride from grab to landing. ReceiveTrigger stores the player, fires a lock-on
 * and registers this object for input-state and action-button handling. When that lock-on
 * completes, grab animations play, and the UmbrellaLiftOff event for the same player starts
 * UmbrellaRideCoroutine. The coroutine parents the umbrella to the player, registers the camera,
 * height and target updaters, and raises umbrellaState.height until the action button pops the
 * umbrella. It then drops the player, detaches the umbrella and unregisters every handler on
 * landing. The updater methods read the shared umbrellaState each frame, so camera, look-at, field
 * of view and character height all follow the same height value.
 */
using UnityEngine;
using System.Collections;

//Handles the state of the umbrella.
public class UmbrellaHandler :  MonoBehaviour, ITriggerReceiver, IActionButtonHandler,
                                                ICharacterHeightUpdater,
                                                ICameraOffsetUpdater, ILookAtOffsetUpdater, IInputStateUpdater, ICameraFOVUpdater, ICharacterHeightOffsetBlendUpdater,
                                                ITargetPositionUpdater, ITargetOrientationUpdater {

    /// <summary>
    /// umbrellaParameters holds the tuning values. umbrellaState is written by
    /// UmbrellaRideCoroutine and HandleActionButton and read by every updater method.
    /// </summary>
    public BalloonParameters umbrellaParameters = new BalloonParameters();
    public BalloonState umbrellaState = new BalloonState();

	//The animator we will control for the umbrella
	public Animator umbrellaAnimator;

    //The dpad should be locked out during ride.
    private bool allowAction = false;
    /// <summary>
    /// Both flags are copied into the input state each frame by UpdateInputState, and allowAction
    /// also gates HandleActionButton.
    /// </summary>
    private bool allowDpad = false;

    //Set in the Start() to the gameobject's parents transform
    private Transform originalParent = null;

    /// <summary>
    /// Assigned in Start from GlobalInterfaces. It must be set before ReceiveTrigger or the ride
    /// uses it.
    /// </summary>
    public IInputStack inputStack;

    /// <summary>
    /// Both controllers return 0 until lift-off replaces them with eased controllers driven by
    /// umbrellaState.heightPercent.
    /// </summary>
    private IController cameraHeightController = new ConstantController(0);
    private IController cameraFOVController = new ConstantController(0);

    /// <summary>
    /// Smoothed camera tilt in degrees about the look-at transform's local X axis.
    /// CameraOffsetUpdater eases it toward the D-pad target.
    /// </summary>
    private float currentLookAngle = 0;
    public float noiseSpeed = 1;
    public float noiseScale = 1;

    /// <summary>
    /// Degrees of tilt per unit of vertical D-pad input. For example, an input y of 1 and a value
    /// of 10 gives -10 degrees.
    /// </summary>
    public float lookAroundCameraHeightChange = 1;

    /// <summary>
    /// Set only in ReceiveTrigger. Lift-off events are matched against it, and the grab animation
    /// is played on its Animator.
    /// </summary>
    private GameObject player;


	void Start () {

		
		// Falls back to an Animator on the same object when none is assigned.
		if (umbrellaAnimator == null) {
			umbrellaAnimator = GetComponent<Animator>();
		}

        inputStack = GlobalInterfaces.Instance.InputStack;

        // Kept so the umbrella can be returned to its original place once it leaves the screen
        // during the fall.
        originalParent = transform.parent;
        
	}

    void OnEnable()
    {
        // Subscribing only while enabled means a disabled umbrella ignores lock-on and lift-off
        // broadcasts.
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
        CustomEvents.UmbrellaLiftOff += CustomEvents_UmbrellaLiftOff;
    }

    void OnDisable()
    {
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
        CustomEvents.UmbrellaLiftOff -= CustomEvents_UmbrellaLiftOff;
    }

    
    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget)
    {
        // LockOnComplete is broadcast to every listener, so only the lock-on fired by this object
        // in ReceiveTrigger is handled. By then player has been set.
        if (source == this.gameObject)
        {
            player.GetComponent<Animator>().SetTrigger("Umbrella Grab");
            umbrellaAnimator.SetTrigger("Grab");
            AudioSource audio = GetComponent<AudioSource>();
            if (audio != null)
            {
                audio.Play();
            }
        }
    }


    void CustomEvents_UmbrellaLiftOff(GameObject player)
    {
        // Only the player who grabbed this umbrella starts its ride.
        if (this.player == player)
        {
            StartCoroutine(UmbrellaRideCoroutine(GlobalInterfaces.Instance.CharacterUpdateContext));
        }
    }

    public IEnumerator UmbrellaRideCoroutine(ICharacterUpdateContext context)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Starting UmbrellaRideCoroutine()");
        }

        //First parent the umbrella to the player.
        transform.parent = player.transform;
        Utils.ResetLocalOnTransform(transform);
        
        // rising keeps the ascent loop running until HandleActionButton clears it.
        umbrellaState.rising = true;

        // The input-state and action-button handlers are already registered in ReceiveTrigger, so
        // only the ride updaters are added here.
        inputStack.StartHandling((ICharacterHeightUpdater)this);
        inputStack.StartHandling((ICameraOffsetUpdater)this);
        inputStack.StartHandling((ILookAtOffsetUpdater)this);
        inputStack.StartHandling((ICameraFOVUpdater)this);
        inputStack.StartHandling((ITargetOrientationUpdater)this);
        inputStack.StartHandling((ITargetPositionUpdater)this);
        inputStack.StartHandling((ICharacterHeightOffsetBlendUpdater)this);

        // Camera lift eases out and FOV eases in and out, each from 0 to 1 across heightPercent.
        cameraHeightController = new EaseOutController(0, 1, EasingType.Cirtular);
        cameraFOVController = new EaseInOutController(0, 1, EasingType.Cirtular);


        //Wait to avoid the current dpad position
        yield return null;

        // One frame has passed, so the D-pad press still held from the grab is not read as
        // steering. Popping stays off until the minimum height.
        allowDpad = true;
        allowAction = false;

        float startTime = Time.time;

        // Speed eases from riseSpeed at heightPercent 0 down to 0 at heightPercent 1, so the climb
        // slows as it nears maxHeight. With riseSpeed 4, the climb starts at 4 units per second.
        EaseInOutController speedController = new EaseInOutController(umbrellaParameters.riseSpeed, 0, EasingType.Cirtular);


        while (umbrellaState.rising)
        {
            float noise = 0;
            noise = Mathf.Sin((Time.time-startTime) * noiseSpeed) * noiseScale;
           
            float adjustedSpeed = speedController.GetValue(umbrellaState.heightPercent);            
            umbrellaState.height += adjustedSpeed * Time.deltaTime;
            umbrellaState.height = Mathf.Clamp(umbrellaState.height, 0, umbrellaParameters.maxHeight);

            umbrellaState.heightPercent = Mathf.Clamp01(umbrellaState.height / umbrellaParameters.maxHeight);

            // minPopHeight is compared against a 0–1 fraction. With minPopHeight 0.3 and maxHeight
            // 10, popping is allowed once height exceeds 3.
            if (umbrellaState.heightPercent > umbrellaParameters.minPopHeight)
            {
                allowAction = true;
            }

			
			yield return null;
        }

        //When we are done popping, save the height, pop state, and start falling
        allowAction = false;
        // The pop height is recorded once, at the moment the rise loop ends.
        umbrellaState.popped = true;
        umbrellaState.rising = false;
        umbrellaState.falling = true;

        umbrellaState.speed = 0;

        umbrellaState.popHeight = umbrellaState.height;
        umbrellaState.popHeightPercent = umbrellaState.heightPercent;

        context.CharacterAnimator.SetTrigger("Umbrella Drop");
        // Unparenting leaves the umbrella in the world, so it floats away while the player falls.
        transform.parent = null;

        bool landingAnimationTriggered = false;
        float landAnimationTriggerHeight = 0;

        bool umbrellaOffscreen = false;
        do
        {
            yield return null;
            

            // Fall speed grows by fallAcceleration per second and is capped at maxFallSpeed.
            umbrellaState.speed += umbrellaParameters.fallAcceleration * Time.deltaTime;
            umbrellaState.speed = Mathf.Clamp(umbrellaState.speed, 0, umbrellaParameters.maxFallSpeed);
            
            umbrellaState.height -= umbrellaState.speed * Time.deltaTime;
            umbrellaState.height = Mathf.Clamp(umbrellaState.height, 0, umbrellaParameters.maxHeight);

            umbrellaState.heightPercent = umbrellaState.height / umbrellaParameters.maxHeight;


            // Landing starts when the time left at the current speed is landAnimationTime. For
            // example, speed 5 and time 0.4 trigger at a height of 2 or less. The flag makes it
            // fire once.
            landAnimationTriggerHeight = umbrellaState.speed * umbrellaParameters.landAnimationTime;
            if (!landingAnimationTriggered && umbrellaState.height <= landAnimationTriggerHeight)
            {
                landingAnimationTriggered = true;
                context.CharacterAnimator.SetTrigger("Land");
            }


            if (!umbrellaOffscreen)
            {
                // With no parent, localPosition is the world position, so the umbrella rises at
                // riseSpeed. Once its viewport y leaves 0–1, it is returned to originalParent and
                // posed.
                transform.localPosition += Vector3.up * umbrellaParameters.riseSpeed * Time.deltaTime;
                Vector3 vp = Camera.main.WorldToViewportPoint(transform.position);
                if (vp.y > 1 || vp.y < 0)
                {
                    umbrellaOffscreen = true;
                    transform.parent = originalParent;
                    Utils.ResetLocalOnTransform(transform);
                    umbrellaAnimator.SetTrigger("Pose");
                    
                }
            }
            
            
        } while (umbrellaState.height > 0);

        umbrellaState.height = 0;
        umbrellaState.heightPercent = 0;

        umbrellaState.complete = true;

        // Removes every handler, including the input-state and action-button handlers added in
        // ReceiveTrigger.
        inputStack.StopHandling((IInputStateUpdater)this);
        inputStack.StopHandling((ICharacterHeightUpdater)this);
        inputStack.StopHandling((ICameraOffsetUpdater)this);
        inputStack.StopHandling((ILookAtOffsetUpdater)this);
        inputStack.StopHandling((ICameraFOVUpdater)this);
        inputStack.StopHandling((IActionButtonHandler)this);
        inputStack.StopHandling((ITargetOrientationUpdater)this);
        inputStack.StopHandling((ITargetPositionUpdater)this);
        inputStack.StopHandling((ICharacterHeightOffsetBlendUpdater)this);

        if (Debug.isDebugBuild)
        {
            Debug.Log("Ending UmbrellaRideCoroutine()");
        }

    }

    /// <summary>
    /// Back button and background drag stay off for the whole interaction. The D-pad and action
    /// button follow the ride flags.
    /// </summary>
    public void UpdateInputState(IInputStateContext context) {

        context.InputState.DPadInput.Enabled = allowDpad;
        context.InputState.ActionButtonInput.Enabled = allowAction;
        context.InputState.BackButtonInput.Enabled = false;
        context.InputState.BackgroundDrag.Enabled = false;

    }

    // ICharacterHeightUpdater Method
    public Vector3 UpdateCharacterHeight (ICharacterUpdateContext context)
    {
        return new Vector3(0, umbrellaState.height, 0);
    }
    
    public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context)
    {
      
        
        // The target angle is set to the new value when within 0.001, and lerped otherwise. At 60
        // fps the lerp factor is about 0.067, closing roughly 7% of the gap each frame.
        float newLookAngle = -context.InputState.DPadInput.Value.y * lookAroundCameraHeightChange;
        if (Mathf.Abs(currentLookAngle - newLookAngle) <= 0.001f)
        {
            currentLookAngle = newLookAngle;
        }
        else
        {
            currentLookAngle = Mathf.Lerp(currentLookAngle, newLookAngle, Time.deltaTime*4);
        }

        // The lift is the eased fraction times additionalCameraHeight plus the umbrella height,
        // expressed in CameraDefaultTransform's local space.
        Vector3 amountToTravel = Vector3.up * cameraHeightController.GetValue(umbrellaState.heightPercent) * umbrellaParameters.additionalCameraHeight +
        Vector3.up * umbrellaState.height;

        Vector3 worldCameraDefaultPosition = context.CameraDefaultTransform.TransformPoint(amountToTravel);
       

        // The point is moved into look-at space and rotated about its X axis, which swings the
        // camera up or down around the look-at point. It is then converted back to an offset local
        // to CameraDefaultTransform.
        Vector3 localEulerPos = context.CameraLookAtTransform.worldToLocalMatrix.MultiplyPoint(worldCameraDefaultPosition);
        
        Vector3 localCameraLookAroundPos = Quaternion.AngleAxis(currentLookAngle, Vector3.right) * localEulerPos;
        Vector3 newWorldPos = context.CameraLookAtTransform.TransformPoint(localCameraLookAroundPos);
        
        Vector3 returnVector = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint(newWorldPos);
       
        
       
       
        return returnVector;

    }
    
    public Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context)
    {
        // The look-at point rises by the same height as the character.
        return Vector3.up * umbrellaState.height;
    }
    
    public float CameraFOVUpdater(ICharacterUpdateContext context)
    {
        // The FOV change is 0 on the ground and reaches fieldOfViewExand when heightPercent is 1.
        return cameraFOVController.GetValue(umbrellaState.heightPercent) * umbrellaParameters.fieldOfViewExand;
    }
    

    //Method from ITriggerReceived, called when we get a trigger for the umbrella
    public void ReceiveTrigger(ITriggerContext context) {
		if (Debug.isDebugBuild) {
			Debug.Log ("Umbrella Grab Trigger Received");
		}

        // Both flags are cleared so no steering or popping happens before lift-off.
        this.player = context.Player;
        allowAction = false;
        allowDpad = false;

        // Completion of this lock-on arrives in CustomEvents_LockOnComplete with this object as
        // its source.
        CustomEvents.FireLockOn(gameObject, new LockTarget(transform, true, true, null, false, true));
        inputStack.StartHandling((IInputStateUpdater)this);
        inputStack.StartHandling((IActionButtonHandler)this);


    }
    

    //IActionButtonHandler methods
    public bool HandleActionButton (ICharacterUpdateContext context, IButtonInput buttonInput) {

        // The button is shown enabled only while popping is allowed. A press then ends the rise
        // loop. Returning false in every case leaves the press unconsumed.
        buttonInput.Enabled = allowAction;
        
        if (allowAction && buttonInput.WasPressedThisFrame) {
            umbrellaState.rising = false;
            
        }

        return false;

    }

    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
        return ActionButtonIcon.UMBRELLA;
    }
    //End IActionButtonHandler


    //ITargetOrientationUpdater
    public Quaternion UpdateTargetOrientation(ITargetTransformContext context) {
        // The D-pad is disabled before the ride and for one frame after lift-off, so no turn
        // happens then.
        if (!context.InputState.DPadInput.Enabled) {
            return Quaternion.identity;
        }
        //Direction and magnitude of movement
        float dPadMag = context.InputState.DPadInput.Value.x;

        // For example, x 0.5 at 90 degrees per second with a delta of 0.02 turns 0.9 degrees about
        // the target's own up axis.
        float degreesToRotate = dPadMag * context.TargetTurnDegreesPerSecond * context.TimeDelta;
		Vector3 targetGoalUp = context.TargetTransform.TransformVector(Vector3.up);
        Quaternion localTurn = Quaternion.AngleAxis(degreesToRotate, targetGoalUp);
		return localTurn;
    }
    //End ITargetOrientationUpdater



    //ITargetPositionUpdater
    public Vector3 UpdateTargetPosition(ITargetTransformContext context) {
        // The ride adds no position offset to the target.
        return Vector3.zero;
    }
    //End ITargetPositionUpdater



    //ICharacterHeightOffsetBlendUpdater
    public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context) {
        // Always 1.
        return 1 - 0;
    }
    //ICharacterHeightOffsetBlendUpdater
}
