/*
 * Drives a rigidbody character to a lock-on target and turns it into the target's pose.
 * HandleLockOn stores the target's settings, grounds the destination with a raycast and calls
 * StartHandling. StartHandling registers with the input stack and asks the pathfinder for a path,
 * or uses a straight line when A* is skipped. Each movement update pushes the body toward the next
 * waypoint, slows it inside the braking distance, and checks for arrival or timeout. On arrival a
 * coroutine waits until body and camera both face the destination, snaps the pose and calls
 * StopHandling, which fires the lock-on-complete event and deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class CharacterLockonMoveHandler : CharacterBaseMoveHandler, ICharacterOrientationUpdater {
    public AStarPathfinder pathfinder;

    public float maxMoveForce = 120.0f;
    public float maxMoveSpeed = 6.5f;
    public float brakingDistance = 1.0f;
    public float stoppingDistance = 0.05f;
    public float maxTimeToReachPath = 15.0f;
    public float targetOrientationSlerpFactor = 3.5f;
    public float angleTimeFactor = 0.1f;
    public float alignSpeed = 270.0f;

    /// <summary>
    /// Deadline in Time.time seconds, set to now plus maxTimeToReachPath once a path is ready and
    /// -1 otherwise. Example: a path ready at 20 s with the default 15 gives 35 s.
    /// </summary>
    private float timeoutToReachPath = -1.0f;

    private bool hasPath;
    private bool useTargetRotation;
    private bool useTargetPosition;
    private bool waitForCamera;
    /// <summary>
    /// Both facing flags must be true before the arrival coroutine finishes. Body facing starts
    /// true when the target rotation is ignored; otherwise it turns true when the arrival slerp
    /// completes. Camera facing starts true unless the target asks to wait for the camera.
    /// HandleTimeout forces both flags true.
    /// </summary>
    private bool bodyFacingDestination;
    private bool cameraFacingDestination;
    private GameObject lockonSource;
    private LockTarget lockonTarget;
    /// <summary>
    /// Set as soon as the arrival coroutine starts, which keeps UpdateStop and HandleTimeout from
    /// starting a second one.
    /// </summary>
    private bool reachedDestination;
    private Vector3 nextWaypoint;
    private Vector3 destinationPosition;
    private Quaternion destinationRotation;
    private Quaternion posReachedQuat;
    private float destinationDistance;
    private float posReachedTime;
    private float posReachedAngle;
    /// <summary>
    /// Handed to the camera move as its progress callback. It is reset to 0 on each lock-on and set
    /// to 1 when the body finishes turning to the destination rotation.
    /// </summary>
    private float cameraMoveLinearProgress;
    /// <summary>
    /// Fraction of full force and speed used this step, from 0.075 to 1. It also drives the run
    /// blend and keeps its last value after movement stops.
    /// </summary>
    private float speedFactor;

    //globe-hack
    [Range(0.0f, 1.0f)]
    public float useRotationSpeedThreshold = 0.20f;
    public bool onGlobe;
    public Transform globeCenter;

    public float globeGravityForce = 12.0f;

    public Transform debugNextTarget;
    public GameObject debugWaypointPrefab;
    private List<GameObject> _waypoints = new List<GameObject>();

    public Transform debugStart;
    public Transform debugDestination;

    public float destinationTurnSpeedFactor = 0.05f;
    private bool destinationTurnTimeSet;

    public GameObject targetDebug;

    public bool enableAngleDiffHeuristic = true;
    private bool avoidAStar;
    private Vector3 moveDir;

    /// <summary>
    /// Gravity and animation run on every update. Steering and arrival checks run only while a path
    /// exists, and once the deadline passes the timeout branch replaces them.
    /// </summary>
    protected override void UpdateMovement() {
        base.UpdateMovement();

        UpdateAnimation();
        UpdateGravity();

        if (hasPath) {
            // After HandleTimeout resets the deadline to -1, this test stays true while hasPath
            // does, so HandleTimeout repeats each update until the arrival coroutine clears
            // hasPath. The reachedDestination check inside it keeps the coroutine from starting
            // twice.
            if (Time.time >= timeoutToReachPath) {
                HandleTimeout();
            }
            else {
                UpdateMove();
                UpdateStop();
            }
        }
    }

    /// <summary>
    /// Above 0.1 the run blend follows speedFactor. When the body is nearly stopped but still
    /// turning toward the destination, a slow 0.2 blend keeps it animating while it rotates in
    /// place.
    /// </summary>
    private void UpdateAnimation() {
        if (speedFactor > 0.1f) {
            characterAnimator.SetBool("Moving", true);
            characterAnimator.SetFloat("RunBlend", speedFactor);
        } else {
            if (!bodyFacingDestination) {
                characterAnimator.SetBool("Moving", true);
                characterAnimator.SetFloat("RunBlend", 0.2f);
            }
            else {
                characterAnimator.SetBool("Moving", false);
            }
        }
    }

    /// <summary>
    /// With onGlobe set, turns off rigidbody gravity and applies an acceleration toward
    /// globeCenter, scaled by localToWorldScale. Without onGlobe, gravity is left alone.
    /// </summary>
    private void UpdateGravity() {
        if (!onGlobe) {
            return;
        }

        body.useGravity = false;
        Vector3 dir = (globeCenter.position - body.transform.position).normalized;
        body.AddForce(dir * globeGravityForce * localToWorldScale, ForceMode.Acceleration);
    }

    private void UpdateMove() {
        // Without A* the next waypoint is the destination itself, so the body moves in a straight
        // line.
        if (avoidAStar) {
            nextWaypoint = destinationPosition;
        }
        else {
            NextPathTargetInfo nextTargetInfo = pathfinder.NextImmediateTarget();
            nextWaypoint = nextTargetInfo.position;
            if (debugNextTarget != null) {
                debugNextTarget.position = nextTargetInfo.position;
            }
        }

        moveDir = nextWaypoint - body.position;
        moveDir.Normalize();
        // Removes the part of the direction that lies along the line from the world origin to the
        // body. This keeps the push tangent to a sphere centred on the origin.
        moveDir = Vector3.ProjectOnPlane(moveDir, body.position.normalized);

        destinationDistance = Vector3.Distance(body.position, destinationPosition);

        speedFactor = 1.0f;

        // Inside brakingDistance the factor falls with distance but never goes below 0.075. With
        // brakingDistance 1 and 0.5 left it is 0.575, giving force 69 and a speed cap of about
        // 3.7. At the destination it is 0.075, a cap of about 0.49.
        if (IsBraking) {
            speedFactor = 0.075f + destinationDistance / brakingDistance;
            speedFactor = Mathf.Clamp01(speedFactor);
        }

        float moveForce = maxMoveForce * speedFactor;

        float moveSpeed = maxMoveSpeed * speedFactor;

        // Force is applied as an acceleration, then the whole velocity, gravity included, is
        // clipped to the speed cap.
        body.AddForce(moveDir * moveForce, ForceMode.Acceleration);
        if (body.velocity.magnitude > moveSpeed) {
            body.velocity = body.velocity.normalized * moveSpeed;
        }
    }


    /// <summary>
    /// Works in three phases. Before arrival it turns toward the move direction at alignSpeed
    /// degrees per second (270 at 60 fps is 4.5 degrees per frame). After arrival it slerps from
    /// the arrival pose to destinationRotation. Once body facing is set and either the target
    /// rotation is in use or the destination is reached, it returns destinationRotation directly.
    /// </summary>
    public override Quaternion UpdateCharacterOrientation(ICharacterUpdateContext context) {
        if (bodyFacingDestination && (useTargetRotation || reachedDestination)) {
            return destinationRotation;
        }

        if (reachedDestination) {
            // The turn lasts posReachedAngle times angleTimeFactor seconds. A 90 degree gap with
            // factor 0.1 takes 9 s, so 4.5 s after arrival the slerp is halfway. A gap too small
            // to measure finishes at once.
            float time = posReachedAngle * angleTimeFactor;
            float factor = time < 0.00001f ? 1.0f : Mathf.Clamp01((Time.time - posReachedTime) / time);
            // Finishing the turn also sets the camera move's progress to 1.
            if (factor == 1.0f) {
                bodyFacingDestination = true;
                cameraMoveLinearProgress = 1.0f;
            }
            return Quaternion.Slerp(posReachedQuat, destinationRotation, factor);
        }


        Quaternion targetOrientation = Utils.LookRotationUpPriority(moveDir, characterUpdateContext.CharacterUpVector);
        return Quaternion.RotateTowards(body.transform.rotation, targetOrientation, alignSpeed * Time.deltaTime);
    }

    private void UpdateStop() {
        if (reachedDestination) {
            return;
        }

        if (avoidAStar) {
            // Without A*, arrival is a plain squared-distance test. With the default 0.05 the body
            // must be within 0.0025 squared units.
            if ((destinationPosition - body.position).sqrMagnitude <= stoppingDistance * stoppingDistance) {
                StartCoroutine(DestinationCoroutine());
            }
        }
        else if (pathfinder.ReachedDestination(stoppingDistance)) {
            StartCoroutine(DestinationCoroutine());
        }
    }

    
    /// <summary>
    /// The coroutine runs synchronously up to its first yield, so reachedDestination is already
    /// true when StartCoroutine returns. When the target rotation is not used, the current rotation
    /// becomes the destination, which makes the arrival turn zero degrees.
    /// </summary>
    private IEnumerator DestinationCoroutine() {
        reachedDestination = true;
        if (!useTargetRotation) {
            destinationRotation = body.rotation;
        }
        posReachedQuat = body.rotation;
        posReachedTime = Time.time;
        posReachedAngle =Quaternion.Angle(body.rotation, destinationRotation);

        // Polls each frame until both facing flags are set. The orientation update sets the body
        // flag; the camera flag is set only at lock-on or by HandleTimeout.
        while (true) {
            if (bodyFacingDestination && cameraFacingDestination) {
                break;
            }

            yield return null;
        }

        // Snaps the body to the exact grounded destination, since movement can stop short by up to
        // stoppingDistance.
        body.position = destinationPosition;
        if (useTargetRotation) {
            body.rotation = destinationRotation;
        }

        hasPath = false;
        pathfinder.IsOn = false;
        destinationTurnTimeSet = false;
        // StopHandling fires the completion event and deactivates this object, so it must stay the
        // last step.
        StopHandling();
    }

    /// <summary>
    /// Also runs when path calculation fails. It teleports the body to the destination and marks
    /// both facing flags done, so the arrival coroutine finishes on its next poll. It starts that
    /// coroutine if arrival has not begun.
    /// </summary>
    private void HandleTimeout() {
        if (Debug.isDebugBuild) {
            Debug.Log("Path could not be reached on time!");
        }

        timeoutToReachPath = -1.0f;
        body.position = destinationPosition;
        if (useTargetRotation) {
            body.rotation = destinationRotation;
        }

        bodyFacingDestination = true;
        cameraFacingDestination = true;
        if (!reachedDestination) {
            StartCoroutine(DestinationCoroutine());
        }
    }

    /// <summary>
    /// Returns the world-space rotation that carries the target transform's current rotation onto
    /// the character orientation: orientationDiff times TargetTransform.rotation equals
    /// characterOrientation.
    /// </summary>
    public override Quaternion UpdateTargetOrientation(ITargetTransformContext context) {
        Quaternion characterOrientation = UpdateCharacterOrientation(context as ICharacterUpdateContext);

        Quaternion orientationDiff = characterOrientation * Quaternion.Inverse(context.TargetTransform.rotation);

        return orientationDiff;
    }

    public void HandleLockOn(GameObject source, LockTarget lockTarget) {
        if (Debug.isDebugBuild) {
            Debug.Log("Lock on!");
        }

        // A lock-on that arrives while a path is active first finishes the current one. That fires
        // the completion event for the previous source and target before they are replaced below.
        if (hasPath) {
            StopHandling();
        }

        avoidAStar = lockTarget.AvoidAStar;
        lockonSource = source;
        lockonTarget = lockTarget;

        // The camera move polls GetCameraMoveLinearProgress, so it sees the reset just below and
        // later the 1 set when the body finishes turning.
        if (lockTarget.CameraMove != null) {
            CustomEvents.FireCameraMoveStart(new CameraMoveDetails {
                animationSegment = lockTarget.CameraMove,
                progress = GetCameraMoveLinearProgress,
                minTime = 1.0f
            });
        }
        cameraMoveLinearProgress = 0.0f;

        useTargetRotation = lockTarget.UseRotation;
        useTargetPosition = lockTarget.UsePosition;
        waitForCamera = lockTarget.WaitForCameraToSnap;

        if (targetDebug != null) {
            targetDebug.transform.rotation = lockTarget.TargetTransform.rotation;
            targetDebug.transform.position = lockTarget.TargetTransform.position;
        }

        if (useTargetRotation) {
            destinationRotation = lockTarget.TargetTransform.rotation;
        }

        // Without a target position the character locks on where it stands, still grounded by the
        // raycast below.
        if (useTargetPosition) {
            destinationPosition = lockTarget.TargetPosition;
        } else {
            destinationPosition = transform.position;
        }

        RaycastHit hit = new RaycastHit();
        // Casts up to 1000 units from the destination toward the world origin and moves the
        // destination onto the hit surface. On a miss the raw position is kept.
        if (Physics.Raycast(destinationPosition, -destinationPosition.normalized, out hit, 1000.0f, raycastLayerMask)) {
            destinationPosition = hit.point;
        }
        else if (Debug.isDebugBuild) {
            Debug.Log("LockOn Target off terrain");
        }

        // Body facing is pending only when a target rotation must be reached, and camera facing
        // only when the target asks to wait for the camera.
        bodyFacingDestination = !useTargetRotation;
        cameraFacingDestination = !waitForCamera;

        StartHandling();
    }

    /// <summary>
    /// Marks the path as not ready until the callback runs. With A* skipped the callback runs
    /// immediately; otherwise the pathfinder calls it later.
    /// </summary>
    public void FindPath(Vector3 targetPosition) {
        if (pathfinder == null) {
            if (Debug.isDebugBuild) {
                Debug.Log("Oops, no pathfinder!");
            }
            return;
        }

        if (debugStart != null) {
            debugStart.position = transform.position;
        }

        if (debugDestination != null) {
            debugDestination.position = targetPosition;
        }

        hasPath = false;

        pathfinder.IsOn = true;

        // Midpoint between start and target, used only for the debug line below.
        Vector3 cp = transform.position + (targetPosition - transform.position) / 2;

        if (Debug.isDebugBuild) {
            Debug.DrawLine(cp, cp + transform.up * 200, Color.yellow, 300.0f);
        }

        if (avoidAStar) {
            onPathCalculationComplete(true);
        }
        else {
            pathfinder.StartPathCalculation(transform, targetPosition, new OnPathCalculationCompleteCallback(onPathCalculationComplete));
        }
    }

    /// <summary>
    /// On failure the timeout branch teleports the character. On success the deadline starts now,
    /// and the angle heuristic is applied only to real A* paths.
    /// </summary>
    private void onPathCalculationComplete(bool successful) {
        if (!successful) {
            if (Debug.isDebugBuild) {
                Debug.Log("Oops, A* pathfinder couldn't find a path!");
            }
            HandleTimeout();
            return;
        }

        hasPath = true;
        timeoutToReachPath = Time.time + maxTimeToReachPath;

        if (enableAngleDiffHeuristic && !avoidAStar) {
            pathfinder.ApplyAngleDiffThresholdHeuristic();
        }

        DrawWaypoints();
    }

    /// <summary>
    /// Replaces the debug markers with one per point of pathfinder.Path. It reads pathfinder.Path
    /// even when A* is skipped.
    /// </summary>
    private void DrawWaypoints() {
        if (debugWaypointPrefab != null) {
            if (_waypoints.Count > 0) {
                foreach (GameObject go in _waypoints) {
                    Destroy(go);
                }
            }
            _waypoints.Clear();

            List<Vector3> waypoints = pathfinder.Path;
            foreach (Vector3 pos in waypoints) {
                GameObject go = Instantiate(debugWaypointPrefab, pos, Quaternion.identity) as GameObject;
                _waypoints.Add(go);
            }
        }
    }

    protected override void UpdateConstraints() {
        base.UpdateConstraints();
        // Physics must not rotate the body; rotation comes only from the orientation updaters.
        body.constraints = RigidbodyConstraints.FreezeRotation;
    }

    /// <summary>
    /// Registers as updater and handler for movement, orientation, input state and every button
    /// group, so buttons are routed here during the approach. reachedDestination is cleared before
    /// FindPath because the callback may run inside it.
    /// </summary>
    public override void StartHandling() {
        inputStack.StartHandling(this as IRigidBodyUpdater);
        inputStack.StartHandling(this as ITargetOrientationUpdater);
        inputStack.StartHandling(this as IInputStateUpdater);
        inputStack.StartHandling(this as IActionButtonHandler);
        inputStack.StartHandling(this as ISecondaryActionButtonHandler);
        inputStack.StartHandling(this as IBackButtonHandler);
        inputStack.StartHandling(this as IDPadHandler);
        inputStack.StartHandling(this as ICharacterOrientationUpdater);

        reachedDestination = false;

        Vector3 targetPosition = destinationPosition;
        FindPath(targetPosition);

        // Reactivates the object, since StopHandling deactivates it.
        gameObject.SetActive(true);
    }

    public override void StopHandling() {
        base.StopHandling();

        CustomEvents.FireLockOnComplete(lockonSource, lockonTarget);

        lockonSource = null;
        lockonTarget = null;

        // Aligns the shared target transform with the body, so whatever takes over next starts
        // from the character's final facing.
        GlobalInterfaces.Instance.TargetTransformContext.TargetTransform.rotation = body.transform.rotation;

        gameObject.SetActive(false);
    }

    private float GetCameraMoveLinearProgress() {
        return cameraMoveLinearProgress;
    }

    /// <summary>
    /// True inside brakingDistance of the destination. destinationDistance is refreshed only in
    /// UpdateMove.
    /// </summary>
    private bool IsBraking {
        get {
            return destinationDistance < brakingDistance;
        }
    }

    /// <summary>
    /// Disables action, secondary action and d-pad input while the character is steered
    /// automatically.
    /// </summary>
    public override void UpdateInputState(IInputStateContext context) {
        base.UpdateInputState(context);

        context.InputState.ActionButtonInput.Enabled = false;
        context.InputState.SecondaryActionButtonInput.Enabled = false;
        context.InputState.DPadInput.Enabled = false;
    }
}
