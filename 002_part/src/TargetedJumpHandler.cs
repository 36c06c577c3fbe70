/*
 * Steers the character along a targeted jump. On TargetedJumpBegin it records the start position
 * and registers as position, input-state and scale updater on the input stack. It also triggers
 * "ScaleDown". JumpAirProgress feeds the normalized air time. Each position update interpolates
 * from start to target by that time and returns the raycast-adjusted delta. JumpEnd unregisters it
 * and fires TargetedJumpEnd. Event subscriptions follow OnEnable and OnDisable.
 */
#pragma warning disable 0067
using UnityEngine;

public class TargetedJumpHandler : MonoBehaviour, IInputStateUpdater, ITargetPositionUpdater, ICharacterScaleUpdater, IMultiUpdater
{
	public GameObject jumpSource; // GameObject at the source of a jump, useful as a point of hand-off to a different handler
	public JumpTarget jumpTarget; // Complete description of target to use
	
	IInputStack inputStack;

	public bool targetReachedPosition;
	public bool targetReachedOrientation;

	public float positionSnapThreshold = 0.000001f;
	public float rotationSnapThreshold = 0.001f;

	/// <summary>
	/// Reset to zero on start and stop, so each jump begins exactly at jumpStartPosition.
	/// </summary>
	float airTimeNormalized;

	Vector3 jumpStartPosition;

	ICharacterUpdateContext context;

	void Start () {
		context = GlobalInterfaces.Instance.CharacterUpdateContext;
		SetInputStack(GlobalInterfaces.Instance.InputStack);
	}

	void OnEnable () {
		CustomEvents.TargetedJumpBegin += CustomEvents_TargetedJumpBegin;
		CustomEvents.JumpAirProgress += CustomEvents_JumpAirProgress;
		CustomEvents.JumpEnd += CustomEvents_JumpEnd;
	}

	void OnDisable()
	{
		CustomEvents.TargetedJumpBegin -= CustomEvents_TargetedJumpBegin;
		CustomEvents.JumpAirProgress -= CustomEvents_JumpAirProgress;
		CustomEvents.JumpEnd -= CustomEvents_JumpEnd;
	}

	void CustomEvents_TargetedJumpBegin (GameObject source, JumpTarget target)
	{
		// The start point must be captured before handling begins, because every position update
		// interpolates from it.
		jumpStartPosition = this.context.TargetTransform.position;
		StartHandling(source, target);
		context.CharacterAnimator.SetTrigger("ScaleDown");
	}

	void CustomEvents_JumpAirProgress(GameObject source, JumpDetails details)
	{
		airTimeNormalized = details.airTimeNormalized;
	}

	void CustomEvents_JumpEnd(GameObject source, JumpDetails details)
	{
		StopHandling(this.context);
	}

	public void SetInputStack(IInputStack inputStack)
	{
		this.inputStack = inputStack;
	}

	void StopHandling(ITargetTransformContext context)
	{
		context.TargetMoveVelocity.Stop();

		// The casts select each interface role, since this object is registered separately under
		// all three.
		inputStack.StopHandling((ITargetPositionUpdater)this);
		inputStack.StopHandling((IInputStateUpdater)this);
		inputStack.StopHandling((ICharacterScaleUpdater)this);
		airTimeNormalized = 0f;

		// Source and target are cleared after firing, so a second stop, from JumpEnd or from a
		// missing target, does not fire the end event again.
		if(this.jumpTarget != null && this.jumpSource != null)
		{
			CustomEvents.FireTargetedJumpEnd(jumpSource, jumpTarget);
			jumpTarget = null;
			jumpSource = null;
		}
	}

	public void StartHandling(GameObject source, JumpTarget target)
	{
		airTimeNormalized = 0f;

		jumpSource = source;
		jumpTarget = target;
		inputStack.StartHandling((ITargetPositionUpdater)this);
		inputStack.StartHandling((IInputStateUpdater)this);
		inputStack.StartHandling((ICharacterScaleUpdater)this);
	}

	public Vector3 UpdateTargetPosition(ITargetTransformContext context)
	{

		// Without a target, the handler unregisters itself and requests no movement.
		if(jumpTarget == null)
		{
			targetReachedPosition = true;
			StopHandling(context);
			return Vector3.zero;
		}
		
		// Vector3.Lerp clamps the fraction to 0..1; from (0,0,0) toward (10,0,0) at 0.3 air time,
		// the point is (3,0,0).
		Vector3 targetPosition = Vector3.Lerp(jumpStartPosition, jumpTarget.targetPosition.Position, this.airTimeNormalized);
		Vector3 targetDelta = targetPosition - context.TargetTransform.position;

		// Points opposite the target transform's local up axis, normalized, because the column
		// includes scale.
		Vector3 planetNormal = -context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;
		
		Vector3 resultingPosition = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, targetDelta, planetNormal);

		// Callers receive a delta from the current position, not an absolute position.
		Vector3 resultingDelta = resultingPosition - context.TargetTransform.position;

		return resultingDelta;
	}

	/// <summary>
	/// Back, D-pad and action inputs stay disabled for as long as the jump is handled.
	/// </summary>
	public void UpdateInputState(IInputStateContext context)
	{
		context.InputState.BackButtonInput.Enabled = false;
		context.InputState.DPadInput.Enabled = false;
		context.InputState.ActionButtonInput.Enabled = false;
	}
	
	public float UpdateCharacterScale(ICharacterUpdateContext context)
	{
		return 1f;
	}
}
