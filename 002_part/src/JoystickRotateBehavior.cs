/*
 * Moves the character by rotating this transform rather than translating it. Forward and back
 * input turns it about its local X axis, turning input about local Y, and sideways input about
 * local Z. HandleInput passes raw stick values straight through, while UpdateSpeed builds a gas
 * input into a clamped speed first. Lock-on, targeted-jump and balloon-ride events set
 * ignoreInputs until their matching end event clears it. While a lock or jump target is set,
 * Update drives the rotation instead, and the level-state events store and restore the
 * orientation.
 */
using UnityEngine;

public class JoystickRotateBehavior : MonoBehaviour, InputStateListener {
public float moveScale = 0.1f;
    public float rotateScale = 2f;
    /// <summary>
    /// Signed speed kept between calls to UpdateSpeed and passed to MoveForwardBackwards each call.
    /// </summary>
    float forwardSpeed = 0;
    public float deadzoneSize = 0.05f;

    public float accelerationRate = 1;
    /// <summary>
    /// Negative, so adding it each frame lowers the speed.
    /// </summary>
    public float decelerationRate = -2;

    public float maxSpeed = 3;

    public bool ignoreInputs = false;

    public Vector2 lastLeftPosition = Vector2.zero;

    public LockTarget lockTarget;
    public GameObject lockTargetSource;

    public JumpTarget jumpTarget;
    public GameObject jumpTargetSource;

    Quaternion jumpStartRotation = Quaternion.identity;
    Vector3 jumpRotationAxis;
    float jumpAngle;

	// Use this for initialization
	void Start() {
    }

    /// <summary>
    /// Gas on means full input (1). Gas off means 0, which falls inside the deadzone and
    /// decelerates.
    /// </summary>
    public void UpdateSpeed(bool gasOn) {
        if (gasOn) {
            UpdateSpeed(1);
        }
        else {
            UpdateSpeed(0);
        }
    }

    public void UpdateSpeed(float amount) {
        // Example with accelerationRate 1 at 50 fps: 0.02 is added per frame, so maxSpeed 3 is
        // reached after 3 s, and decelerationRate -2 brings it back to 0 in 1.5 s. The clamp to 0
        // sends any reverse speed straight to zero once input stops.
        if (Mathf.Abs(amount) < deadzoneSize) {
            float decceleration = Time.deltaTime * decelerationRate;
            forwardSpeed += decceleration;

            forwardSpeed = Mathf.Clamp(forwardSpeed, 0, maxSpeed);
        }
        else {
            float acceleration = Time.deltaTime * accelerationRate * amount;

            forwardSpeed += acceleration;

            forwardSpeed = Mathf.Clamp(forwardSpeed, -maxSpeed, maxSpeed);
        }

        // MoveForwardBackwards applies the deadzone again, so speeds below deadzoneSize rotate
        // nothing.
        MoveForwardBackwards(forwardSpeed);
    }

    /// <summary>
    /// i picks a column of localToWorldMatrix: 0 is the local X axis, 1 local Y, 2 local Z, all in
    /// world space. The angle is in degrees per call, for example amount 0.5 times moveScale 0.1
    /// gives 0.05 degrees.
    /// </summary>
    public void RotateAxis(int i, float amount, bool reverseAngle, float angleMultipler) {
        if (ignoreInputs) {
            return;
        }

        if (Mathf.Abs(amount) < deadzoneSize) {
            return;
        }

        Vector3 axis = transform.localToWorldMatrix.GetColumn(i);
        float angle = amount * angleMultipler;
        transform.Rotate(axis, reverseAngle ? -angle : angle, Space.World);
    }

    public void RotateY(float amount) {
        if (ignoreInputs) {
            return;
        }

        RotateAxis(1, amount, false, rotateScale);
    }

    public void MoveForwardBackwards(float amount) {
        if (ignoreInputs) {
            return;
        }

        RotateAxis(0, amount, false, moveScale);
    }

    public void MoveRightLeft(float amount) {
        if (ignoreInputs) {
            return;
        }

        // Sideways movement negates the angle about the local Z axis.
        RotateAxis(2, amount, true, moveScale);
    }

    /// <summary>
    /// Each subscription here has a matching removal in OnDisable, so a disabled object gets no
    /// events.
    /// </summary>
    void OnEnable() {
        CustomEvents.LockOn += CustomEvents_LockOn;
        CustomEvents.LockOnComplete += CustomEvents_LockOnComplete;

        CustomEvents.TargetedJumpBegin += CustomEvents_TargetedJumpBegin;
        CustomEvents.TargetedJumpEnd += CustomEvents_TargetedJumpEnd;

        CustomEvents.BalloonRideBegin += CustomEvents_BalloonRideBegin;
        CustomEvents.BalloonRideGrabComplete += CustomEvents_BalloonRideGrabComplete;

        CustomEvents.ApplyLevelState += CustomEvents_ApplyLevelState;
        CustomEvents.StoreLevelState += CustomEvents_StoreLevelState;
    }

    void OnDisable() {
        CustomEvents.LockOn -= CustomEvents_LockOn;
        CustomEvents.LockOnComplete -= CustomEvents_LockOnComplete;

        CustomEvents.TargetedJumpBegin -= CustomEvents_TargetedJumpBegin;
        CustomEvents.TargetedJumpEnd -= CustomEvents_TargetedJumpEnd;

        CustomEvents.BalloonRideBegin -= CustomEvents_BalloonRideBegin;
        CustomEvents.BalloonRideGrabComplete -= CustomEvents_BalloonRideGrabComplete;

        CustomEvents.ApplyLevelState -= CustomEvents_ApplyLevelState;
        CustomEvents.StoreLevelState -= CustomEvents_StoreLevelState;
    }

    void CustomEvents_BalloonRideBegin(IBalloonRideContext details) {
        ignoreInputs = true;
    }

    void CustomEvents_BalloonRideGrabComplete(IBalloonRideContext details) {
        ignoreInputs = false;
    }

    /// <summary>
    /// Stores the target so Update can rotate toward it, and blocks player rotation meanwhile.
    /// </summary>
    void CustomEvents_LockOn(GameObject source, LockTarget lockTarget) {
        lockTargetSource = source;
        this.lockTarget = lockTarget;
        ignoreInputs = true;
    }

    void CustomEvents_LockOnComplete(GameObject source, LockTarget lockTarget) {
        lockTargetSource = null;
        this.lockTarget = null;
        ignoreInputs = false;
    }

    void CustomEvents_StoreLevelState(LevelState level) {
        // Child 0 gives the character position. TRS has no translation, so the product rotates
        // that position 2 degrees about the local X axis around the world origin, opposite to the
        // positive sense MoveForwardBackwards uses. The orientation gets the same rotation.
        Vector3 characterPosition = transform.GetChild(0).transform.position;
        Vector3 axis = transform.localToWorldMatrix.GetColumn(0);
        Quaternion quat = Quaternion.AngleAxis(-2, axis);
        Matrix4x4 tr = Matrix4x4.TRS(Vector3.zero, quat, Vector3.one);
        level.targetPosition = tr * characterPosition;
        level.targetOrientation = quat * transform.rotation;
    }

    void CustomEvents_ApplyLevelState(LevelState level) {
        // Only the orientation is restored here.
        transform.rotation = level.targetOrientation;
    }

    void CustomEvents_TargetedJumpBegin(GameObject source, JumpTarget target) {
        jumpStartRotation = transform.rotation;
        // Treats the target position as a direction from the world origin. It records the axis and
        // angle that swing this object's up axis onto it, and Update spreads that rotation over
        // the jump.
        Vector3 dir = target.targetPosition.Position.normalized;
        Vector3 target_dir = transform.TransformVector(Vector3.up);
        jumpRotationAxis = Vector3.Cross(dir, target_dir).normalized;
        jumpAngle = Vector3.Angle(dir, target_dir);

        this.jumpTarget = target;
        this.jumpTargetSource = source;
        ignoreInputs = true;
    }

    void CustomEvents_TargetedJumpEnd(GameObject source, JumpTarget target) {
        jumpTarget = null;
        jumpTargetSource = null;
        ignoreInputs = false;
    }

    void FaceDirection() {
    }

	// Update is called once per frame
	void Update() {
        if (lockTarget != null) {
            if (Debug.isDebugBuild) {
                Vector3 target = transform.GetChild(0).transform.position;
            }

            // Rotates by the full angle between up and the target direction in one frame. On the
            // next frame the difference is under 0.001, so LockOnComplete fires and the lock ends.
            Vector3 dir = lockTarget.TargetPosition.normalized;
            Vector3 target_dir = transform.TransformVector(Vector3.up);

            Vector3 diff = dir - target_dir;
            if (diff.magnitude > 0.001f) {
                Vector3 axis = Vector3.Cross(dir, target_dir).normalized;
                float angle = Vector3.Angle(dir, target_dir);
                transform.Rotate(axis, -angle, Space.World);
            }
            else {
                CustomEvents.FireLockOnComplete(lockTargetSource, lockTarget);
                lockTarget = null;
            }
        }

        if (jumpTarget != null) {
            // Rebuilds the rotation from jumpStartRotation every frame, so it does not drift.
            // Example: jumpAngle 30 at AirTimeNormalized 0.5 gives -15 degrees; Lerp clamps the
            // time to 0..1.
            float setAngle = -Mathf.Lerp(0, jumpAngle, jumpTarget.AirTimeNormalized);
            transform.rotation = jumpStartRotation;
            transform.Rotate(jumpRotationAxis, setAngle, Space.World);
        }
    }

    public void HandleInput(InputState inputState) {
        MoveForwardBackwards(inputState.moveForwardBackward);
        RotateY(inputState.rotateLeftRight);
    }
}
