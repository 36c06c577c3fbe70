/*
 * When triggered, this component either asks for a lock-on toward the nearest lock target and
 * waits for the LockOnComplete event sent by this same object, or starts the entry coroutine at
 * once. The coroutine registers this component with the input stack under five updater interfaces
 * and disables the building collider. Each tick it lerps a target position from the character's
 * start toward the selected end transform and shrinks the character's scale along an easing curve.
 * Once air time passes loadStartPercent, it requests a level load or enters a photosphere. When
 * JumpDetails reports the jump done, it marks the building entered and unregisters;
 * ExitingPhotosphere later restores the collider and gravity.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;

public class BuildingEnterHandler : MonoBehaviour, ITriggerReceiver, ICharacterHeightUpdater, IInputStateUpdater, ICharacterHeightOffsetBlendUpdater, ITargetPositionUpdater, IRigidBodyUpdater {

	public Transform lockOnTransform;
	public Transform endTransform;
	public string photosphereToLoad;
	public float loadStartPercent = 0.0f;

	/// <summary>
	/// Reset at the start of each entry, so the load request fires at most once per entry even
	/// though its check runs every tick.
	/// </summary>
	private bool firedLoad = false;
	
	public bool useClosestTarget;
	public Transform[] additionalLockTargets;
	public Transform[] additionalEndTransforms;
	
	/// <summary>
	/// EnterCoroutine reads selectedEndTransform as the jump destination; it is picked by
	/// SetSelectedTransforms, or copied straight from endTransform when there is no
	/// lockOnTransform.
	/// </summary>
	public Transform selectedLockOnTransform;
	public Transform selectedEndTransform;
	
	public Collider buildingCollider;
	
	public bool fireOverrideLevelStateEvent;
	
	/// <summary>
	/// Becomes true only when the entry coroutine finishes, so the exit handler restores collider
	/// and gravity only after an entry through this object.
	/// </summary>
	private bool entered;
	
	private ICharacterUpdateContext context;
	private JumpDetails jumpDetails;
	
	public UpdateMode updateMode;
	
	/// <summary>
	/// Cached so that RigidBody mode does not allocate a new wait object on every tick of the
	/// coroutine.
	/// </summary>
	private WaitForFixedUpdate waitForNextUpdate = new WaitForFixedUpdate();
	
	private Vector3 targetPosition = Vector3.zero;
	
	/// <summary>
	/// Jump height in local units. The coroutine multiplies it by the character's local-to-world
	/// scale when a rigidbody exists, while UpdateCharacterHeight uses it unscaled.
	/// </summary>
	public float maxLocalHeight = 4.0f;
	
	public string levelToLoad = GameState.PhotosphereLevel;
	
	/// <summary>
	/// Multiplier on the starting x scale: with a start scale of 1, the default 0.2 shrinks the
	/// character to 0.2 by the end of the jump.
	/// </summary>
	public float endScalePercent = 0.2f;
	
	public EasingType scaleEaseType = EasingType.Back;
	public EasingDirection scaleEaseDir = EasingDirection.In;
	
	public bool jump = true;
	
	void Start() {
		context = GlobalInterfaces.Instance.CharacterUpdateContext;
	}
	
	void OnEnable() {
		CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;
		CustomEvents.ExitingPhotosphere += CustomEvents_ExitingPhotosphere;
	}

	void OnDisable() {
		CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;
		CustomEvents.ExitingPhotosphere -= CustomEvents_ExitingPhotosphere;
	}
	
	// After exiting Photosphere, restore collider, gravity.
	void CustomEvents_ExitingPhotosphere ()
	{
		if (entered)
		{
			if (buildingCollider)
			{
				buildingCollider.enabled = true;
			}
			Rigidbody rigidbody = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext.CharacterRigidBody;
			rigidbody.useGravity = true;
			entered = false;
		}
	}
	
	/// <summary>
	/// Starts from the primary lock/end pair. With useClosestTarget set, it replaces that pair with
	/// any additional lock target strictly closer to position, so on ties the earlier one is kept.
	/// The end transform is taken from additionalEndTransforms at the same index, falling back to
	/// endTransform when that array is shorter. Example: primary 10 units away, target 0 at 6,
	/// target 1 at 8 gives target 0 and its end transform.
	/// </summary>
	void SetSelectedTransforms(Vector3 position) {
		selectedLockOnTransform = lockOnTransform;
		selectedEndTransform = endTransform;
		if (!useClosestTarget) {
			return;
		}
		float shortestDistance = Vector3.Distance(selectedLockOnTransform.position, position);
		for (int i = 0; i < additionalLockTargets.Length; ++i) {
			Transform target = additionalLockTargets[i];
			float distance = Vector3.Distance(target.position, position);
			if (distance < shortestDistance) {
				shortestDistance = distance;
				selectedLockOnTransform = target;
				if (additionalEndTransforms.Length > i) {
					selectedEndTransform = additionalEndTransforms[i];
				} else {
					selectedEndTransform = endTransform;
				}
			}
		}
	}
	
	/// <summary>
	/// In RigidBody mode the coroutine resumes after each physics step, matching its direct writes
	/// to body.position; yielding null resumes it on the next frame.
	/// </summary>
	YieldInstruction YieldInstruction {
		get {
			return updateMode == UpdateMode.RigidBody ? waitForNextUpdate : null;
		}
	}
	
	IEnumerator EnterCoroutine(IRigidBodyCharacterUpdateContext context, IInputStack inputStack, [Optional, DefaultParameterValue(0.1f)] float endScale, [Optional, DefaultParameterValue(EasingType.Back)] EasingType scaleEaseType, [Optional, DefaultParameterValue(EasingDirection.In)] EasingDirection scaleEaseDir) {
		// Each of these five registrations is paired with a StopHandling call at the end of the
		// coroutine, and the two sets must stay in step.
		inputStack.StartHandling((IInputStateUpdater)this);
		inputStack.StartHandling((ITargetPositionUpdater)this);
		inputStack.StartHandling((ICharacterHeightUpdater)this);
		inputStack.StartHandling((ICharacterHeightOffsetBlendUpdater)this);
		inputStack.StartHandling((IRigidBodyUpdater)this);
		
		firedLoad = false;
	
		// Disable collider of "building"
		if (buildingCollider != null)
		{
			buildingCollider.enabled = false;
		}
		
		if (jump)  {
		
			context.CharacterAnimator.SetTrigger("Jumping");
			
			if(Debug.isDebugBuild)
				Debug.Log ("[BuildingEnter] JUMP!");
		}
		
		// The start point is the target transform's position, and it is also the position passed
		// on when entering a photosphere.
		var startPosition = context.TargetTransform.position;
		var endPosition = selectedEndTransform.position;
		
		targetPosition = startPosition;
		
		// Only the x component is read, and every axis is then written with the same value, so the
		// scale becomes uniform.
		var startingScale = context.CharacterTransform.localScale.x;
		var endingScale = startingScale * endScale;
		
		jumpDetails = new JumpDetails();
		Rigidbody body = null;
		if (GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext != null) {
			body = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext.CharacterRigidBody;
		}
		
		// Example: maxLocalHeight 4 with a local-to-world scale of 0.5 gives 2 world units when
		// heightPercent is 1.
		var maxJumpHeight = maxLocalHeight;
		if (body != null) 
		{ 
			maxJumpHeight = maxLocalHeight * Utils.GetLocalToWorldScale(GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform);
		}
		
		// JumpDetails.Update returns true once the jump has ended. Until then, position moves
		// linearly with airTimeNormalized, while scale follows the eased curve.
		while (!jumpDetails.Update(Time.time)) {
		
			targetPosition = Vector3.Lerp(startPosition, endPosition, jumpDetails.airTimeNormalized);
			
			var eased = Easing.Ease(jumpDetails.airTimeNormalized, scaleEaseDir, scaleEaseType);
			
			var currentScale = Mathf.Lerp(startingScale, endingScale, eased);
			
			context.CharacterTransform.localScale = (Vector3.one * currentScale);
			
			// Load the indoor scene at a given point if required
			if (!string.IsNullOrEmpty(levelToLoad) || !string.IsNullOrEmpty(photosphereToLoad))
			{
				// With loadStartPercent 0.5, this fires on the first tick whose air time reaches
				// half; firedLoad then blocks further requests.
				if (!firedLoad && loadStartPercent <= jumpDetails.airTimeNormalized) 
				{
					firedLoad = true;
					
					GameState.Instance.photosphereToLoad = photosphereToLoad;
					
					// If targeting a level, load it. 
					// Skybox or Globe levels will use this to load a photosphere, e.g.
					if (!string.IsNullOrEmpty(levelToLoad) && levelToLoad != GameState.PhotosphereLevel) 
					{
						// Used only when a level other than the photosphere level is named. The
						// load is requested while the jump is still playing.
						CustomEvents.FireLevelLoadRequest(levelToLoad, true, false, 0f);
					}
					
					// If targteting a photosphere, load it.
					// Happens when rel'ing back into a photosphere from indoors
					else 
					{
						// Reached when no level is named or the level is the photosphere level. It
						// uses the first PhotosphereController found in the scene.
						UnityEngine.Object.FindObjectOfType<PhotosphereController>().Enter(photosphereToLoad, startPosition);
					
					}
				}
			}
			
			if (body != null) {
				// Gravity is switched off on every tick. With jump set, the body is placed above
				// the lerped target along its own up direction, so the arc follows the character's
				// orientation.
				body.useGravity = false;
				Debug.DrawLine(body.position, endPosition, Color.yellow);
				if (jump)
					body.position = targetPosition + jumpDetails.heightPercent*maxJumpHeight*body.transform.up;
				yield return YieldInstruction;
			} else {
				yield return YieldInstruction;
			}
			
			
		}
		// Marked entered before unregistering, so a later ExitingPhotosphere event will undo the
		// collider and gravity changes.
		entered = true;
		inputStack.StopHandling((IInputStateUpdater)this);
		inputStack.StopHandling((ITargetPositionUpdater)this);
		inputStack.StopHandling((ICharacterHeightUpdater)this);
		inputStack.StopHandling((ICharacterHeightOffsetBlendUpdater)this);
		inputStack.StopHandling((IRigidBodyUpdater)this);
	}
	
	/// <summary>
	/// Reacts only to lock-ons this object requested in ReceiveTrigger. The recorded orientation is
	/// the character's rotation turned 180 degrees about its up axis, so it faces back the way it
	/// came; the state is sent only when fireOverrideLevelStateEvent is set.
	/// </summary>
	void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget){
		if (source == gameObject) {
		
			// save level state
			var context = GlobalInterfaces.Instance.CharacterUpdateContext;
			LevelState levelState = new LevelState();
			levelState.onBinoculars = false;
			var chararacterRotation = context.CharacterAnimator.transform.rotation;
			var targetRotation = Quaternion.AngleAxis(180, context.CharacterAnimator.transform.up) * chararacterRotation;
			levelState.targetOrientation = targetRotation;
			
			levelState.targetPosition = context.CharacterAnimator.transform.position;
			
			if (fireOverrideLevelStateEvent){
				CustomEvents.FireOverrideStoreLevelState(levelState);
			}
			
			StartCoroutine(EnterCoroutine(GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext, GlobalInterfaces.Instance.InputStack, endScalePercent, scaleEaseType, scaleEaseDir));
		}
	}
	
	/// <summary>
	/// With a lockOnTransform, entry waits for the lock-on to complete; without one, the jump
	/// starts immediately toward endTransform.
	/// </summary>
	public void ReceiveTrigger (ITriggerContext context) {
		if (lockOnTransform != null) {
			SetSelectedTransforms(this.context.CharacterTransform.position);
			CustomEvents.FireLockOn(gameObject, new LockTarget(selectedLockOnTransform, true, true, null, false, true));
		} else {
			selectedEndTransform = endTransform;
			StartCoroutine(EnterCoroutine(GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext, GlobalInterfaces.Instance.InputStack, endScalePercent, scaleEaseType, scaleEaseDir));
		}
	}
	
	/// <summary>
	/// Returns the offset from the current target transform to targetPosition, not an absolute
	/// position.
	/// </summary>
	public Vector3 UpdateTargetPosition (ITargetTransformContext context) {
		var delta = targetPosition - context.TargetTransform.position;
		return delta;
	}
	
	/// <summary>
	/// Stays zero before the first entry creates jumpDetails, and also whenever jump is off.
	/// </summary>
	public Vector3 UpdateCharacterHeight (ICharacterUpdateContext context) {
		if (jumpDetails != null && jump) {
			return (Vector3.up * jumpDetails.heightPercent * maxLocalHeight);
		} else {
			return Vector3.zero;
		}
	}
	
	/// <summary>
	/// A blend of 1 applies the full height offset while this component is registered.
	/// </summary>
	public float UpdateCharacterHeightOffsetBlend (ICharacterUpdateContext context) {
		return 1f;
	}
	
	/// <summary>
	/// Disables action, back, D-pad and background drag input while the entry runs.
	/// </summary>
	public void UpdateInputState (IInputStateContext context) {
		context.InputState.ActionButtonInput.Enabled = false;
		context.InputState.BackButtonInput.Enabled = false;
		context.InputState.DPadInput.Enabled = false;
		context.InputState.BackgroundDrag.Enabled = false;
	}
	
	public void UpdateRigidBody (IRigidBodyCharacterUpdateContext context) {
		// We don't need to set any variables on the rigid body here.
	}
}
