/*
 * Moves the character along a planned navigation path to a lock-on target, then turns it to the
 * target's facing and hands control back. HandleLockOn saves rigidbody settings, chooses a camera
 * move (the target's own segment, an automatic ease, or none), resolves the destination and plans
 * the path with CalculatePath, then calls StartHandling, which activates the GameObject. Update
 * then steps the body along the path by setting its position directly. ReachedPosition snaps it to
 * the destination, and UpdateCharacterOrientation turns it over a time set by the remaining angle.
 * When both are done, StopHandling writes the final pose, ends the camera move and deactivates the
 * GameObject. cameraMoveLinearProgress is the shared 0..1 value that the camera move reads through
 * GetCameraMoveLinearProgress.
 */
using System;
using UnityEngine;

public class CharacterLockOnNavHandler : CharacterBaseMoveHandler
{
    #region Path Variables

    /// <summary>
    /// If this is null, CalculatePath leaves the previous path and flags untouched.
    /// </summary>
    public NavigationWorld navWorld;

    /// <summary>
    /// Path distances are measured along this path; HasPath is true only when it is set.
    /// </summary>
    INavPath calculatedPath;
    Vector3 pathMoveDirection = Vector3.zero;
    float pathDistanceTraveled = 0;
    float pathDistanceRemaining = 0;
    /// <summary>
    /// Set by MoveByDistance or ReachedPosition. Together with bodyFacingDestination it decides
    /// when Update ends the lock-on.
    /// </summary>
    bool pathDestinationReached = false;

    public float maxMoveForce = 120.0f;
    public float maxMoveSpeed = 6.5f;

    /// <summary>
    /// Remaining path distance below which UpdateNavigate lowers speedFactor.
    /// </summary>
    public float brakingDistance = 1f;
    public float stoppingDistance = 0.05f;

    public float maxTurnSpeedDestination = 12f;

    [Range(0f, 1f)]
    public float useRotationSpeedThreshold = 0.2f;

    /// <summary>
    /// Bounds of the per-frame path advance. GetMoveAmount adds the speed-scaled part, multiplied
    /// by deltaTime, to the minimum.
    /// </summary>
    public float maxMoveAmountGlobal = 0.2f;
    public float minMoveAmountGlobal = 0.08f;

    #endregion Path Variables

    #region Snap Variables

    bool useTargetRotation = false;
    bool useTargetPosition = false;
    bool waitForCamera = false;
    /// <summary>
    /// Starts true when the target sets no rotation, so arrival alone can end the lock-on.
    /// </summary>
    bool bodyFacingDestination = false;
    bool cameraFacingDestination = false;
    GameObject lockonSource = null;
    LockTarget lockonTarget = null;
    Transform cameraGoal = null;
    CameraMoveDetails cameraMoveDetails = null;
	Vector3 nextWaypoint;

	Vector3 destinationPosition = Vector3.zero;
	Quaternion destinationRotation = Quaternion.identity;
	Vector3 destinationRotationEuler = Vector3.zero;
    float cameraTurnSpeed = 0f;
    float cameraTurnAcceleration = 5f;
    /// <summary>
    /// Fraction of the path walked, set to 1 once the body both stands and faces the destination.
    /// The camera move reads it as its progress.
    /// </summary>
    float cameraMoveLinearProgress = 0;

    float speedFactor = 0f;
    bool previousIsKinematic = false;
    /// <summary>
    /// UpdateNavigate turns gravity off while walking; StopHandling restores this value.
    /// </summary>
    bool previousUseGravity = true;

    /// <summary>
    /// The rotation, time and remaining angle captured on arrival drive the timed turn to
    /// destinationRotation.
    /// </summary>
    Quaternion posReachedQuat = Quaternion.identity;
    float posReachedAngle;
    float posReachedTime;
    bool useCameraAnimation = false;

    /// <summary>
    /// Seconds of turning per degree of remaining angle: 90° at 0.1 takes 9 s.
    /// </summary>
    public float angleTimeFactor = 0.1f;

    /// <summary>
    /// Degrees per second the body may turn toward the path direction while walking.
    /// </summary>
    public float alignSpeed = 270.0f;

    #endregion  Snap Variables

    #region Access

    public Collider playerCollider;

    Quaternion CurrentRotation
    {
        get
        {
            return body.rotation;
        }

        set
        {
            body.rotation = value;
        }
    }

    #endregion

    #region MonoBehaviours
    /// <summary>
    /// Idle until HandleLockOn sets a source, and again after StopHandling clears it.
    /// </summary>
    protected void Update()
    {
        if (lockonSource == null)
            return;

        UpdateNavigate();
        UpdateAnimation();

        if (pathDestinationReached && bodyFacingDestination)
        {
            StopHandling();
        }
    }
    #endregion

    #region CharacterBaseMoveHandler

    /// <summary>
    /// Empty because this handler moves the body by writing positions in Update rather than
    /// applying forces.
    /// </summary>
    protected override void UpdateMovement()
    {
    }

    /// <summary>
    /// While turning in place after arrival, it keeps a slow run blend of 0.2 so the character is
    /// not shown standing still.
    /// </summary>
    void UpdateAnimation()
    {
        if (speedFactor > 0.1f)
        {
            characterAnimator.SetBool("Moving", true);
            characterAnimator.SetFloat("RunBlend", speedFactor);
        }
        else
        {
            if (!bodyFacingDestination)
            {
                characterAnimator.SetBool("Moving", true);
                characterAnimator.SetFloat("RunBlend", 0.2f);
            }
            else
            {
                characterAnimator.SetBool("Moving", false);
            }
        }
    }
    #endregion

    #region Navigation

    /// <summary>
    /// Full speed by default, slowed near the end. Gravity is off so the directly written position
    /// is not pulled away between frames.
    /// </summary>
    void UpdateNavigate()
    {
        if (!HasPath || pathDestinationReached)
        {
            return;
        }

        nextWaypoint = GetNextPosition();
        speedFactor = 1f;

        if (IsBraking)
        {
            // With brakingDistance 1 and 0.5 remaining, this gives 0.575. The 0.075 floor keeps
            // the body moving until it reaches the end.
            speedFactor = Mathf.Clamp01(.075f + pathDistanceRemaining / brakingDistance);
        }

        body.useGravity = false;

        body.transform.position = nextWaypoint;
    }

    /// <summary>
    /// Snaps to the destination and stops. Progress goes to 1 unless a camera animation must still
    /// wait for the turn; then it stays just below 1 until UpdateCharacterOrientation completes the
    /// turn.
    /// </summary>
    void ReachedPosition()
    {
        pathDestinationReached = true;
        pathDistanceRemaining = 0;

        if (bodyFacingDestination || !useCameraAnimation)
        {
            cameraMoveLinearProgress = 1f;
        }
        else
        {
            cameraMoveLinearProgress = 0.9999999f;
        }

        // Without a target rotation, the facing the walk arrived with is kept.
        if (!useTargetRotation)
        {
            destinationRotation = CurrentRotation;
        }

        posReachedQuat = CurrentRotation;
        posReachedTime = Time.time;
        // The arrival angle sets the turn duration used in UpdateCharacterOrientation.
        posReachedAngle = Quaternion.Angle(CurrentRotation, destinationRotation);

        body.transform.position = destinationPosition;
        body.velocity = Vector3.zero;
    }

    Vector3 GetNextPosition()
    {
        // Without a path the handler's own position is returned unchanged.
        Vector3 nextPosition = transform.position;

        if (HasPath)
        {
            // Have we arrived at our destination.
            if (calculatedPath.Distance < float.Epsilon)
            {
                ReachedPosition();
                nextPosition = calculatedPath.End;
            }
            else
            {
                float moveAmount = GetMoveAmount();
                // Advances by the requested amount from the distance walked so far, and outputs
                // the new point, the travel direction and whether the end was reached.
                float distanceMoved = calculatedPath.MoveByDistance(pathDistanceTraveled, moveAmount, out nextPosition, out pathMoveDirection, out pathDestinationReached);
                pathDistanceTraveled += moveAmount;
                pathDistanceRemaining = calculatedPath.Distance - pathDistanceTraveled;
                // For example, 3 of 10 units walked gives 0.3.
                cameraMoveLinearProgress = pathDistanceTraveled / calculatedPath.Distance;

                if (pathDestinationReached)
                {
                    ReachedPosition();
                }
            }

            // The path is planned at y = 0 in CalculatePath, so each point is dropped onto
            // whatever the layer mask hits below it.
            RaycastHit? maybeHitInfo = Utils.RaycastLayerMask(nextPosition, Vector3.down, raycastLayerMask);
            if (maybeHitInfo.HasValue)
            {
                nextPosition = maybeHitInfo.Value.point;
            }

            if (Debug.isDebugBuild)
            {
                Debug.DrawLine(body.position, nextPosition, Color.red);
                Debug.DrawLine(calculatedPath.Start, calculatedPath.End, Color.green);
            }
        }

        return nextPosition;
    }

    /// <summary>
    /// This covers three phases: no path keeps the current rotation, walking turns toward the path
    /// direction, and after arrival a timed slerp runs to destinationRotation. Once facing is
    /// reached with a rotation target or arrival, the destination rotation is returned as-is.
    /// </summary>
    public override Quaternion UpdateCharacterOrientation(ICharacterUpdateContext context)
    {
        if (!HasPath)
        {
            return body.transform.rotation;
        }

        if (bodyFacingDestination && (useTargetRotation || pathDestinationReached))
        {
            return destinationRotation;
        }

        if (pathDestinationReached)
        {
            // For example, 45° × 0.1 gives 4.5 s, so 2.25 s after arrival the slerp is halfway.
            float rotateTime = posReachedAngle * angleTimeFactor;

            // A near-zero angle completes the turn at once instead of dividing by zero.
            float slerpAmount = rotateTime < 0.00001f ? 1f : Mathf.Clamp01((Time.time - posReachedTime) / rotateTime);

            if (slerpAmount == 1f)
            {
                bodyFacingDestination = true;
                cameraMoveLinearProgress = 1f;
            }

            return Quaternion.Slerp(posReachedQuat, destinationRotation, slerpAmount);
        }
        else
        {
            // At 270°/s and deltaTime 0.02 the body turns at most 5.4° per frame.
            Quaternion direction = Utils.LookRotationUpPriority(pathMoveDirection, characterUpdateContext.CharacterUpVector);

            return Quaternion.RotateTowards(body.transform.rotation, direction, alignSpeed * Time.deltaTime);
        }
    }

    private float GetMoveAmount()
    {
        return minMoveAmountGlobal + (speedFactor * (maxMoveAmountGlobal - minMoveAmountGlobal)) * Time.deltaTime;
    }

    /// <summary>
    /// Returns the rotation that carries the target transform's current rotation to the desired
    /// character rotation. The cast result is passed on, but UpdateCharacterOrientation does not
    /// read its argument.
    /// </summary>
    public override Quaternion UpdateTargetOrientation(ITargetTransformContext context)
    {
        Quaternion targetUpdate = UpdateCharacterOrientation(context as ICharacterUpdateContext);
        Quaternion newRotation = targetUpdate * Quaternion.Inverse(context.TargetTransform.rotation);
        return newRotation;
    }

    #endregion Navigation

    #region Snap

    /// <summary>
    /// Entry point for a lock-on. Camera move, destination pose and flags must all be set before
    /// CalculatePath and StartHandling, because Update and the orientation logic read them from the
    /// next frame on.
    /// </summary>
    public void HandleLockOn(GameObject source, LockTarget lockTarget)
    {
        characterAnimator.SetTrigger("Jump Land");

        IRigidBodyCharacterUpdateContext context = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext;
        previousIsKinematic = context.CharacterRigidBody.isKinematic;
        previousUseGravity = context.CharacterRigidBody.useGravity;

        lockonSource = source;
        lockonTarget = lockTarget;
        Vector3 destinationCameraPosition;
        Quaternion destinationCameraRotation;

        cameraGoal = lockTarget.CameraGoal;

        // The camera has three cases: the target's own segment, an automatic ease when position,
        // rotation and automatic move are all requested, or no camera animation.
        if (lockTarget.CameraMove != null)
        {
            cameraMoveDetails = new CameraMoveDetails
            {
                animationSegment = lockTarget.CameraMove,
                progress = GetCameraMoveLinearProgress,
                minTime = 1f,
            };

            CustomEvents.FireCameraMoveStart(cameraMoveDetails);
            useCameraAnimation = true;
        }
        else if (lockTarget.UsePosition && lockTarget.UseRotation && lockTarget.AutomaticCameraMove) //* We use position and rotation, automatic camera move is true, and camera move is null, which means we want to automatically create an ease move*/
        {
            // The ease ends at the camera pose expected for the target position and this facing,
            // starting from the camera's current pose.
            this.destinationRotation = Utils.LookRotationUpPriority(lockTarget.TargetTransform.forward, context.CharacterUpVector);

            context.ComputeExpectedCameraPosition(lockTarget.TargetPosition, destinationRotation, out destinationCameraPosition, out destinationCameraRotation);
            cameraMoveDetails = new CameraMoveDetails { animationSegment = new EaseToDestinationStatic(context.CameraObject.transform.position, context.CameraObject.transform.rotation, destinationCameraPosition, destinationCameraRotation), progress = GetCameraMoveLinearProgress, minTime = 1f };

            CustomEvents.FireCameraMoveStart(cameraMoveDetails);
            useCameraAnimation = true;
        }
        else
        {
            cameraMoveDetails = null;
            useCameraAnimation = false;
        }

        // The camera move starts from 0 whichever case was chosen.
        cameraMoveLinearProgress = 0f;

        useTargetRotation = lockTarget.UseRotation;
        useTargetPosition = lockTarget.UsePosition;
        waitForCamera = lockTarget.WaitForCameraToSnap;
        int tempRaycastLayerMask = raycastLayerMask;

        if (useTargetRotation)
        {
            destinationRotation = Utils.LookRotationUpPriority(lockTarget.TargetTransform.forward, GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext.CharacterUpVector);
            destinationRotationEuler = destinationRotation.eulerAngles;
        }

        if (useTargetPosition)
        {
            destinationPosition = lockTarget.TargetPosition;
        }
        else
		{
            // Without a target position the handler's current position becomes the destination.
            destinationPosition = this.transform.position;
		}

// We need to be sure our character will be on the navigationscene's safe travel layermapping
		RaycastHit hitInfo = new RaycastHit();
		// Drops the destination onto the surface within 1000 units below. On a miss the unsnapped
		// point is kept.
		if (Physics.Raycast(destinationPosition, Vector3.down, out hitInfo, 1000f, tempRaycastLayerMask))
		{

			destinationPosition = hitInfo.point;
		}
		else
		{
			if (Debug.isDebugBuild)
			{
				UnityEngine.Debug.Log("LockOn Target off terrain");
			}
		}

        // A lock-on without a rotation target counts as already facing its destination.
        bodyFacingDestination = !useTargetRotation;
        cameraFacingDestination = !waitForCamera;

        // The path must exist before handling starts, because the next Update steps along it.
        CalculatePath(lockonSource, lockonTarget);
        StartHandling();
    }

    #endregion

    #region Constraints
    /// <summary>
    /// Assigns the constraints rather than combining them, so any position freezes from the base
    /// are replaced by rotation-only locks.
    /// </summary>
    protected override void UpdateConstraints()
    {
        base.UpdateConstraints();
        body.constraints = (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ);
    }
    #endregion Constraints

    #region InputStack

    /// <summary>
    /// With a camera animation, only the listed interfaces are registered, and the camera goal only
    /// if the target has one. Otherwise the base registration is used. Activating the GameObject
    /// lets Update run.
    /// </summary>
    public override void StartHandling()
    {
        if (useCameraAnimation)
        {
            inputStack.StartHandling((IRigidBodyUpdater)this);
            inputStack.StartHandling((ITargetOrientationUpdater)this);
            inputStack.StartHandling((ICameraMinHeightUpdater)this);
            if (cameraGoal != null)
            {
                inputStack.StartHandling((ICameraGoalUpdater)this);
            }
            inputStack.StartHandling((IInputStateUpdater)this);

            inputStack.StartHandling((IActionButtonHandler)this);
            inputStack.StartHandling((ISecondaryActionButtonHandler)this);
            inputStack.StartHandling((IBackButtonHandler)this);
            inputStack.StartHandling((IDPadHandler)this);

            inputStack.StartHandling((ICharacterOrientationUpdater)this);
        }
        else
        {
            base.StartHandling();
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Plans on the flat plane with y zeroed and uses the player's collision radius. A path of
    /// 0.001 or less counts as already arrived.
    /// </summary>
    public void CalculatePath(GameObject source, LockTarget lockTarget)
    {
        lockonSource = source;
        lockonTarget = lockTarget;

        if (navWorld != null)
        {
            Vector3 fromPosition = new Vector3(body.position.x, 0f, body.position.z);
            Vector3 toPosition = new Vector3(lockTarget.TargetPosition.x, 0f, lockTarget.TargetPosition.z);
            calculatedPath = navWorld.NavigationScene.PlanPath(new MoveRequest(fromPosition, toPosition, GlobalInterfaces.Instance.CharacterUpdateContext.PlayerCollisionRadius), GlobalInterfaces.Instance.TargetTransformContext);

            pathDistanceTraveled = 0;
            pathDistanceRemaining = 0;

            if (calculatedPath.Distance <= 0.001f)
            {
                ReachedPosition();
            }
            else
            {
                pathDestinationReached = false;
            }
        }
    }

    /// <summary>
    /// Completion is announced before the source and target are cleared, so listeners receive them.
    /// </summary>
    public override void StopHandling()
    {
        base.StopHandling();

        CustomEvents.FireLockOnComplete(lockonSource, lockonTarget);
        lockonSource = null;
        lockonTarget = null;

        cameraGoal = null;

        if (cameraMoveDetails != null)
        {
            CustomEvents.FireRequestCameraMoveFinish(cameraMoveDetails);
            cameraMoveDetails = null;
        }

        IRigidBodyCharacterUpdateContext context = GlobalInterfaces.Instance.RigidBodyCharacterUpdateContext;
        // Writes the final pose to both the target transform and the rigidbody, so whichever
        // handler runs next starts from the destination.
        context.TargetTransform.rotation = destinationRotation;
        context.TargetTransform.position = destinationPosition;
        context.CharacterRigidBody.transform.rotation = destinationRotation;
        context.CharacterRigidBody.transform.position = destinationPosition;

        body.useGravity = previousUseGravity;

        // Deactivating the GameObject stops Update until the next StartHandling.
        gameObject.SetActive(false);
    }

    float GetCameraMoveLinearProgress()
    {
        return cameraMoveLinearProgress;
    }

    /// <summary>
    /// Recomputed from the distance left after each step.
    /// </summary>
    bool IsBraking
    {
        get
        {
            return pathDistanceRemaining < brakingDistance;
        }
    }

    /// <summary>
    /// All player input is disabled for the whole lock-on.
    /// </summary>
    public override void UpdateInputState(IInputStateContext context)
    {
        base.UpdateInputState(context);
        context.InputState.ActionButtonInput.Enabled = false;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
        context.InputState.DPadInput.Enabled = false;
    }

    #endregion InputStack

    #region Accessors
    public bool HasPath
    {
        get
        {
            return calculatedPath != null;
        }
    }

    /// <summary>
    /// Returns the lock target's camera goal while one is set, and otherwise defers to the base
    /// handler.
    /// </summary>
    public override Transform UpdateCameraGoal(ICharacterUpdateContext context)
    {
        if (cameraGoal)
        {
            return cameraGoal;
        }
        return base.UpdateCameraGoal(context);
    }
    #endregion

}
