 /*
  * Routes every character, camera and input query to whichever handler currently owns that role,
  * keeping one list per role with the newest handler at index 0. Handlers are added with
  * StartHandling or, for an object filling several roles at once, PushMultiUpdater, and removed
  * with StopHandling or PopMultiUpdater. Most queries ask only the top handler and fall back to a
  * neutral value when the list is empty; character height sums all handlers, and area surface type
  * calls all of them. The class implements every role interface itself, so callers treat the whole
  * stack as one handler per role.
  */
 using System;
 using System.Collections.Generic;
 using UnityEngine;
 using UnityEngine.UI;
 
 public class StackInputHandler : IInputStateUpdater, ITargetOrientationUpdater, ITargetPositionUpdater, ITargetHeightHandler, IActionButtonHandler, IDPadHandler, ISecondaryActionButtonHandler, IBackButtonHandler, ICameraGoalUpdater, ICameraGoalSeeker, ICameraParametersUpdater, ICarryingStateUpdater, IJumpingStateUpdater, IMoveModeUpdater, ICameraOffsetUpdater, ICameraMinHeightUpdater, ILookAtOffsetUpdater, ICameraFOVUpdater, ICharacterPositionUpdater, ICharacterOrientationUpdater, ICharacterSurfaceOffsetUpdater, ICharacterHeightUpdater, ICharacterHeightOffsetBlendUpdater, ICharacterScaleUpdater, ICharacterRollPitchYaw, IAreaSurfaceTypeUpdater, IRigidBodyUpdater, IDpadFilter, IInputStack {
 
 	/// <summary>
 	/// Holds the last answer from the top action-button handler, and is true when none is
 	/// registered. StartHandling(IActionButtonHandler) checks it before a new handler takes over.
 	/// Change it through CanTakeOverActionButton so the change event fires.
 	/// </summary>
 	private bool canTakeOverActionButton = true;
 	
 	/// <summary>
 	/// Records multi-updaters in push order, newest first, alongside the per-role lists they were
 	/// split into.
 	/// </summary>
 	private List<IMultiUpdater> multiUpdaterStack = new List<IMultiUpdater>();
 		
 	/// <summary>
 	/// Each list below is used as a stack: Insert(0) pushes, index 0 is the active handler, and
 	/// Remove takes out the first matching entry wherever it sits, so a handler buried under others
 	/// can leave without disturbing the top.
 	/// </summary>
 	private List<IInputStateUpdater> inputStateStack = new List<IInputStateUpdater>();
 	/// <summary>
 	/// Public, unlike most of the lists, so outside code can read or change it directly without
 	/// going through StartHandling or StopHandling.
 	/// </summary>
 	public List<ITargetPositionUpdater> targetPositionStack = new List<ITargetPositionUpdater>();
 	private List<ITargetOrientationUpdater> targetOrientationStack = new List<ITargetOrientationUpdater>();
 	private List<ITargetHeightHandler> targetHeightStack = new List<ITargetHeightHandler>();
 	private List<IActionButtonHandler> actionButtonStack = new List<IActionButtonHandler>();
 	
 	/// <summary>
 	/// Public like targetPositionStack, as is characterOrientationStack below.
 	/// </summary>
 	public List<ICharacterPositionUpdater> characterPositionStack = new List<ICharacterPositionUpdater>();
 	public List<ICharacterOrientationUpdater> characterOrientationStack = new List<ICharacterOrientationUpdater>();
 	private List<ICharacterSurfaceOffsetUpdater> characterSurfaceOffsetStack = new List<ICharacterSurfaceOffsetUpdater>();
 	private List<ICharacterHeightUpdater> characterHeightStack = new List<ICharacterHeightUpdater>();
 	private List<ICharacterHeightOffsetBlendUpdater> characterHeightOffsetBlendStack = new List<ICharacterHeightOffsetBlendUpdater>();
 	private List<ICharacterScaleUpdater> characterScaleStack = new List<ICharacterScaleUpdater>();
 	private List<ICharacterRollPitchYaw> characterRollPitchYawStack = new List<ICharacterRollPitchYaw>();
 	
 	private List<ICameraOffsetUpdater> cameraOffsetStack = new List<ICameraOffsetUpdater>();
 	private List<ICameraMinHeightUpdater> cameraMinHeightStack = new List<ICameraMinHeightUpdater>();
 	private List<ILookAtOffsetUpdater> lookAtOffsetStack = new List<ILookAtOffsetUpdater>();
 	private List<ICameraFOVUpdater> cameraFOVStack = new List<ICameraFOVUpdater>();
 	private List<ICameraGoalUpdater> cameraGoalUpdaterStack = new List<ICameraGoalUpdater>();
 	private List<ICameraGoalSeeker> cameraGoalSeekerStack = new List<ICameraGoalSeeker>();
 	private List<ICameraParametersUpdater> cameraParametersStack = new List<ICameraParametersUpdater>();
 
 	private List<IAreaSurfaceTypeUpdater> areaSurfaceTypeStack = new List<IAreaSurfaceTypeUpdater>();
 	
 	private List<IRigidBodyUpdater> rigidBodyStack = new List<IRigidBodyUpdater>();
 	
 	private List<IDPadHandler> dpadStack = new List<IDPadHandler>();
 	private List<ISecondaryActionButtonHandler> saStack = new List<ISecondaryActionButtonHandler>();
 	private List<IBackButtonHandler> backStack = new List<IBackButtonHandler>();
 	
 	private List<ICarryingStateUpdater> carryingStack = new List<ICarryingStateUpdater>();
 	
 	private List<IJumpingStateUpdater> jumpingStack = new List<IJumpingStateUpdater>();
 	
 	private List<IMoveModeUpdater> moveModeStack = new List<IMoveModeUpdater>();
 	
 	/// <summary>
 	/// UpdateDpadInput applies only dpadFilters[0]; filters lower in the list do not chain.
 	/// </summary>
 	private List<IDpadFilter> dpadFilters = new List<IDpadFilter>();
 	
 	/// <summary>
 	/// Registers one object under each of the thirteen roles cast below that it implements, each at
 	/// index 0, then records it in multiUpdaterStack. Roles not cast here, such as scale, field of
 	/// view, camera parameters, d-pad or jumping, must be added with StartHandling. Unlike
 	/// StartHandling(IActionButtonHandler), this does not check canTakeOverActionButton.
 	/// </summary>
 	public void PushMultiUpdater(IMultiUpdater updater) {
 		IInputStateUpdater inputState = updater as IInputStateUpdater;
 		ITargetPositionUpdater targetPos = updater as ITargetPositionUpdater;
 		ITargetOrientationUpdater targetOrient = updater as ITargetOrientationUpdater;
 		IActionButtonHandler actionButton = updater as IActionButtonHandler;
 		ITargetHeightHandler targetHeight = updater as ITargetHeightHandler;			
 		ICharacterPositionUpdater charPos = updater as ICharacterPositionUpdater;
 		ICharacterOrientationUpdater charOrient = updater as ICharacterOrientationUpdater;
 		ICharacterSurfaceOffsetUpdater charOffset = updater as ICharacterSurfaceOffsetUpdater;
 		ICharacterHeightUpdater charHeight = updater as ICharacterHeightUpdater;
 		ICameraOffsetUpdater camOffset = updater as ICameraOffsetUpdater;
 		ICameraMinHeightUpdater camMinHeight = updater as ICameraMinHeightUpdater;
 		ICameraGoalUpdater camGoal = updater as ICameraGoalUpdater;
 		ICameraGoalSeeker camSeek = updater as ICameraGoalSeeker;			
 
         // Each as-cast yields null when the role is not implemented, so that list is left alone.
         // Pushing the same object twice puts it in each list twice, and each later pop removes
         // only one copy.
         if (inputState != null) {
 			inputStateStack.Insert(0,inputState);
 		}
 		if (targetPos != null) {
 			targetPositionStack.Insert(0,targetPos);
 		}
 		if (targetOrient != null) {
 			targetOrientationStack.Insert(0,targetOrient);
 		}
 		if (actionButton != null) {
 			actionButtonStack.Insert(0,actionButton);
 		}
 		if (targetHeight != null) {
 			targetHeightStack.Insert(0,targetHeight);
 		}
 		if (charPos != null) {
 			characterPositionStack.Insert(0,charPos);
 		}
 		if (charOrient != null) {
 			characterOrientationStack.Insert(0,charOrient);
 		}
 		if (charHeight != null) {
 			characterHeightStack.Insert(0,charHeight);
 		}
 		if (charOffset != null) {
 			characterSurfaceOffsetStack.Insert(0,charOffset);
 		}	
 		if (camOffset != null) {
 			cameraOffsetStack.Insert(0,camOffset);
 		}
 		if (camMinHeight != null) {
 			cameraMinHeightStack.Insert(0,camMinHeight);
 		}
 		if (camGoal != null) {
 			cameraGoalUpdaterStack.Insert(0,camGoal);
 		}
 		if (camSeek != null) {
 			cameraGoalSeekerStack.Insert(0,camSeek);
 		}
 		multiUpdaterStack.Insert(0,updater);
 	}
 	/// <summary>
 	/// Mirror of PushMultiUpdater for the same thirteen roles. Removal works wherever the object
 	/// sits in each list and does nothing for a list it is not in.
 	/// </summary>
 	public void PopMultiUpdater(IMultiUpdater updater) {
 		IInputStateUpdater inputState = updater as IInputStateUpdater;
 		ITargetPositionUpdater targetPos = updater as ITargetPositionUpdater;
 		ITargetOrientationUpdater targetOrient = updater as ITargetOrientationUpdater;
 		IActionButtonHandler actionButton = updater as IActionButtonHandler;
 		ITargetHeightHandler targetHeight = updater as ITargetHeightHandler;		
 		
 		ICharacterPositionUpdater charPos = updater as ICharacterPositionUpdater;
 		ICharacterOrientationUpdater charOrient = updater as ICharacterOrientationUpdater;
 		ICharacterSurfaceOffsetUpdater charOffset = updater as ICharacterSurfaceOffsetUpdater;
 		ICharacterHeightUpdater charHeight = updater as ICharacterHeightUpdater;
 		
 		ICameraOffsetUpdater camOffset = updater as ICameraOffsetUpdater;
 		ICameraMinHeightUpdater camMinHeight = updater as ICameraMinHeightUpdater;		
 		ICameraGoalUpdater camGoal = updater as ICameraGoalUpdater;
 		ICameraGoalSeeker camSeek = updater as ICameraGoalSeeker;
 		
 		if (inputState != null) {
 			inputStateStack.Remove(inputState);
 		}
 		if (targetPos != null) {
 			targetPositionStack.Remove(targetPos);
 		}
 		if (targetOrient != null) {
 			targetOrientationStack.Remove(targetOrient);
 		}
 		if (actionButton != null) {
 			actionButtonStack.Remove(actionButton);
 		}
 		if (targetHeight != null) {
 			targetHeightStack.Remove(targetHeight);
 		}
 		if (charPos != null) {
 			characterPositionStack.Remove(charPos);
 		}
 		if (charOrient != null) {
 			characterOrientationStack.Remove(charOrient);
 		}
 		if (charOffset != null) {
 			characterSurfaceOffsetStack.Remove(charOffset);
 		}
 		if (charHeight != null) {
 			characterHeightStack.Remove(charHeight);
 		}
 		if (camOffset != null) {
 			cameraOffsetStack.Remove(camOffset);
 		}
 		if (camMinHeight != null) {
 			cameraMinHeightStack.Remove(camMinHeight);
 		}
 		if (camGoal != null) {
 			cameraGoalUpdaterStack.Remove(camGoal);
 		}
 		if (camSeek != null) {
 			cameraGoalSeekerStack.Remove(camSeek);
 		}		
 		multiUpdaterStack.Remove(updater);
 	}
 	
 	 
	
	/// <summary>
	/// Only the top input-state updater runs; lower ones are not called at all.
	/// </summary>
	public void UpdateInputState(IInputStateContext context)
	{
		if (inputStateStack.Count > 0) {
			inputStateStack[0].UpdateInputState(context);
		}
	}

	/// <summary>
	/// Falls back to Quaternion.identity, no rotation, when empty.
	/// </summary>
	public Quaternion UpdateTargetOrientation(ITargetTransformContext context)
	{
		if (targetOrientationStack.Count > 0) {
			return targetOrientationStack[0].UpdateTargetOrientation(context);
		} else {
			return Quaternion.identity;
		}
	}

	/// <summary>
	/// An empty stack yields Vector3.zero.
	/// </summary>
	public Vector3 UpdateTargetPosition(ITargetTransformContext context)
	{
		if (targetPositionStack.Count > 0) {
			return targetPositionStack[0].UpdateTargetPosition(context);
		} else {
			return Vector3.zero;
		}
	}

    /// <summary>
    /// Hands the press to the top handler and stores its boolean as CanTakeOverActionButton, so
    /// that handler decides whether the next StartHandling(IActionButtonHandler) is allowed. With
    /// no handler the flag is reset to true. Setting through the property fires the change event
    /// only when the value actually flips.
    /// </summary>
    public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
    {
        if (actionButtonStack.Count > 0)
        {
            CanTakeOverActionButton = actionButtonStack[0].HandleActionButton(context, buttonInput);
            return CanTakeOverActionButton;
        } else
        {
            CanTakeOverActionButton = true;
            return CanTakeOverActionButton;
        }       
    }

    /// <summary>
    /// An empty stack shows ActionButtonIcon.DefaultAction.
    /// </summary>
    public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
    {
        if (actionButtonStack.Count > 0)
        {
            return actionButtonStack[0].UpdateActionButtonIcon(context);
        } else
        {
            return ActionButtonIcon.DefaultAction;
        }
    }
			
	/// <summary>
	/// Target height defaults to Vector3.zero, like target position.
	/// </summary>
	public Vector3 UpdateTargetHeight(ITargetTransformContext context) 
	{
		if (targetHeightStack.Count > 0) {
			return targetHeightStack[0].UpdateTargetHeight(context);
		} else {
			return Vector3.zero;
		}
	}



	/// <summary>
	/// An empty stack yields Vector3.zero here and Quaternion.identity for orientation below.
	/// </summary>
	public Vector3 UpdateCharacterPosition(ICharacterUpdateContext context)
	{
		if (characterPositionStack.Count > 0) {
			return characterPositionStack[0].UpdateCharacterPosition(context);
		} else {
			return Vector3.zero;
		}
	}

	public Quaternion UpdateCharacterOrientation(ICharacterUpdateContext context)
	{
		if (characterOrientationStack.Count > 0) {
			return characterOrientationStack[0].UpdateCharacterOrientation(context);
		} else {
			return Quaternion.identity;
		}
	}

	/// <summary>
	/// Unlike the other queries, this adds up every registered height: with updaters returning
	/// (0,1,0) and (0,0.5,0) the result is (0,1.5,0). A single updater is returned directly, giving
	/// the same value without the copy below.
	/// </summary>
	public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context)
	{
		if (characterHeightStack.Count == 0) {
			return Vector3.zero;
		} else if (characterHeightStack.Count == 1) {
			return characterHeightStack[0].UpdateCharacterHeight(context);
		} else {
			Vector3 height = Vector3.zero;
			foreach(ICharacterHeightUpdater updater in characterHeightStack.ToArray()) { // iterate copy in case stack is modified during update
				height = height + updater.UpdateCharacterHeight(context);
			}
			return height;
		}		
	}


	public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context)
	{
	 	if (cameraOffsetStack.Count > 0) {
			return cameraOffsetStack[0].CameraOffsetUpdater(context);
		} else {
			return Vector3.zero;
		} 
	}

	public Vector3 UpdateCameraMinHeight(ICharacterUpdateContext context)
	{
	 	if (cameraMinHeightStack.Count > 0) {
			return cameraMinHeightStack[0].UpdateCameraMinHeight(context);
		} else {
			return Vector3.zero;
		} 
	}

	/// <summary>
	/// lookAtOffsetStack is filled only by StartHandling, since PushMultiUpdater does not cast to
	/// ILookAtOffsetUpdater.
	/// </summary>
	public Vector3 LookAtOffsetUpdater(ICharacterUpdateContext context)
	{
		if (lookAtOffsetStack.Count > 0) {
			return lookAtOffsetStack[0].LookAtOffsetUpdater(context);
		} else {
			return Vector3.zero;
		} 
	}

	/// <summary>
	/// Returns 0 with nothing registered, rather than a default field of view angle.
	/// </summary>
	public float CameraFOVUpdater(ICharacterUpdateContext context)
	{
		if (cameraFOVStack.Count > 0) {
			return cameraFOVStack[0].CameraFOVUpdater(context);			
		} else {
			return 0;
		}
	}

	/// <summary>
	/// An empty stack gives a surface offset of 0.
	/// </summary>
	public float UpdateCharacterSurfaceOffset(ICharacterUpdateContext context)
	{
		if (characterSurfaceOffsetStack.Count > 0) {
			return characterSurfaceOffsetStack[0].UpdateCharacterSurfaceOffset(context);
		} else {
			return 0;
		}
	}
	
	public float UpdateCharacterHeightOffsetBlend(ICharacterUpdateContext context)
	{
		if (characterHeightOffsetBlendStack.Count > 0) {
			return characterHeightOffsetBlendStack[0].UpdateCharacterHeightOffsetBlend(context);
		} else {
			return 0;
		}
	}
	
	/// <summary>
	/// Defaults to 1, the neutral value for a scale, unlike the 0 used by the other float queries.
	/// </summary>
	public float UpdateCharacterScale(ICharacterUpdateContext context)
	{
		if (characterScaleStack.Count > 0) {
			return characterScaleStack[0].UpdateCharacterScale(context);
		} else {
			return 1f;
		}
	}

	/// <summary>
	/// Calls every registered updater, top first, not just index 0. It returns nothing, so any
	/// effect comes from the updaters themselves.
	/// </summary>
	public void UpdateAreaSurfaceType(ICharacterUpdateContext context)
	{
		for (int i = 0; i < areaSurfaceTypeStack.Count; i++) {
			areaSurfaceTypeStack[i].UpdateAreaSurfaceType(context);
		}
	}
	
	/// <summary>
	/// An empty stack gives zero roll, pitch and yaw.
	/// </summary>
	public Vector3 UpdateCharacterRollPitchYaw(ICharacterUpdateContext context)
	{
		if (characterRollPitchYawStack.Count > 0) {
			return characterRollPitchYawStack[0].UpdateCharacterRollPitchYaw(context);
		} else {
			return Vector3.zero;
		}
	}
	
	/// <summary>
	/// The setter compares before assigning, so CustomEvents.FireCanTakeOverActionButtonChanged
	/// runs once per change, not on every HandleActionButton call that repeats the same value.
	/// </summary>
	public bool CanTakeOverActionButton {
		get {
			return canTakeOverActionButton;
		}
		set {
			if (canTakeOverActionButton != value) {
				canTakeOverActionButton = value;
				CustomEvents.FireCanTakeOverActionButtonChanged(value);
			}
		}
	}
	/// <summary>
	/// Returns null when no goal updater is registered.
	/// </summary>
	public Transform UpdateCameraGoal(ICharacterUpdateContext context) {
		if (cameraGoalUpdaterStack.Count > 0) {
			return cameraGoalUpdaterStack[0].UpdateCameraGoal(context);
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// The top seeker moves the camera and reports through its return value whether it reached the
	/// goal. With none registered, the camera snaps onto the goal and true is returned at once.
	/// goal and camera must be non-null on that path, since their transforms are read and written.
	/// </summary>
	public bool SeekCameraGoal(ICharacterUpdateContext context, Transform goal, Transform camera) {
		if (cameraGoalSeekerStack.Count > 0) {
			return cameraGoalSeekerStack[0].SeekCameraGoal(context, goal, camera);
		} else {
			camera.position = goal.position;
			camera.rotation = goal.rotation;
			return true;
		}
	}
	
	/// <summary>
	/// The parameters are handed to the top updater only; with none registered, nothing is called.
	/// </summary>
	public void UpdateCameraParameters(ICharacterUpdateContext context, CameraParameters parameters)
	{
		if (cameraParametersStack.Count > 0) {
			cameraParametersStack[0].UpdateCameraParameters(context, parameters);
		}
	}
	/// <summary>
	/// The rigid-body, d-pad, secondary-action and back-button queries below follow the same rule:
	/// only the top handler is called, and an empty list does nothing.
	/// </summary>
	public void UpdateRigidBody(IRigidBodyCharacterUpdateContext context) {
		if (rigidBodyStack.Count > 0) {
			rigidBodyStack[0].UpdateRigidBody(context);
		}
	}

	public void HandleDPadInput(ICharacterUpdateContext context, IVector2Input dpadInput) {
		if (dpadStack.Count > 0) {
			dpadStack[0].HandleDPadInput(context, dpadInput);
		}
	}
	
	public void HandleSecondaryActionButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
		if (saStack.Count > 0) {
			saStack[0].HandleSecondaryActionButton(context, buttonInput);
		}
	}
	public void HandleBackButton(ICharacterUpdateContext context, IButtonInput buttonInput) {
		if (backStack.Count > 0) {
			backStack[0].HandleBackButton(context, buttonInput);
		}
	}

	
	/// <summary>
	/// Carrying and jumping both default to false when no updater is registered.
	/// </summary>
	public bool UpdateCarryingState(ICharacterUpdateContext context) {
		if (carryingStack.Count > 0) {
			return carryingStack[0].UpdateCarryingState(context);
		} else {
			return false;
		}
	}

	public bool UpdateJumpingState(ICharacterUpdateContext context) {
		if (jumpingStack.Count > 0) {
			return jumpingStack[0].UpdateJumpingState(context);
		} else {
			return false;
		}
	}
	
	/// <summary>
	/// An empty stack yields MoveMode.Default.
	/// </summary>
	public MoveMode UpdateMoveMode(ICharacterUpdateContext context) {
		if (moveModeStack.Count > 0) {
			return moveModeStack[0].UpdateMoveMode(context);
		} else {
			return MoveMode.Default;
		}
	}

	/// <summary>
	/// Passes input through unchanged when no filter is registered; otherwise only the top filter's
	/// result is returned.
	/// </summary>
	public Vector2 UpdateDpadInput(Vector2 input) {
		if (dpadFilters.Count > 0) {
			return dpadFilters[0].UpdateDpadInput(input);
		} else {
			return input;
		}
	}
	
	// IInputStack implementation
	public void StartHandling(IInputStateUpdater updater) {
		// Each StartHandling overload pushes onto one role's list, making the updater the active
		// handler for that role until it is stopped or another is pushed on top. Overload
		// resolution picks the list from the argument's static type, so an object implementing
		// several roles must be cast to the wanted interface to register just one role.
		inputStateStack.Insert(0, updater);
	}
	public void StartHandling(ITargetPositionUpdater updater) {
		targetPositionStack.Insert(0, updater);
	}
	public void StartHandling(ITargetOrientationUpdater updater) {
		targetOrientationStack.Insert(0, updater);
	}
	public void StartHandling(ITargetHeightHandler updater) {
		targetHeightStack.Insert(0, updater);
	}
	/// <summary>
	/// Pushing while canTakeOverActionButton is false is logged as an error and, in a debug build,
	/// pauses the editor through Debug.Break, but the handler is still pushed.
	/// </summary>
	public void StartHandling(IActionButtonHandler updater) {
		if (canTakeOverActionButton == false) {
			Debug.LogError("Action button taken over when flag says it shouldn't be allowed to be taken over");
			if (Debug.isDebugBuild) {
				Debug.Break();
			}
		}
		actionButtonStack.Insert(0, updater);
	}
	public void StartHandling(ICharacterPositionUpdater updater) {
		characterPositionStack.Insert(0, updater);
	}
	public void StartHandling(ICharacterOrientationUpdater updater) {
		characterOrientationStack.Insert(0, updater);
	}
	public void StartHandling(ICharacterSurfaceOffsetUpdater updater) {
		characterSurfaceOffsetStack.Insert(0, updater);
	}
	public void StartHandling(ICharacterHeightUpdater updater) {
		characterHeightStack.Insert(0, updater);
	}
	public void StartHandling(ICharacterHeightOffsetBlendUpdater updater) {
		characterHeightOffsetBlendStack.Insert(0, updater);
	}
	public void StartHandling(ICharacterScaleUpdater updater) {
		characterScaleStack.Insert(0, updater);
	}
	public void StartHandling(ICharacterRollPitchYaw updater) {
		characterRollPitchYawStack.Insert(0, updater);
	}
	public void StartHandling(ICameraOffsetUpdater updater) {
		cameraOffsetStack.Insert(0, updater);
	}
	public void StartHandling(ICameraMinHeightUpdater updater) {
		cameraMinHeightStack.Insert(0, updater);
	}
	public void StartHandling(ILookAtOffsetUpdater updater) {
		lookAtOffsetStack.Insert(0, updater);
	}
	public void StartHandling(ICameraFOVUpdater updater) {
		cameraFOVStack.Insert(0, updater);
	}
	public void StartHandling(ICameraGoalUpdater updater) {
		cameraGoalUpdaterStack.Insert(0, updater);
	}
	public void StartHandling(ICameraGoalSeeker updater) {
		cameraGoalSeekerStack.Insert(0, updater);
	}
	public void StartHandling(ICameraParametersUpdater updater) {
		cameraParametersStack.Insert(0, updater);
	}
	public void StartHandling(IAreaSurfaceTypeUpdater updater) {
		areaSurfaceTypeStack.Insert(0, updater);
	}
	public void StartHandling(IRigidBodyUpdater updater) {
		rigidBodyStack.Insert(0, updater);
	}
	public void StartHandling(IDPadHandler updater) {
		dpadStack.Insert(0, updater);
	}
	public void StartHandling(ISecondaryActionButtonHandler updater) {
		saStack.Insert(0, updater);
	}
	public void StartHandling(IBackButtonHandler updater) {
		backStack.Insert(0, updater);
	}
	public void StartHandling(ICarryingStateUpdater updater) {
		carryingStack.Insert(0, updater);
	}
	public void StartHandling(IJumpingStateUpdater updater) {
		jumpingStack.Insert(0, updater);
	}
	public void StartHandling(IMoveModeUpdater updater) {
		moveModeStack.Insert(0, updater);
	}
	public void StartHandling(IDpadFilter updater) {
		dpadFilters.Insert(0, updater);
	}

	/// <summary>
	/// Each StopHandling overload removes the first matching entry from one role's list. If the
	/// updater is not there the call does nothing, and if it was the top entry the next one down
	/// becomes active.
	/// </summary>
	public void StopHandling(IInputStateUpdater updater) {
		inputStateStack.Remove(updater);
	}
	public void StopHandling(ITargetPositionUpdater updater) {
		targetPositionStack.Remove(updater);
	}
	public void StopHandling(ITargetOrientationUpdater updater) {
		targetOrientationStack.Remove(updater);
	}
	public void StopHandling(ITargetHeightHandler updater) {
		targetHeightStack.Remove(updater);
	}
	/// <summary>
	/// Removing an action-button handler does not reset canTakeOverActionButton; the flag changes
	/// only on the next HandleActionButton call.
	/// </summary>
	public void StopHandling(IActionButtonHandler updater) {
		actionButtonStack.Remove(updater);
	}
	public void StopHandling(ICharacterPositionUpdater updater) {
		characterPositionStack.Remove(updater);
	}
	public void StopHandling(ICharacterOrientationUpdater updater) {
		characterOrientationStack.Remove(updater);
	}
	public void StopHandling(ICharacterSurfaceOffsetUpdater updater) {
		characterSurfaceOffsetStack.Remove(updater);
	}
	public void StopHandling(ICharacterHeightUpdater updater) {
		characterHeightStack.Remove(updater);
	}
	public void StopHandling(ICharacterHeightOffsetBlendUpdater updater) {
		characterHeightOffsetBlendStack.Remove(updater);
	}
	public void StopHandling(ICharacterScaleUpdater updater) {
		characterScaleStack.Remove(updater);
	}
	public void StopHandling(ICharacterRollPitchYaw updater) {
		characterRollPitchYawStack.Remove(updater);
	}
	public void StopHandling(ICameraOffsetUpdater updater) {
		cameraOffsetStack.Remove(updater);
	}
	public void StopHandling(ICameraMinHeightUpdater updater) {
		cameraMinHeightStack.Remove(updater);
	}
	public void StopHandling(ILookAtOffsetUpdater updater) {
		lookAtOffsetStack.Remove(updater);
	}
	public void StopHandling(ICameraFOVUpdater updater) {
		cameraFOVStack.Remove(updater);
	}
	public void StopHandling(ICameraGoalUpdater updater) {
		cameraGoalUpdaterStack.Remove(updater);
	}
	public void StopHandling(ICameraGoalSeeker updater) {
		cameraGoalSeekerStack.Remove(updater);
	}
	public void StopHandling(ICameraParametersUpdater updater) {
		cameraParametersStack.Remove(updater);
	}
	public void StopHandling(IAreaSurfaceTypeUpdater updater) {
		areaSurfaceTypeStack.Remove(updater);
	}
	public void StopHandling(IRigidBodyUpdater updater) {
		rigidBodyStack.Remove(updater);
	}
	public void StopHandling(IDPadHandler updater) {
		dpadStack.Remove(updater);
	}
	public void StopHandling(ISecondaryActionButtonHandler updater) {
		saStack.Remove(updater);
	}
	public void StopHandling(IBackButtonHandler updater) {
		backStack.Remove(updater);
	}
	public void StopHandling(ICarryingStateUpdater updater) {
		carryingStack.Remove(updater);
	}
	public void StopHandling(IJumpingStateUpdater updater) {
		jumpingStack.Remove(updater);
	}
	public void StopHandling(IMoveModeUpdater updater) {
		moveModeStack.Remove(updater);
	}
	/// <summary>
	/// Removing the last filter makes UpdateDpadInput return its input unchanged.
	/// </summary>
	public void StopHandling(IDpadFilter updater) {
		dpadFilters.Remove(updater);
	}
 }
