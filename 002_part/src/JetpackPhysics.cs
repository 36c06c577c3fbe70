/*
 * Rigidbody jetpack flight that registers on the global input stack in Start, copies D-pad and
 * action-button state in UpdateInputState, and applies it every FixedUpdate. Holding action pushes
 * upward at maxThrust; forward D-pad thrust applies only while rising; D-pad x yaws about the
 * local up axis. Forces use ForceMode.Acceleration, so mass is ignored.
 */
using UnityEngine;

public class JetpackPhysics : MonoBehaviour, IInputStateUpdater {
    public IInputStack inputStack;

    Rigidbody body;
    Vector3 moveForce;
    Vector3 moveTorque;

    float moveForceScale;
    float turnForceScale;
    bool thrustInput;

    float maxThrust = 40;
    float maxTurnForce = 10;
    float maxSpeed = 5;
    float maxTurnSpeed = 0.1f;

    // Use this for initialization
    void Start() {
        body = GetComponent<Rigidbody>();

        StartHandling();
    }

    void FixedUpdate() {
        UpdateMovement();
    }

    public void StartHandling() {
        inputStack = GlobalInterfaces.Instance.InputStack;
        inputStack.StartHandling((IInputStateUpdater)this);
    }

    private void UpdateMovement() {
        if (body == null) {
            return;
        }
        
        moveForce = Vector3.zero;
        moveTorque = Vector3.zero;

        if (thrustInput) {
            moveForce += Vector3.up;
        }
        
        if (body.velocity.y > 0.0f) {
            moveForce += transform.forward * moveForceScale;
        }

        moveTorque += transform.up * (maxTurnForce * turnForceScale);
        
        body.AddForce(moveForce * maxThrust, ForceMode.Acceleration);

        body.AddTorque(moveTorque);

        // Speed is clamped only while moving upward, so falling is not limited; e.g. velocity (0,
        // 6, 8), magnitude 10, becomes (0, 3, 4) at maxSpeed 5.
        if (body.velocity.magnitude > maxSpeed) {
            if (body.velocity.y > 0.0f) {
                body.velocity = body.velocity.normalized * maxSpeed;
            }
        }

        // Spin is always limited to maxTurnSpeed radians per second, keeping the direction of
        // rotation.
        if (body.angularVelocity.magnitude > maxTurnSpeed) {
            body.angularVelocity = body.angularVelocity.normalized * maxTurnSpeed;
        }
    }

    public void UpdateInputState(IInputStateContext context) {
        moveForceScale = context.InputState.DPadInput.Value.y;
        turnForceScale = context.InputState.DPadInput.Value.x;
        thrustInput = context.InputState.ActionButtonInput.IsPressed;
    }
}
