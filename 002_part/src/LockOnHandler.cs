/*
 * Moves and turns the character onto a lock target. The LockOn event records the target and picks
 * the goal rotation. StartHandling then plans an optional flat navigation path, starts any camera
 * move, and registers this object on the input stack for position, orientation and input state.
 * Each frame the stack calls the two update methods for per-frame deltas and UpdateInputState,
 * which disables the back, d-pad and action buttons. Once both reached flags are set and the
 * camera condition holds, StopCheck deregisters all three updaters, stops the velocity and fires
 * LockOnComplete.
 */
using UnityEngine;

public class LockOnHandler : MonoBehaviour, IInputStateUpdater, ITargetPositionUpdater, ITargetOrientationUpdater, IMultiUpdater {
    IInputStack inputStack;

    public float speedFactor = 0.5f;
    public float positionSnapThreshold = 0.000001f;
    public float rotationSnapThreshold = 0.001f;
    public float maxRotationSpeed = 360;
    public Quaternion targetRotation = Quaternion.identity;
    public GameObject lockSource;
    public LockTarget lockTarget;

    public bool targetReachedPosition = false;
    public bool targetReachedOrientation = false;

    public NavigationWorld navWorld;
    public INavPath calculatedPath;
    public float pathDistanceTraveled = 0;

	Vector3 pathMoveDirection = Vector3.zero;

	/// <summary>
	/// Passed as a delegate to the camera move. It is 0 at start, the fraction of path walked
	/// during the move, and 1 at stop.
	/// </summary>
	float camreaMoveLinearProgress = 0;
	float GetCamreaMoveLinearProgress(){
		return camreaMoveLinearProgress;
	}

	bool cameraSnapped = false;

	ICharacterUpdateContext context;

    // Use this for initialization
    void Start() {
		context = GlobalInterfaces.Instance.CharacterUpdateContext;
    }

    void OnEnable() {
        CustomEvents.LockOn += CustomEvents_LockOn;
        CustomEvents.CameraSnapped += CustomEvents_CameraSnapped;
    }

    void OnDisable() {
        CustomEvents.LockOn -= CustomEvents_LockOn;
        CustomEvents.CameraSnapped -= CustomEvents_CameraSnapped;
    }

    void CustomEvents_LockOn(GameObject source, LockTarget lockTarget) {
		cameraSnapped = false;
		
        lockSource = source;
        this.lockTarget = lockTarget;
        
        // A target that does not use position counts as already reached in position.
        targetReachedPosition = !lockTarget.UsePosition;
        targetReachedOrientation = false;

        if (!lockTarget.UseRotation) {
            // Faces from the character toward the target, using the target transform's up.
            Vector3 fowardDir = (lockTarget.TargetPosition - context.TargetTransform.position).normalized;
            Vector3 upDir = (Vector3)lockTarget.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;
            targetRotation = Quaternion.LookRotation(fowardDir, upDir);
        }
        else {
            targetRotation = this.lockTarget.TargetTransform.rotation;
        }

        StartHandling(source, lockTarget);
    }

    void CustomEvents_CameraSnapped(Camera camera, Transform goal) {
		// A snap is only recorded while a lock is active.
		if (lockTarget != null && lockSource != null) {
			cameraSnapped = true;
		}
    }

    public void SetInputStack(IInputStack inputStack) {
        this.inputStack = inputStack;
    }

    void StopCheck(ITargetTransformContext context) {
        // Called from both update methods, so whichever one sets the second reached flag ends the
        // lock. The camera gate passes if the target does not wait, a snap event was seen, or the
        // context reports the camera reached.
        if (targetReachedPosition && targetReachedOrientation && inputStack != null) {
			if(!lockTarget.WaitForCameraToSnap || cameraSnapped || this.context.CameraReached){
				camreaMoveLinearProgress = 1;

				context.TargetMoveVelocity.Stop();

				inputStack.StopHandling((ITargetPositionUpdater)this);
				inputStack.StopHandling((ITargetOrientationUpdater)this);
				inputStack.StopHandling((IInputStateUpdater)this);

				// The null check stops a repeated call from firing completion twice.
				if (lockTarget != null && lockSource != null) {
					CustomEvents.FireLockOnComplete(lockSource, lockTarget);

					lockTarget = null;
					lockSource = null;
				}

				calculatedPath = null;
			}
        }
    }

    public void StartHandling(GameObject source, LockTarget lockTarget) {
        lockSource = source;
        this.lockTarget = lockTarget;
            
        if (navWorld != null) {
            // Heights are dropped, so the path is planned on the horizontal plane using the
            // player's collision radius.
            Vector3 start = new Vector3(context.TargetTransform.position.x, 0, context.TargetTransform.position.z);
            Vector3 end = new Vector3(lockTarget.TargetPosition.x, 0, lockTarget.TargetPosition.z);
            calculatedPath = navWorld.NavigationScene.PlanPath(new MoveRequest(start, end, context.PlayerCollisionRadius), context);
            pathDistanceTraveled = 0;
        }
		
		if(lockTarget.CameraMove != null){
			CustomEvents.FireCameraMoveStart(new CameraMoveDetails{
				animationSegment = lockTarget.CameraMove, 
				progress = GetCamreaMoveLinearProgress,
				minTime = 1
			});
		}

        inputStack.StartHandling((ITargetPositionUpdater)this);
        inputStack.StartHandling((ITargetOrientationUpdater)this);
        inputStack.StartHandling((IInputStateUpdater)this);
		camreaMoveLinearProgress = 0;
    }

    public Quaternion UpdateTargetOrientation(ITargetTransformContext context) {
        if (lockTarget == null) {
            targetReachedOrientation = true;
            StopCheck(context);
            return Quaternion.identity;
        }

        if (targetReachedOrientation) {
            StopCheck(context);
            return Quaternion.identity;
        }

        Vector3 forwardDir = Vector3.zero;
        Quaternion startRotation = targetRotation;
        
        // While following a path, the character faces the path's move direction with world up, not
        // the final rotation. Snapping to the goal happens only without a path.
        if (calculatedPath != null && !Utils.CloseToZero(pathMoveDirection)) {
            startRotation = Utils.LookRotationUpPriority(pathMoveDirection.normalized, Vector3.up);
        }

        Vector3 upDir = startRotation * Vector3.up;
        forwardDir = startRotation * Vector3.forward;

        Vector3 currentDir = (Vector3)context.TargetTransform.localToWorldMatrix.GetColumn(2).normalized;
        // Projects the current forward onto the plane of the goal's up, so only heading is
        // compared.
        Vector3 adjustedCurrentForwardDir = Vector3.ProjectOnPlane(currentDir, upDir).normalized;

        float angle = Vector3.Angle(forwardDir, adjustedCurrentForwardDir);
        // Degrees per second times frame time; for example, 360 * 0.016 allows 5.76 degrees this
        // frame.
        float percentage = maxRotationSpeed * context.TimeDelta;
        if (angle < rotationSnapThreshold && calculatedPath == null) {
            // The snap step uses 2π as a degree limit, about 6.28 degrees.
            percentage = 2 * Mathf.PI;
            targetReachedOrientation = true;
            StopCheck(context);
        }
        else {
            targetReachedOrientation = false;
        }
        
        if (lockTarget != null) {
            // Returns the change rather than the rotation: goal times the inverse of current,
            // which turns the current rotation into the goal when applied on its left.
            Quaternion goal = Quaternion.RotateTowards(context.TargetTransform.rotation, startRotation, percentage);
            Quaternion deltaGoal = goal * Quaternion.Inverse(context.TargetTransform.rotation);
            Vector3 axis;
            float testAngle;
            deltaGoal.ToAngleAxis(out testAngle, out axis);

            return deltaGoal;
        }

        return Quaternion.identity;
    }

    public Vector3 UpdateTargetPosition(ITargetTransformContext context) {
        if (lockTarget == null) {
            targetReachedPosition = true;
            StopCheck(context);
            return Vector3.zero;
        }

        if (targetReachedPosition) {
            StopCheck(context);
            return Vector3.zero;
        }
        
        float maxVelocity = context.TargetMoveVelocity.StepToTargetVelocityByScaling(speedFactor, context.TimeDelta);

        Vector3 toTargetDirection = lockTarget.TargetPosition - context.TargetTransform.position;
        // Removes the part along the character's up, then measures the rest in local units.
        Vector3 fullTargetDistanceVector = Vector3.ProjectOnPlane(toTargetDirection, (Vector3)context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized);
        float distance = context.TargetTransform.worldToLocalMatrix.MultiplyVector(fullTargetDistanceVector).magnitude;
        if (distance < positionSnapThreshold) {
            targetReachedPosition = true;
            StopCheck(context);
            calculatedPath = null;
            // On snapping it returns the whole remaining vector, so the character ends exactly on
            // the target.
            return toTargetDirection;
        } 
        else {
            targetReachedPosition = false;
        }

        Vector3 targetPosition = Vector3.zero;
        
        // Converts the local forward step into a world length.
        float distanceToMove = context.TargetTransform.TransformVector(new Vector3(0, 0, maxVelocity)).magnitude;

        // If this step would reach or pass the target, it moves exactly onto it instead.
        if (toTargetDirection.magnitude <= distanceToMove) {
            targetPosition = lockTarget.TargetPosition;
            targetReachedPosition = true;
            StopCheck(context);
            calculatedPath = null;
        } else if (calculatedPath != null) {
            bool endOfPath = false;

            calculatedPath.MoveByDistance(pathDistanceTraveled, distanceToMove, out targetPosition, out pathMoveDirection, out endOfPath);
            pathDistanceTraveled += distanceToMove;
            // Example: 3 units walked on a 12-unit path gives camera progress 0.25. The downward
            // raycast then puts the point on the ground.
            camreaMoveLinearProgress = pathDistanceTraveled / calculatedPath.Distance;

            // Make sure we are on the ground
            var hitRes = Utils.RaycastWorld(targetPosition, Vector3.down, 1000, Utils.groundRayCastMask);
            if (hitRes.HasValue) {
                targetPosition = hitRes.Value.point;
            }
        }
        else {
            // Without a path, it steps straight toward the target, moved along the world through
            // RaycastMoveWorldSpace with the character's down direction.
            Vector3 dir = toTargetDirection.normalized * distanceToMove;
            Vector3 worldDown = -context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;

            targetPosition = Utils.RaycastMoveWorldSpace(context.TargetTransform.position, dir, worldDown);
        }

        Vector3 vectorToGo = targetPosition - context.TargetTransform.position;

        return vectorToGo;
    }


    public void UpdateInputState(IInputStateContext context) {
        // Disables these buttons every frame while the lock holds the stack.
        context.InputState.BackButtonInput.Enabled = false;
        context.InputState.DPadInput.Enabled = false;
        context.InputState.ActionButtonInput.Enabled = false;
    }

    public void OnDrawGizmos() {
        if (calculatedPath != null) {
            Gizmos.color = Color.yellow;
            calculatedPath.DrawGizmo();
        }
    }
}
