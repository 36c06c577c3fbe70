/*
 * Runs a balloon ride in which the character grabs a balloon, rises above a globe, pops it and
 * falls back to the surface. A trigger places a lock target on the globe surface just short of the
 * balloon and fires a lock-on request. When the matching lock-on completes, the component swaps in
 * easing controllers, starts BalloonRideCoroutine and registers itself with the input stack under
 * eight handler interfaces. The coroutine advances the shared balloonState through grabbing,
 * rising, popped and falling. Each frame the registered handlers read that state to place the
 * character at EarthSize + height, steer, tilt the camera and widen its field of view. The pop is
 * requested only through HandleActionButton once the coroutine has set allowPop, and the coroutine
 * unregisters the same handlers when it lands.
 */
using UnityEngine;
using System.Collections;

public class CharacterBalloonController : MonoBehaviour, ITriggerReceiver, 
	IActionButtonHandler, 
	ICameraOffsetUpdater, 
	ILookAtOffsetUpdater, 
	ICameraFOVUpdater, 
	IBalloonRideContext, 
	IInputStateUpdater,
	IRigidBodyUpdater,
	ITargetOrientationUpdater,
	ICharacterSurfaceOffsetUpdater {

	#region Balloon Properties
	/// <summary>
	/// Resolved through GlobalInterfaces on every access rather than cached.
	/// </summary>
	public ICharacterUpdateContext CharacterUpdateContext { get { return GlobalInterfaces.Instance.CharacterUpdateContext; } }
	/// <summary>
	/// Filled in Start and passed to BalloonRideCoroutine when the lock-on completes, so Start must
	/// run before a lock-on can finish.
	/// </summary>
	private IRigidBodyCharacterUpdateContext context;

	public BalloonParameters balloonParameters = new BalloonParameters();
	public BalloonParameters Parameters { get { return balloonParameters; } }

	public BalloonState balloonState = new BalloonState();
	public BalloonState State { get { return balloonState; } }

	public GameObject BalloonObject { get { return gameObject; } }

	/// <summary>
	/// Set only by HandleActionButton; it ends the rising loop in the coroutine, which resets it to
	/// false when a ride begins.
	/// </summary>
	private bool popRequest = false;
	/// <summary>
	/// Set by the coroutine once heightPercent passes minPopHeight; HandleActionButton uses it both
	/// to enable the button and to accept presses.
	/// </summary>
	private bool allowPop = false;

	private Transform previousBalloonParent = null;

	public Transform prefabRoot;
	public Transform balloonRoot;

	/// <summary>
	/// Moved and rotated in ReceiveTrigger; lockTargetDistance is in local units and is scaled by
	/// the lock target's world scale there.
	/// </summary>
	public Transform lockTarget;
	public float lockTargetDistance = 0.5f;
	#endregion

	public Animator animator;

	public IInputStack inputStack;

	/// <summary>
	/// Each controller maps heightPercent (0 to 1) to a value; until a lock-on completes they all
	/// return 0, so the camera height, FOV and fog effects stay off.
	/// </summary>
	private IController cameraHeightController = new ConstantController(0.0f);
	public float lookAroundCameraHeightChange = 1.0f;
	private IController cameraFOVController = new ConstantController(0.0f);
	private IController fogController = new ConstantController(0.0f);

	public float horizontalSpeed = 10.0f;
	public float maxHeightFogDensity = 0.0002f;

	private Vector3 liftOffPosition = Vector3.zero;

	// The movement update mode.
	public UpdateMode updateMode = UpdateMode.Update;
	/// <summary>
	/// One instance is kept and reused, so the YieldInstruction property allocates nothing per
	/// frame.
	/// </summary>
	private WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

	// The turn speed that the character is currently traveling at.
	public float currentTurnSpeed = 0.0f;
	public float turnAcceleration = 100.0f;
	/// <summary>
	/// Negative because UpdateTargetOrientation adds acceleration * TimeDelta directly when slowing
	/// the turn.
	/// </summary>
	public float turnDeceleration = -100.0f;
	private float currentLookAngle = 0;

	// The object that the burst sprite will be taken from
	public GameObject burstSprite;

	private SharedProperties sharedProperties;

	private Transform player;

	public AudioSource audioSource;
	public AudioClip grabSfx;
	public AudioClip landSfx;
	public AudioClip diveSfx;

	#region Monobehaviour Lifecycle
	void Start() {
		if (animator == null) {
			animator = GetComponent<Animator>();
		}

		inputStack = GlobalInterfaces.Instance.InputStack;
		context = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext;
		// These fields are multiplied in place, so after Start they hold world-space values, e.g.
		// a factor of 2 turns riseSpeed 3 into 6.
		horizontalSpeed *= Utils.GetLocalToWorldScale(context.CharacterTransform);
		balloonParameters.maxHeight *= Utils.GetLocalToWorldScale(context.CharacterTransform);
		balloonParameters.riseSpeed *= Utils.GetLocalToWorldScale(context.CharacterTransform);
		balloonParameters.fallAcceleration *= Utils.GetLocalToWorldScale(context.CharacterTransform);
		balloonParameters.maxFallSpeed *= Utils.GetLocalToWorldScale(context.CharacterTransform);

		sharedProperties = GameObject.Find("SharedProperties").GetComponent<SharedProperties>();

		player = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;

		audioSource = GetComponent<AudioSource>();

		// The burst billboard stays off until the pop, and FaceCamera stays off until the lock-on
		// completes.
		burstSprite.GetComponent<FaceCameraBillboard>().enabled = false;
		prefabRoot.GetComponent<FaceCamera>().enabled = false;
	}

	/// <summary>
	/// Subscribed only while enabled, so a disabled balloon does not react to lock-on completions.
	/// </summary>
	void OnEnable() {
		CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
	}

	void OnDisable() {
		CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
	}
	#endregion

	public void ReceiveTrigger(ITriggerContext context) {
		// Projects both balloon and player onto the sphere of radius EarthSize and takes the
		// direction from the player's point to the balloon's.
		Vector3 lockDirection = (prefabRoot.position.normalized * sharedProperties.EarthSize - player.position.normalized * sharedProperties.EarthSize).normalized;
		// Steps back from the balloon toward the player, then snaps the point onto the globe
		// surface along its own radial direction.
		lockTarget.position = prefabRoot.position - lockDirection * lockTargetDistance * Utils.GetLocalToWorldScale(lockTarget);
		Vector3 lockUp = lockTarget.position.normalized;
		lockTarget.position = lockUp * sharedProperties.EarthSize;
		// The target faces the balloon with the outward radial direction as up.
		lockTarget.rotation = Quaternion.LookRotation(lockDirection, lockUp);
		Debug.DrawLine(prefabRoot.position, lockTarget.position, Color.red, 100.0f);

		LockTarget newLockTarget = new LockTarget(lockTarget, true, true, null, false, true);
		newLockTarget.AvoidAStar = true;
		CustomEvents.FireLockOn(gameObject, newLockTarget);
	}

	/// <summary>
	/// LockOnComplete is raised for every lock-on; only completions whose source is this balloon
	/// continue.
	/// </summary>
	private void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget) {
		if (source != gameObject) {
			return;
		}

		cameraHeightController = new EaseOutController(0, 1, EasingType.Circular);
		cameraFOVController = new EaseInOutController(0, 1, EasingType.Circular);
		// Fog eases from whatever density is current when the ride starts up to
		// maxHeightFogDensity at full height.
		fogController = new EaseInOutController(RenderSettings.fogDensity, maxHeightFogDensity, EasingType.Circular);

		prefabRoot.GetComponent<FaceCamera>().enabled = true;

		StartCoroutine(BalloonRideCoroutine(context));

		inputStack.StartHandling(this as ILookAtOffsetUpdater);
		inputStack.StartHandling(this as IInputStateUpdater);
		inputStack.StartHandling(this as ICameraFOVUpdater);
		inputStack.StartHandling(this as IActionButtonHandler);
		inputStack.StartHandling(this as ICameraOffsetUpdater);
		inputStack.StartHandling(this as ICharacterSurfaceOffsetUpdater);
		inputStack.StartHandling(this as ITargetOrientationUpdater);

		inputStack.StartHandling(this as IRigidBodyUpdater);
	}

	/// <summary>
	/// A null yield resumes the coroutine on the next Update; any other mode waits for the next
	/// FixedUpdate.
	/// </summary>
	public YieldInstruction YieldInstruction { get { return updateMode == UpdateMode.Update || updateMode == UpdateMode.None ? (YieldInstruction) null : (YieldInstruction) waitForFixedUpdate; } }

	#region Logic
	public IEnumerator BalloonRideCoroutine(IRigidBodyCharacterUpdateContext context) {
		// Reset so each ride starts from a fresh state and a pop cannot carry over from an earlier
		// ride.
		popRequest = false;
		allowPop = false;
		balloonState = new BalloonState();

		yield return YieldInstruction;

		float startTime = Time.time;
		context.CharacterAnimator.SetTrigger("Grab Balloon");

		animator.SetTrigger("Grab");

		CustomEvents.FireBalloonRideBegin(this);

		this.playAudioClip(this.grabSfx,false,41/24f);

		// Holds the coroutine for grabAnimationTime seconds before the balloon is attached and
		// rising begins.
		while (Time.time - startTime <= balloonParameters.grabAnimationTime) {
			yield return YieldInstruction;
		}

		CustomEvents.FireBalloonRideGrabComplete(this);

		FaceCamera faceCamera = prefabRoot.GetComponent<FaceCamera>();
		if(faceCamera != null) {
			prefabRoot.GetComponent<FaceCamera>().enabled = false;
		}

		FaceTarget faceTarget = balloonRoot.GetComponent<FaceTarget>();
		if(faceTarget != null) {
			balloonRoot.GetComponent<FaceTarget>().enabled = false;
		}

		// Parented to the character with zero local offset and rotation, so the balloon follows
		// the character while it rises.
		previousBalloonParent = balloonRoot.transform.parent;
		balloonRoot.transform.parent = CharacterUpdateContext.CharacterTransform;
		balloonRoot.transform.localRotation = Quaternion.identity;
		balloonRoot.transform.localPosition = Vector3.zero;

		float risingStartTime = Time.time;

		balloonState.grabbingBalloon = false;
		balloonState.rising = true;
		balloonState.speed = balloonParameters.riseSpeed;

		// Height comes from elapsed time, not accumulated speed: with riseSpeed 2 and maxHeight
		// 10, 3 s gives height 6 and heightPercent 0.6, and from 5 s on it stays clamped at 10.
		while (!popRequest) {
			float sinceRiseStart = Time.time - risingStartTime;

			balloonState.height = Mathf.Clamp(balloonParameters.riseSpeed * sinceRiseStart, 0, balloonParameters.maxHeight);
			balloonState.heightPercent = balloonState.height / balloonParameters.maxHeight;

			RenderSettings.fogDensity = fogController.GetValue(balloonState.heightPercent);

			// minPopHeight is compared to the fraction heightPercent, not to a world height.
			if (balloonState.heightPercent > balloonParameters.minPopHeight) {
				allowPop = true;
			}

			yield return YieldInstruction;
		}

		// popHeight and popHeightPercent keep the height at which the pop happened for readers of
		// State.
		balloonState.popped = true;
		balloonState.rising = false;
		balloonState.falling = true;
		balloonState.speed = 0;
		balloonState.popHeight = balloonState.height;
		balloonState.popHeightPercent = balloonState.heightPercent;

		// The balloon is detached so it no longer follows the falling character.
		balloonRoot.transform.parent = null;

		burstSprite.GetComponent<FaceCameraBillboard>().enabled = true;
		burstSprite.GetComponent<SpriteRenderer>().enabled = true;
		burstSprite.GetComponent<Animator>().SetTrigger("Burst");
		// Detach burst sprite from character so it doesn't get disabled.
		burstSprite.transform.parent = null;

		// Removes the detached burst sprite one second later.
		StartCoroutine(CleanUpBurst());

		Utils.SetRenderingActive(transform.parent.transform, false);

		CustomEvents.FireBalloonRidePop(this);

		context.CharacterAnimator.SetTrigger("Fall");

		this.playAudioClip(this.diveSfx);

		bool landingAnimationTriggered = false;
		float landAnimationTriggerHeight = 0;

		// The loop yields first, so the first fall step happens one frame after the pop; speed
		// grows by fallAcceleration and is clamped to [0, maxFallSpeed].
		do {
			yield return YieldInstruction;

			balloonState.speed += balloonParameters.fallAcceleration * Time.deltaTime;
			balloonState.speed = Mathf.Clamp(balloonState.speed, 0, balloonParameters.maxFallSpeed);
			balloonState.height -= balloonState.speed * Time.deltaTime;
			balloonState.height = Mathf.Clamp(balloonState.height, 0, balloonParameters.maxHeight);
			balloonState.heightPercent = balloonState.height / balloonParameters.maxHeight;

			// Trigger height is the distance covered in landAnimationTime at the current speed,
			// e.g. speed 5 and landAnimationTime 0.4 give 2, so the Land trigger and sound fire
			// once when height drops to 2 or below.
			landAnimationTriggerHeight = balloonState.speed * balloonParameters.landAnimationTime;

			RenderSettings.fogDensity = fogController.GetValue(balloonState.heightPercent);

			if(!landingAnimationTriggered && balloonState.height <= landAnimationTriggerHeight) {
				CustomEvents.FireBalloonRideTriggerLandAnimation(this);
				landingAnimationTriggered = true;
				context.CharacterAnimator.SetTrigger("Land");
				this.playAudioClip(this.landSfx);
			}
		} while (balloonState.height > 0);

		// Evaluating the fog controller at 0 returns it to the density captured when the ride
		// began.
		RenderSettings.fogDensity = fogController.GetValue(0);

		balloonState.height = 0;
		balloonState.heightPercent = 0;
		balloonState.complete = true;

		// Unregisters exactly the eight handlers registered in CustomEvents_LockOnComplete.
		inputStack.StopHandling(this as ILookAtOffsetUpdater);
		inputStack.StopHandling(this as IInputStateUpdater);
		inputStack.StopHandling(this as ICameraFOVUpdater);
		inputStack.StopHandling(this as IActionButtonHandler);
		inputStack.StopHandling(this as ICameraOffsetUpdater);
		inputStack.StopHandling(this as ICharacterSurfaceOffsetUpdater);
		inputStack.StopHandling(this as ITargetOrientationUpdater);
		inputStack.StopHandling(this as IRigidBodyUpdater);

		// UpdateRigidBody forced the body kinematic on every frame, so physics only resumes here.
		context.CharacterRigidBody.isKinematic = false;

		CustomEvents.FireBalloonRideEnd(this);

		// balloonRoot was detached at the pop, so destroying it does not affect the character.
		Destroy(balloonRoot.gameObject);
	}
	#endregion

	/// <summary>
	/// Returns early when a clip with the same name is already playing; a delay of -1 means play at
	/// once, any other value goes through Utils.PlaySoundAfterDelay.
	/// </summary>
	private void playAudioClip(AudioClip clip,bool loop = false,float delay=-1) {
		if(this.audioSource.clip.name.Equals(clip.name) && audioSource.isPlaying) {
			return;
		}

		this.audioSource.Stop();
		audioSource.clip = clip;
		audioSource.loop = loop;
		if(delay==-1) {
			this.audioSource.Play();
		} else {
			StartCoroutine(Utils.PlaySoundAfterDelay(this.audioSource,delay));
		}
		
	}

	private IEnumerator CleanUpBurst() {
		yield return new WaitForSeconds(1);

		Destroy(burstSprite);
		burstSprite = null;
	}

	/// <summary>
	/// The action button is enabled only after the grab, above minPopHeight and before the pop; the
	/// D-pad is disabled only while grabbing.
	/// </summary>
	public void UpdateInputState(IInputStateContext context) {
		context.InputState.ActionButtonInput.Enabled = !balloonState.grabbingBalloon && balloonState.heightPercent > balloonParameters.minPopHeight && !balloonState.popped;
		context.InputState.DPadInput.Enabled = !balloonState.grabbingBalloon;
	}

	public Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context) {
		return Vector3.zero;
	}

	private static Vector3 hideScale = new Vector3(0.01f, 0.01f, 0.01f);

	// Update target transform
	public virtual Quaternion UpdateTargetOrientation(ITargetTransformContext context) {
		
		// Target speed is the D-pad x value times degrees per second, e.g. 0.5 * 90 = 45.
		float targetTurnSpeed = (context.InputState.DPadInput.Enabled ? context.InputState.DPadInput.Value.x : 0) * context.TargetTurnDegreesPerSecond;

		// Moves currentTurnSpeed toward the target by acceleration * TimeDelta and snaps to it
		// when a step would overshoot; with acceleration 100 and TimeDelta 0.02, going from 0 to
		// 45 takes 2 per frame.
		float turnSpeedDiff = targetTurnSpeed - currentTurnSpeed;
		float turnSpeedDiffAbs = Mathf.Abs(turnSpeedDiff);
		if (turnSpeedDiffAbs > 0.0001f) {
			float acceleration = turnAcceleration;
			if (currentTurnSpeed > targetTurnSpeed)
				acceleration = turnDeceleration;

			float speedDiff = acceleration * context.TimeDelta;
			if (Mathf.Abs(speedDiff) > turnSpeedDiffAbs) {
				currentTurnSpeed = targetTurnSpeed;
			}
			else {
				currentTurnSpeed += speedDiff;
			}
		}
		else {
			currentTurnSpeed = targetTurnSpeed;
		}

		float turnAmount = currentTurnSpeed * context.TimeDelta;
		Vector3 currentUp = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterUpVector;

		// Returns only this frame's incremental turn about the character's current up vector, not
		// an absolute orientation.
		return Quaternion.AngleAxis(turnAmount, currentUp);
	}

	/// <summary>
	/// Every frame the body is forced kinematic with zero velocities, so only this method moves the
	/// character during the ride.
	/// </summary>
	public void UpdateRigidBody(IRigidBodyCharacterUpdateContext context) {
		context.CharacterRigidBody.isKinematic = true;
		context.CharacterRigidBody.useGravity = false;
		context.CharacterRigidBody.velocity = Vector3.zero;
		context.CharacterRigidBody.angularVelocity = Vector3.zero;
		context.CharacterRigidBody.constraints = RigidbodyConstraints.FreezeRotation;

		Vector3 nextPosition = context.CharacterRigidBody.transform.position;

		// Forward motion from D-pad y is applied only while rising or falling, not during the
		// grab.
		if (balloonState.rising || balloonState.falling) {
			nextPosition += context.CharacterRigidBody.transform.forward * context.InputState.DPadInput.Value.y * horizontalSpeed * Time.deltaTime;
		}

		// Places the character on a sphere of radius EarthSize + height, e.g. EarthSize 100 and
		// height 6 put it 106 units from the origin.
		nextPosition = nextPosition.normalized * (sharedProperties.EarthSize + balloonState.height);

		context.CharacterRigidBody.transform.position = nextPosition;

		context.CharacterRigidBody.transform.rotation = context.TargetTransform.rotation;
	}

	/// <summary>
	/// Enables the button on every call; presses count only after allowPop is set, and the method
	/// always returns false.
	/// </summary>
	public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
		buttonInput.Enabled = allowPop;

		if (allowPop && buttonInput.WasPressedThisFrame) {
			popRequest = true;
		}

		return false;
	}

	public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context) {
		if (balloonState.popped) {
			return ActionButtonIcon.None;
		}

		return ActionButtonIcon.Pop;
	}

	public float UpdateCharacterSurfaceOffset(ICharacterUpdateContext context) {
		return 0;
	}

	public float CameraFOVUpdater(ICharacterUpdateContext context) {
		// Extra field of view grows with height, from 0 up to fieldOfViewExand at full height.
		return cameraFOVController.GetValue(balloonState.heightPercent) * balloonParameters.fieldOfViewExand;
	}

	public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context) {
		// D-pad y sets a target tilt angle in degrees; the current angle eases toward it at a rate
		// of 4 * deltaTime and snaps to it once within 0.001.
		float lookAt = -context.InputState.DPadInput.Value.y * lookAroundCameraHeightChange;
		// When we change the look angle, we want to lerp back to zero pretty quickly.
		if (Mathf.Abs(currentLookAngle - lookAt) <= 0.001f) {
			currentLookAngle = lookAt;
		} else {
			currentLookAngle = Mathf.Lerp(currentLookAngle, lookAt, Time.deltaTime * 4);
		}

		// The offset amount is how much we will be raising the camera
		Vector3 weirdOffset = Vector3.up * cameraHeightController.GetValue(balloonState.heightPercent) * balloonParameters.additionalCameraHeight;
		// Turns the raised offset, expressed in the default camera's local space, into a world
		// position.
		Vector3 defaultOffsetLocal = context.CameraDefaultTransform.TransformPoint(weirdOffset);

		// cameraDefaultLocal is the position of the camera in the default with the vertical offset,
		// but as a vector local to the player
		Vector3 cameraDefaultLocal = context.CameraLookAtTransform.worldToLocalMatrix.MultiplyPoint(defaultOffsetLocal);
		// Rotates about the look-at transform's local x axis by the current angle, then converts
		// the result back to world space and into the default camera's local space, which is the
		// value returned.
		Vector3 rotatedLocal = Quaternion.AngleAxis(currentLookAngle, Vector3.right) * cameraDefaultLocal;
		Vector3 rotatedWorld = context.CameraLookAtTransform.TransformPoint(rotatedLocal);
		Vector3 rotatedCameraLocal = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint(rotatedWorld);

		return rotatedCameraLocal;
	}
}
