/*
 * Drives a Rigidbody at a fixed targetVelocity with rotation frozen, applying its own downward
 * gravity in place of the engine's.
 */
using UnityEngine;

[RequireComponent (typeof (Rigidbody))]
public class RigidBodyMover : MonoBehaviour {
    Rigidbody rb;
    public float speed = 10.0f;
    public float gravity = 10.0f;
    public float maxVelocityChange = 10.0f;
    public Vector3 targetVelocity = new Vector3(1f, 0f, 0f);

    void Start ()
    {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        rb.useGravity = false;
    }

    void Awake () {
        rb = GetComponent<Rigidbody>();
        rb.freezeRotation = true;
        rb.useGravity = false;
    }
    void FixedUpdate()
    {
        // Apply a force that attempts to reach our target velocity
        Vector3 velocityChange = (targetVelocity - rb.velocity);
        // A VelocityChange force equal to the difference sets the velocity to targetVelocity each
        // step whatever the mass; the mass-scaled gravity force then adds a downward acceleration
        // of gravity.
        rb.AddForce(velocityChange, ForceMode.VelocityChange);

        // apply gravity
        rb.AddForce (new Vector3 (0, -gravity * rb.mass, 0));
    }
}
