/*
 * Runs an umbrella ride for the character. ReceiveTrigger disables input, requests a lock-on and
 * starts handling input state and the action button. When the lock-on for this object completes,
 * grab animations play and the component waits for the lift-off event, which starts
 * UmbrellaRideCoroutine. The coroutine raises the character's rigidbody above its lift-off point
 * until the action button pops the umbrella, then drops the character with capped acceleration
 * while the umbrella drifts up out of view. The coroutine writes umbrellaState, allowAction and
 * allowDpad, and the input-stack handlers read them to shape input, camera offset, field of view
 * and turning until the ride ends.
 */
using UnityEngine;
using System.Collections;

public class CharacterUmbrellaController : MonoBehaviour, ITriggerReceiver, // for loading into state
IActionButtonHandler, // reaction button handling
ICharacterHeightUpdater,
ICameraOffsetUpdater, // for moving camera height
ILookAtOffsetUpdater,
IInputStateUpdater, // for adjusting inputs
ICameraFOVUpdater, // for widening the camera FOV
ICharacterHeightOffsetBlendUpdater,
ITargetPositionUpdater,
IRigidBodyUpdater,
ITargetOrientationUpdater
{
	public Animator umbrellaAnimator;
	
	public BalloonParameters umbrellaParameters = new BalloonParameters();
	public BalloonState umbrellaState = new BalloonState();
	
	public IInputStack inputStack;
	
	/// <summary>
	/// Until the ride starts, these constant controllers feed the camera height and field-of-view
	/// updaters; the coroutine replaces them with easing controllers sampled by heightPercent.
	/// </summary>
	private IController cameraHeightController = new ConstantController(0f);
	private IController cameraFOVController = new ConstantController(0f);
	
	public float noiseSpeed = 1f;
	public float noiseScale = 1f;
	public float lookAroundCameraHeightChange = 1f;
	
	public float turnSpeedMultiplier = 1f;
	
	/// <summary>
	/// World position of the character's rigidbody at lift-off. Each ride step adds the current
	/// height, taken along the target transform's up axis, to this point.
	/// </summary>
	private Vector3 liftOffPosition = Vector3.zero;
	
	/// <summary>
	/// Chooses both the step the coroutine waits for and the delta that DeltaTime returns, so
	/// height and speed are integrated with the same time step they are advanced on.
	/// </summary>
	public bool fixedUpdate = true;
	
	public AudioSource audioSource;
	
	/// <summary>
	/// Captured in Start so the umbrella can leave the character it is attached to during the rise
	/// and return to this parent.
	/// </summary>
	private Transform originalParent;
	
	/// <summary>
	/// Set in Start and used by the event handlers; UmbrellaRideCoroutine receives its own context
	/// parameter, which hides this field inside the coroutine.
	/// </summary>
	private IRigidBodyCharacterUpdateContext context;
	
	public float DeltaTime {
		get {
			if(fixedUpdate)
	        {
	            return Time.fixedDeltaTime;
	        } else
	        {
	            return Time.deltaTime;
	        }
		}
	}
	
	/// <summary>
	/// Falls back to components on this object when the inspector leaves the references empty.
	/// </summary>
	private void Start()
	{
		if(umbrellaAnimator == null)
		{
			umbrellaAnimator = GetComponent<Animator>();
		}
		if(audioSource == null)
		{
			audioSource = GetComponent<AudioSource>();
		}
		
		inputStack = GlobalInterfaces.Instance.InputStack;
		context = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext;
		
		originalParent = transform.parent;
	}
	
	/// <summary>
	/// Set by a lock-on completion for this object and cleared by the next lift-off event, so one
	/// grab starts only one ride. allowAction and allowDpad are read by UpdateInputState,
	/// HandleActionButton and the icon.
	/// </summary>
	bool waitForAnimation = false;
	bool allowAction;
	bool allowDpad;
	
	/// <summary>
	/// The handlers are added and removed in pairs, so a disabled umbrella ignores lock-on and
	/// lift-off events.
	/// </summary>
	private void OnEnable()
	{
		CustomEvents.LockOnComplete += this.CustomEvents_LockOnComplete;
		CustomEvents.UmbrellaLiftOff += this.CustomEvents_UmbrellaLiftOff;
	}
	
	private void OnDisable()
	{
		CustomEvents.LockOnComplete -= this.CustomEvents_LockOnComplete;
		CustomEvents.UmbrellaLiftOff -= this.CustomEvents_UmbrellaLiftOff;
	}
	
	private void CustomEvents_LockOnComplete(UnityEngine.GameObject source, LockTarget lockTarget)
	{
		// LockOnComplete is raised for any source, so only a lock-on whose source is this umbrella
		// starts the grab.
		if(source == this.gameObject)
		{
			context.CharacterAnimator.SetTrigger("Umbrella Grab");
			umbrellaAnimator.SetTrigger("Grab");
			waitForAnimation = true;
            if (audioSource != null)
	            StartCoroutine(Utils.PlaySoundAfterDelay(audioSource, 17f, 24f));
		}
	}
	
	private void CustomEvents_UmbrellaLiftOff(GameObject player)
	{
		// The player argument is ignored. The ride starts only if a grab is pending.
		if(waitForAnimation)
		{
			waitForAnimation = false;
			StartCoroutine(UmbrellaRideCoroutine(context));
		}
	}
	
	/// <summary>
	/// TransformVector applies the target's rotation and scale to the height. For example, height 3
	/// on an upright, unscaled target places the character 3 units above liftOffPosition with the
	/// target's rotation.
	/// </summary>
	private void UpdatePositionAndRotation()
	{
		Vector3 localHeight = new Vector3(0, umbrellaState.height, 0);
		Vector3 finalPosition = liftOffPosition + context.TargetTransform.TransformVector(localHeight);
		context.CharacterRigidBody.MovePosition(finalPosition);
		context.CharacterRigidBody.MoveRotation(context.TargetTransform.rotation);
	}
	
	public IEnumerator UmbrellaRideCoroutine(IRigidBodyCharacterUpdateContext context)
	{
		if(Debug.isDebugBuild)
			Debug.Log("Starting UmbrellaRideCoroutine()");
		liftOffPosition = context.CharacterRigidBody.transform.position;
		
		// The umbrella is attached to the character, and its local pose is reset so it rises with
		// the character.
		transform.parent = context.CharacterTransform.transform;
		Utils.ResetLocalOnTransform(transform);
		
		umbrellaState.rising = true;
		
		// Eight updaters are registered here. IInputStateUpdater and IActionButtonHandler were
		// registered in ReceiveTrigger, and all ten are removed when the ride ends.
		inputStack.StartHandling((ICharacterHeightUpdater)this);
		inputStack.StartHandling((ICameraOffsetUpdater)this);
		inputStack.StartHandling((ILookAtOffsetUpdater)this);
		inputStack.StartHandling((ICameraFOVUpdater)this);
		inputStack.StartHandling((ITargetOrientationUpdater)this);
		inputStack.StartHandling((ITargetPositionUpdater)this);
		inputStack.StartHandling((ICharacterHeightOffsetBlendUpdater)this);
		inputStack.StartHandling((IRigidBodyUpdater)this);
		
		cameraHeightController = new EaseOutController(0f, 1f, EasingType.Quadratic);
		cameraFOVController = new EaseInOutController(0f, 1f, EasingType.Quadratic);
		
		// The character's rigidbody runs without gravity, constraints or leftover velocity, so
		// each step is positioned only through UpdatePositionAndRotation.
		context.CharacterRigidBody.isKinematic = false;
		context.CharacterRigidBody.useGravity = false;
		context.CharacterRigidBody.velocity = Vector3.zero;
		context.CharacterRigidBody.angularVelocity = Vector3.zero;
		context.CharacterRigidBody.constraints = RigidbodyConstraints.None;
		
		WaitForFixedUpdate waitForNextFrame = new WaitForFixedUpdate();
		
		// When fixedUpdate is false, the coroutine yields null and resumes once per rendered
		// frame.
		if(!fixedUpdate)
			waitForNextFrame = null;

		yield return waitForNextFrame;
		
		allowDpad = true;
		allowAction = false;
		
		// Built from riseSpeed and 0, then sampled with heightPercent each step, so the rise speed
		// depends on how close the umbrella is to maxHeight.
		EaseInOutController speedController = new EaseInOutController(umbrellaParameters.riseSpeed, 0f, EasingType.Quadratic);
		
		// Only HandleActionButton ends this loop, after a press while the action is allowed.
		// Height is clamped to maxHeight, so for example maxHeight 10 and height 4 give
		// heightPercent 0.4.
		while(umbrellaState.rising) 
		{
			float adjustedSpeed = speedController.GetValue(umbrellaState.heightPercent);
			umbrellaState.height += adjustedSpeed * DeltaTime;
			umbrellaState.height = Mathf.Clamp(umbrellaState.height, 0f, umbrellaParameters.maxHeight);
			umbrellaState.heightPercent = Mathf.Clamp01(umbrellaState.height / umbrellaParameters.maxHeight);
			
			// Allow the player to press the action button to pop
			if(umbrellaState.heightPercent > umbrellaParameters.minPopHeight)
			{
				// minPopHeight is compared with heightPercent, so it is a fraction of maxHeight.
				// Once the height passes it, the pop stays allowed for the rest of the rise.
				allowAction = true;
			}
			
			// Use the rigidbody to move the character up
			UpdatePositionAndRotation();
			
			yield return waitForNextFrame;
		}
		
		allowAction = false;
		umbrellaState.popped = true;
		
		// Start falling
		umbrellaState.rising = false;
		umbrellaState.falling = true;
		
		umbrellaState.speed = 0f;
		
		// The height and percentage at the moment of the pop are kept in umbrellaState.
		umbrellaState.popHeight = umbrellaState.height;
		umbrellaState.popHeightPercent = umbrellaState.heightPercent;
		
		context.CharacterAnimator.SetTrigger("Umbrella Drop");
		
		// The umbrella leaves the character so it can drift upward on its own while the character
		// falls.
		transform.parent = originalParent;
		
		bool landingAnimationTriggered = false;
		float landAnimationTriggerHeight = 0f;
		bool umbrellaOffscreen = false;
		
		do
		{
			yield return waitForNextFrame;
			
			// Speed grows by fallAcceleration per second and is capped at maxFallSpeed. Height is
			// clamped at 0, so the loop ends exactly on the ground.
			umbrellaState.speed += umbrellaParameters.fallAcceleration * DeltaTime;
			umbrellaState.speed = Mathf.Clamp(umbrellaState.speed, 0f, umbrellaParameters.maxFallSpeed);
			
			umbrellaState.height -= umbrellaState.speed * DeltaTime;
			umbrellaState.height = Mathf.Clamp(umbrellaState.height, 0f, umbrellaParameters.maxHeight);
			umbrellaState.heightPercent = umbrellaState.height / umbrellaParameters.maxHeight;
		
			// This is the distance that can be covered in landAnimationTime at the current speed.
			// For example, speed 5 and a landAnimationTime of 0.4 trigger "Land" once height is 2
			// or less.
			landAnimationTriggerHeight = umbrellaState.speed * umbrellaParameters.landAnimationTime;
            
			if(!landingAnimationTriggered && umbrellaState.height <= landAnimationTriggerHeight)
			{
				landingAnimationTriggered = true;
				context.CharacterAnimator.SetTrigger("Land");
			}
			
			if(!umbrellaOffscreen)
			{
				// The umbrella moves up in its parent's local space at riseSpeed until its
				// viewport y leaves the 0 to 1 range. It is then reset to its original parent, set
				// to "Pose" and no longer moved.
				transform.localPosition += Vector3.up * umbrellaParameters.riseSpeed * DeltaTime;
			
				Vector3 vp = Camera.main.WorldToViewportPoint(transform.position);
				
				if(vp.y > 1 || vp.y < 0)
				{
					umbrellaOffscreen = true;
					transform.parent = originalParent;
					Utils.ResetLocalOnTransform(transform);
					umbrellaAnimator.SetTrigger("Pose");
				}
			}
			
			// Use the rigidbody to move the character
			UpdatePositionAndRotation();
			
		} while(umbrellaState.height > 0d);
		
		umbrellaState.height = 0f;
		umbrellaState.heightPercent = 0f;
		umbrellaState.complete = true;
		
		// Every handler registered during the trigger and the ride is removed, and gravity is
		// restored so the character falls normally again.
		inputStack.StopHandling((IInputStateUpdater)this);
		inputStack.StopHandling((ICharacterHeightUpdater)this);
		inputStack.StopHandling((ICameraOffsetUpdater)this);
		inputStack.StopHandling((ILookAtOffsetUpdater)this);
		inputStack.StopHandling((ICameraFOVUpdater)this);
		inputStack.StopHandling((IActionButtonHandler)this);
		inputStack.StopHandling((ITargetOrientationUpdater)this);
		inputStack.StopHandling((ITargetPositionUpdater)this);
		inputStack.StopHandling((ICharacterHeightOffsetBlendUpdater)this);
		inputStack.StopHandling((IRigidBodyUpdater)this);
		
		context.CharacterRigidBody.isKinematic = false;
		context.CharacterRigidBody.useGravity = true;
	}
	
	#region IInputStateUpdater implementation
	/// <summary>
	/// The d-pad and action button follow the flags set by ReceiveTrigger and the coroutine. Back,
	/// background drag and the secondary action stay off while this updater is on the stack.
	/// </summary>
	public void UpdateInputState (IInputStateContext context)
	{
		context.InputState.DPadInput.Enabled = allowDpad;
		context.InputState.ActionButtonInput.Enabled = allowAction;
		context.InputState.BackButtonInput.Enabled = false;
		context.InputState.BackgroundDrag.Enabled = false;
		context.InputState.SecondaryActionButtonInput.Enabled = false;
	}
	#endregion
	#region ICharacterHeightUpdater implementation
	public Vector3 UpdateCharacterHeight (ICharacterUpdateContext context)
	{
		return Vector3.zero;
	}
	#endregion
	#region ICameraOffsetUpdater implementation
	float currentLookAngle;
	/// <summary>
	/// The look angle in degrees is the inverted d-pad y times lookAroundCameraHeightChange. It
	/// eases toward that value at DeltaTime*4 and snaps once within 0.001. The eased height offset
	/// is then rotated about the look-at transform's x axis and returned in the default camera's
	/// local space.
	/// </summary>
	public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context)
	{
		float dpadInputY = -context.InputState.DPadInput.Value.y;
		float newLookAngle = dpadInputY * lookAroundCameraHeightChange;
		
		if(Mathf.Abs(currentLookAngle - newLookAngle) <= 0.001f)
		{
			currentLookAngle = newLookAngle;
		} else
		{
			currentLookAngle = Mathf.Lerp(currentLookAngle, newLookAngle, DeltaTime * 4f);
		}
		
		Vector3 cameraHeight = Vector3.up * cameraHeightController.GetValue(umbrellaState.heightPercent) * umbrellaParameters.additionalCameraHeight;
		
		Vector3 worldCameraPosition = context.CameraDefaultTransform.TransformPoint(cameraHeight);
		Vector3 localCameraPosition = context.CameraLookAtTransform.worldToLocalMatrix.MultiplyPoint(worldCameraPosition);
		Vector3 camRotated = Quaternion.AngleAxis(currentLookAngle, Vector3.right) * localCameraPosition;
		Vector3 finalResultWorld = context.CameraLookAtTransform.TransformPoint(camRotated);
		Vector3 finalResult = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint(finalResultWorld);
		
		return finalResult;
	}
	#endregion
	#region ILookAtOffsetUpdater implementation
	public Vector3 LookAtOffsetUpdater (ICharacterUpdateContext context)
	{
		return Vector3.zero;
	}
	#endregion
	#region ICameraFOVUpdater implementation
	/// <summary>
	/// The widening grows with heightPercent along the easing controller, scaled by
	/// fieldOfViewExand.
	/// </summary>
	public float CameraFOVUpdater (ICharacterUpdateContext context)
	{
		return cameraFOVController.GetValue(umbrellaState.heightPercent) * umbrellaParameters.fieldOfViewExand;
	}
	#endregion
	#region ITriggerReceiver implementation
	/// <summary>
	/// Inputs are off until lock-on completes. The lock-on request and these two handlers begin the
	/// grab sequence that CustomEvents_LockOnComplete continues.
	/// </summary>
	public void ReceiveTrigger (ITriggerContext context)
	{
		allowAction = false;
		allowDpad = false;
				
		CustomEvents.FireLockOn(this.gameObject, new LockTarget(transform, true, true, null, false, true));
		inputStack.StartHandling((IInputStateUpdater)this);
		inputStack.StartHandling((IActionButtonHandler)this);
	}
	#endregion
	
	#region IActionButtonHandler implementation
	/// <summary>
	/// The button's enabled state is kept in step with allowAction. A press while allowed ends the
	/// rise loop. The method always returns false.
	/// </summary>
	public bool HandleActionButton (ICharacterUpdateContext context, IButtonInput buttonInput)
	{
		buttonInput.Enabled = allowAction;
		if(allowAction)
		{
			if(buttonInput.WasPressedThisFrame)
			{
				umbrellaState.rising = false;
			}
		}
		return false;
	}

	public ActionButtonIcon UpdateActionButtonIcon (ICharacterUpdateContext context)
	{
		return (allowAction) ? ActionButtonIcon.AttackButton : ActionButtonIcon.FadedAttackButton;
	}
	#endregion

	#region ITargetOrientationUpdater implementation
	/// <summary>
	/// The turn is in degrees: d-pad x times turn rate, multiplier and delta. For example, x 1 at
	/// 90 degrees per second, multiplier 1 and delta 0.02 gives 1.8 degrees.
	/// </summary>
	public Quaternion UpdateTargetOrientation (ITargetTransformContext context)
	{
		if(!context.InputState.DPadInput.Enabled)
			return Quaternion.identity;
		
		float dpadInputX = context.InputState.DPadInput.Value.x;

		float angle = dpadInputX * 
			context.TargetTurnDegreesPerSecond * 
			turnSpeedMultiplier * 
			context.TimeDelta;

		return Quaternion.AngleAxis(angle, Vector3.up);
	}
	#endregion

	#region ITargetPositionUpdater implementation
	public Vector3 UpdateTargetPosition (ITargetTransformContext context)
	{
		return Vector3.zero;
	}
	#endregion

	#region ICharacterHeightOffsetBlendUpdater implementation
	public float UpdateCharacterHeightOffsetBlend (ICharacterUpdateContext context)
	{
		return 1f;
	}
	#endregion

	#region IRigidBodyUpdater implementation
	public void UpdateRigidBody (IRigidBodyCharacterUpdateContext context)
	{}
	#endregion


}
