/*
 * Makes an object flee from a threat. Each frame it compares its distance to scareTransform with
 * scareRadius and sets or clears scared. It then eases speed through speedLimiter and heading
 * through rotationTracker, and moves along the ground by raycast. After the move, rays cast down
 * from a front and a back probe point tilt the body to match the slope between the two hits. The
 * position change since the previous frame sets the Moving and Running animator bools, which are
 * written only when they flip. Start fills in moveTransform, moveAnimator and scareTransform when
 * they are unassigned, so it must run before Update.
 */
using UnityEngine;

public class FrontBackMover : MonoBehaviour
{
    public Transform scareTransform;
    public Transform moveTransform;
    public Animator moveAnimator;

    public bool scared;

    public LimitedVelocityNoReverse speedLimiter;
    public RotationTracker rotationTracker;

    private Vector3 frontPt;
    private Vector3 backPt;
    public float scareRadius = 10;
    /// <summary>
    /// Multiplier for the exit radius, so the flag cannot flicker at the edge. With the defaults,
    /// scared turns on under 10 units and turns off only beyond 11.
    /// </summary>
    public float scareSettleRadiusPercent = 1.1f;
    public float runSpeed = 5;

    /// <summary>
    /// Local probe points in front of and behind the body; the ground hits below them set its
    /// pitch.
    /// </summary>
    public Vector3 frontOffsetLocal = new Vector3(0,0,1);
    public Vector3 backOffsetLocal = new Vector3(0,0,-1);

    /// <summary>
    /// World velocity from the last Update: the tracked heading times the current speed along local
    /// z.
    /// </summary>
    public Vector3 velocity = new Vector3(0,0,1);

    public bool drawGizmos = true;
    /// <summary>
    /// Null until the first UpdateOrientation; a failed cast stores its empty result here, so
    /// gizmos draw only the hits that landed.
    /// </summary>
    private RaycastHit? frontHit;
    private RaycastHit? backHit;

    // Use this for initialization
    void Start ()
    {
        if (moveTransform == null)
        {
            moveTransform = transform;
        }

        if (moveAnimator == null)
        {
            moveAnimator = GetComponent<Animator>();
        }

        if (scareTransform == null)
        {
            scareTransform = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform;
        }

        // Seeds the tracker with the starting facing, so the first fleeing turn begins from where
        // the body already points.
        rotationTracker.current = moveTransform.rotation;
    }

    void UpdateOrientation()
    {
        Vector3 dir = Vector3.down;
        frontHit = Utils.RaycastWorld(frontPt, dir, 1000, 1000000);
        backHit = Utils.RaycastWorld(backPt, dir, 1000, 1000000);
        // If either ray misses, the rotation from Update is kept unchanged for this frame.
        if (!frontHit.HasValue || !backHit.HasValue)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("RaycastHit failed for: " + name);
            }
            return;
        }
        // Forward runs from the back hit to the front hit with world up. A front hit 1 unit higher
        // over 2 horizontal units pitches the nose up about 26.6 degrees.
        Vector3 target = (frontHit.Value.point - backHit.Value.point).normalized;
        moveTransform.rotation = Quaternion.LookRotation(target, -dir); 
    }

    protected virtual void Update ()
    {
        // Kept so the Running bool is sent only when it changes.
        bool lastRunning = running;

        Vector3 dirToScare = Vector3.zero;
        // With no scareTransform these stay zero and scared keeps its current value.
        float distToScare = 0;
        if (scareTransform != null)
        {
            // Points from the threat to this body, so turning toward it makes the body run away.
            dirToScare = moveTransform.position - scareTransform.position;
            distToScare = dirToScare.magnitude;
            if (!scared)
            {
                if (distToScare < scareRadius)
                {
                    scared = true;
                }
            } else
            {
                if (distToScare > scareRadius * scareSettleRadiusPercent)
                {
                    scared = false;
                }
            }
        }


        // Movement detection measures this component's own transform, which is moveTransform
        // unless another one was assigned.
        Vector3 lastPosition = transform.position;
        float speed = 0;
        if (scared)
        {
            // Quadratic falloff from 1 at the threat to 0 at scareRadius. At 5 units with radius
            // 10 this gives (1 - 0.5)^2 = 0.25. Between the entry and exit radii it is 0, so a
            // scared body slows while it settles.
            float intensity = Mathf.Pow(1 - Mathf.Clamp01(distToScare / scareRadius), 2);

            speedLimiter.StepToTargetVelocityByScaling(intensity, Time.deltaTime);
            Quaternion dir = Utils.LookRotationUpPriority(dirToScare.normalized, Vector3.up);
            rotationTracker.Update(dir, Time.deltaTime, false);
        } else
        {
            // When calm, the target is scaled to 0 and the limiter winds the speed down.
            speedLimiter.StepToTargetVelocityByScaling(0, Time.deltaTime);
        }


        speed = speedLimiter.velocity;
        velocity = rotationTracker.current * new Vector3(0, 0, speed);

        // Below this speed the heading and position are left alone, which also keeps a zero
        // velocity out of the look rotation.
        if (speed > 0.00001f)
        {
            // Yaw-only heading; UpdateOrientation adds pitch afterward.
            moveTransform.rotation = Utils.LookRotationUpPriority(velocity.normalized, Vector3.up);
            moveTransform.position = Utils.RaycastMoveWorldSpace(moveTransform.position, velocity * Time.deltaTime, Vector3.down, 2, 0.001f, 1000);
        }

        running = speed > runSpeed;

        // Probe points are recomputed after the move so the rays start above the new position.
        frontPt = moveTransform.TransformPoint(frontOffsetLocal);
        backPt = moveTransform.TransformPoint(backOffsetLocal);

        UpdateOrientation();

        // Recomputed again after tilting so the gizmos show the probes where they now sit.
        frontPt = moveTransform.TransformPoint(frontOffsetLocal);
        backPt = moveTransform.TransformPoint(backOffsetLocal);

        Vector3 newPosition = transform.position;
        Vector3 finalDiff = newPosition - lastPosition;
        float distance = finalDiff.magnitude;

        bool lastTickMoving = moving;
        // Hysteresis: motion starts above 0.0002 units per frame and stops only below 0.0001.
        if (moving)
        {
            if (distance < 0.0001f)
            {
                moving = false;
            }
        } else
        {
            if (distance > 0.0002f)
            {
                moving = true;
            }
        }
            
        if (lastTickMoving != moving) {
            moveAnimator.SetBool("Moving", moving);
        }

        if (running != lastRunning)
        {
            moveAnimator.SetBool("Running", running);
        }
    }

    /// <summary>
    /// Both start false; the animator hears about them only when they flip.
    /// </summary>
    bool moving;
    bool running;

    void OnDrawGizmos()
    {
        if (drawGizmos)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(frontPt, 0.1f);
            Gizmos.DrawWireSphere(backPt, 0.1f);
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(moveTransform.position, 0.1f);
            Gizmos.DrawLine(frontPt, backPt);

            Gizmos.color = Color.green;
            if (frontHit != null)
                Gizmos.DrawLine(frontHit.Value.point, frontHit.Value.point + frontHit.Value.normal);
            if (backHit != null)
                Gizmos.DrawLine(backHit.Value.point, backHit.Value.point + backHit.Value.normal);

            // Uses Unity's object-to-bool test, so a destroyed transform also counts as absent.
            if (scareTransform)
            {
                Gizmos.DrawWireSphere(moveTransform.position, scareRadius);
            }
        }
    }
}
