/*
 * Base driver for ground creatures. Subclasses supply a direction and a speed by overriding
 * UpdateVelocityDir and UpdateSpeed; both are zero here. Update then replaces the direction in two
 * cases. If the body drifts past boundRadius on the XZ plane, it heads back toward the world
 * origin at mid speed for a short random time. If it is inside a lake bound, it steers along the
 * lake. The result goes to NPCMover.Update, and front and back downward raycasts then tilt
 * mover.transform along the ground. Start collects the lake bounds once when avoidLakes is set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FrontBackMoverBase : MonoBehaviour
{
    public NPCMover mover;

    public Vector3 frontOffsetLocal = new Vector3(0,0,1);
    public Vector3 backOffsetLocal = new Vector3(0,0,-1);
    public float boundRadius = 100;
    public bool avoidLakes = true;

    private Vector3 frontPt;
    private Vector3 backPt;
    /// <summary>
    /// Null until the first UpdateOrientation; protected so subclasses can read the latest ground
    /// hits.
    /// </summary>
    protected RaycastHit? frontHit;
    protected RaycastHit? backHit;

    private bool movingAwayFromEdge;
    /// <summary>
    /// Time.time at which the return toward the centre ends.
    /// </summary>
    private float moveAwayFromEdgeEndTime;

    private LakeBounds[] lakeBounds;

    protected virtual void Start()
    {
        if (avoidLakes)
        {
            List<LakeBounds> bounds = new List<LakeBounds>();
            // Needs a scene object named "Lake Bounds" whose children carry LakeBounds components.
            GameObject parent = GameObject.Find("Lake Bounds");
            foreach (Transform t in parent.transform)
            {
                bounds.Add(t.gameObject.GetComponent<LakeBounds>());
            }
            lakeBounds = bounds.ToArray();
        }
    }

    void UpdateOrientation()
    {
        Vector3 dir = Vector3.down;
        frontHit = Utils.RaycastWorld(frontPt, dir, 1000, 1000000);
        backHit = Utils.RaycastWorld(backPt, dir, 1000, 1000000);
        if (!frontHit.HasValue || !backHit.HasValue)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("RaycastHit failed for: " + name);
            }
            return;
        }
        Vector3 target = (frontHit.Value.point - backHit.Value.point).normalized;
        mover.transform.rotation = Quaternion.LookRotation(target, -dir); 
    }

    /// <summary>
    /// Subclasses return the desired travel direction. The base returns zero, so it moves only when
    /// the edge or lake logic steers it.
    /// </summary>
    protected virtual Vector3 UpdateVelocityDir()
    {
        return Vector3.zero;
    }

    protected virtual float UpdateSpeed()
    {
        return 0;
    }

    protected virtual void Update ()
    {
        Vector3 dir = UpdateVelocityDir();

        float speed = UpdateSpeed();


        if (!movingAwayFromEdge)
        {
            Vector3 pos = transform.position;
            // Height is dropped so the bound is a vertical cylinder. At (80, 50, 70) with radius
            // 100: 6400 + 4900 = 11300 >= 10000, so the return starts.
            pos.y = 0;
            if (pos.sqrMagnitude >= boundRadius * boundRadius)
            {
                movingAwayFromEdge = true;
                // Integer arguments use the int overload with an exclusive maximum, so the
                // duration is 2 or 3 seconds.
                moveAwayFromEdgeEndTime = Time.time +  UnityEngine.Random.Range(2, 4);
            }
        }

        if (movingAwayFromEdge)
        {
            if (Time.time > moveAwayFromEdgeEndTime)
            {
                movingAwayFromEdge = false;
            } else
            {
                // Points from the body toward the world origin.
                dir = -transform.position;
                // Mid-range speed, e.g. min 2 and max 6 give 4.
                speed = (mover.minSpeed + mover.maxSpeed) / 2;
            }
        }

        if (avoidLakes)
        {
            // The first lake whose radius contains the body wins and overrides even the edge
            // return; only the direction changes, not the speed.
            foreach (var bound in lakeBounds)
            {
                Vector3 dirOfLake = bound.transform.position - transform.position;
                if (dirOfLake.sqrMagnitude < bound.radius * bound.radius)
                {
                    // Crossing the direction to the lake with up gives a horizontal perpendicular,
                    // so the body circles the lake instead of entering it.
                    dir = Vector3.Cross(dirOfLake.normalized, Vector3.up);
                    break;
                }
            }
        }




        mover.Update(dir, speed, Time.deltaTime);
        // Probe points follow the body after the move so the rays sample the ground beneath its
        // new position.
        frontPt = mover.transform.TransformPoint(frontOffsetLocal);
        backPt = mover.transform.TransformPoint(backOffsetLocal);
        UpdateOrientation();
        
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(frontPt, 0.1f);
        Gizmos.DrawWireSphere(backPt, 0.1f);
        Gizmos.color = Color.white;
        if (mover.transform != null)
        {
            Gizmos.DrawWireSphere(mover.transform.position, 0.1f);
        }
        Gizmos.DrawLine(frontPt, backPt);

        Gizmos.color = Color.green;
        if (frontHit != null)
            Gizmos.DrawLine(frontHit.Value.point, frontHit.Value.point + frontHit.Value.normal);
        if (backHit != null)
            Gizmos.DrawLine(backHit.Value.point, backHit.Value.point + backHit.Value.normal);
    }
}
