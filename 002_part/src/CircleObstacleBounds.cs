using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Round obstacle on the XZ plane that detects hits and builds paths around itself.
/// </summary>
public class CircleObstacleBounds : MonoBehaviour, INavigationBounds, ICircleNavigationBounds
{

    /// <summary>
    /// Makes it so it only directly goes to the dest if both the dest and the source are inside the bounds
    /// otherwise it just moves along same angle
    /// </summary>
    public bool directNavWhenBothInside;
    public bool disable;
    public float localRadius = 1;

    public bool twoD = true;

    public bool Enabled
    {
        get
        {
            return isActiveAndEnabled;
        }
    }
    public Vector3 NavSpacePosition
    {
        get
        {
            // Height is dropped so all navigation is flat on the XZ plane.
            return new Vector3(transform.position.x, 0, transform.position.z);
        }
    }
    public float NavBoundingSphereRadius
    {
        get
        {
            //scale the local radius up or down
            float scale = transform.localToWorldMatrix.GetColumn(0).magnitude;
            return localRadius*scale;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        //draw in the bottom view
        Gizmos.DrawWireSphere(NavSpacePosition, NavBoundingSphereRadius);
    }

    //Slows when the angle is closer to tangent ranges between 0% and 100% slow based on tangency
    [Range(0, 1)]
    public float slowMaxPercent = .95f;

    /// <summary>
    /// Return -infintity if it does not intersect, returns the short time that it does intersect
    /// </summary>
    /// <returns></returns>
    public static float GetSphereIntersection(Vector3 c, float radius, Vector3 p, Vector3 v)
    {
        // Solves |p + v t - c|^2 = r^2 as a t^2 + b t + constantTerm = 0 and returns the smaller
        // root; with zero v, a is 0 and the result is not finite.
        float a = v.x * v.x + v.y * v.y + v.z * v.z;
        float b = 2 * (p.x * v.x + p.y * v.y + p.z * v.z - v.x * c.x - v.y * c.y - v.z * c.z);

        float c1 = p.x * p.x - 2 * p.x * c.x + c.x * c.x;
        float c2 = p.y * p.y - 2 * p.y * c.y + c.y * c.y;
        float c3 = p.z * p.z - 2 * p.z * c.z + c.z * c.z;
        float c4 = -radius * radius;

        float constantTerm = c1 + c2 + c3 + c4;

        float inside = (b * b) - (4 * a * constantTerm);

        float noIntersection = float.NegativeInfinity;
        if (inside >= 0)
        {
            float t = (-b - Mathf.Sqrt(inside)) / (2 * a);
            float t2 = (-b + Mathf.Sqrt(inside)) / (2 * a);

            return t > t2 ? t2 : t;
        }

        return noIntersection;


    }

    public bool InSphere(Vector3 pos, float sphereRadius)
    {
        return (pos - NavSpacePosition).magnitude < sphereRadius;
    }

    public Vector3 ProjectOnToSphere(Vector3 pos, float sphereRadius)
    {
        Vector3 dest = pos - NavSpacePosition;
        return NavSpacePosition + dest.normalized * sphereRadius;
    }

    private void TangentPoints(Vector3 pt, Vector3 circleCenter, float radius, out Vector3 t1, out Vector3 t2)
    {
        Vector3 diff = circleCenter - pt;
        float dist = diff.magnitude;

        //use sine becasue the hypotenuse is known, and the small triangle's angle is known in these circumstance
        float angle = Mathf.Asin(radius / dist);
        float degrees = angle * Mathf.Rad2Deg;

        var rot = Quaternion.AngleAxis(degrees, Vector3.up);
        var rot2 = Quaternion.AngleAxis(degrees, -Vector3.up);

        var res1 = (rot * diff) + pt;
        var res2 = (rot2 * diff) + pt;

        //we need to get a new hypotenuse because our unit circle is not unit
        float unitHyp = dist * Mathf.Cos(angle);

        t1 = ((res1 - pt).normalized * unitHyp) + pt;
        t2 = ((res2 - pt).normalized * unitHyp) + pt;

    }

    public IntersectionResult GetIntersection(MoveRequest moveRequest)
    {
        if (disable)
        {
            return IntersectionResult.NoIntersection;
        }

        //sphere collision distance
        float dist = NavBoundingSphereRadius + moveRequest.playerRadius;


        //we subtract a little from the source becasue otherwise we assume that we stopped at the boundary of the other shape
        Vector3 source = moveRequest.source - moveRequest.direction * backupAmount;

        float intersection = GetSphereIntersection(NavSpacePosition, dist, source, moveRequest.direction);
        if (intersection < 0 || intersection > moveRequest.distance + backupAmount)
        {
            //we can still return true, becasue otherwise you could create a scenario where you
            //can move thorugh it

            //if we are in the sphere, then call it a hit
            if (InSphere(moveRequest.source, dist) || InSphere(moveRequest.dest, dist))
            {
                return new IntersectionResult(ProjectOnToSphere(moveRequest.source, dist), (moveRequest.source - NavSpacePosition).normalized, this);
            }

            return IntersectionResult.NoIntersection;
        }
        else
        {
            Vector3 intersectPoint = source + moveRequest.direction * intersection;
            return new IntersectionResult(intersectPoint, (intersectPoint - NavSpacePosition).normalized, this);
        }
    }

    public float backupAmount = .01f;
    public float tangentOffsetPercent = .01f;
    public MoveRequest MoveAround(MoveRequest moveRequest, IntersectionResult res)
    {
        //see if we are inside then move us outside first
        float dist = moveRequest.playerRadius + NavBoundingSphereRadius;


        if (InSphere(moveRequest.source, dist))
        {
            Vector3 newPos = res.hitPoint;
            Vector3 diff = newPos - moveRequest.source;
            moveRequest.source = newPos;
            moveRequest.dest += diff;
        }


        //NV (normal vec) dot (-direction) is the amount of tangency, 0 being total tangency (slow down) 1 being not tangency at all (no slow no change in direction)
        float angleDot = Vector3.Dot(res.normal, -moveRequest.direction) * slowMaxPercent;
        float slowPercent = Mathf.Clamp01(1 - angleDot);

        Vector3 sourceVector = (res.hitPoint - NavSpacePosition).normalized;

        // The two perpendiculars to the direction in the XZ plane; the one nearer the hit point
        // sets which way to go round.
        Vector3 tan = Vector3.Cross(moveRequest.direction, Vector3.up).normalized;
        Vector3 otherTan = Vector3.Cross(moveRequest.direction, Vector3.down).normalized;

        Vector3 tanPoint = tan * NavBoundingSphereRadius + NavSpacePosition;
        Vector3 otherTanPoint = otherTan * NavBoundingSphereRadius + NavSpacePosition;

        float tanP1 = Vector3.Distance(res.hitPoint, tanPoint);
        float tanP2 = Vector3.Distance(res.hitPoint, otherTanPoint);

        Vector3 usedTan;
        Vector3 usedTanPoint;
        if (tanP1 < tanP2)
        {
            usedTan = tan;
            usedTanPoint = tanPoint;
        }
        else
        {
            usedTan = otherTan;
            usedTanPoint = otherTanPoint;
        }

        float distanceToTangentDest = (res.hitPoint - moveRequest.dest).magnitude;
        float amountToRotate = distanceToTangentDest * slowPercent;
        float rotationAmount = Vector3.Angle(sourceVector, usedTan);
        // Arc length from the hit point to the tangent point, angle in radians times radius.
        float distanceToMove = rotationAmount * Mathf.Deg2Rad * NavBoundingSphereRadius;

        if (distanceToMove < amountToRotate)
        {
            //distance to move is the distance around the circle we get when rotating by rotationAmount
            //I used a linear approx to determine the distance
            float resultDistance = moveRequest.distance - distanceToMove * (1 - slowPercent + 1);
            // Tangent point pushed out by the player radius plus tangentOffsetPercent of it so the
            // next move starts just clear of the circle.
            Vector3 newDest = usedTanPoint + usedTan * (moveRequest.playerRadius * (1 + tangentOffsetPercent));
            Vector3 updatedDest = newDest + moveRequest.direction * resultDistance;
            return new MoveRequest(newDest, updatedDest, moveRequest.playerRadius);
        }

        float rotationAngle = amountToRotate / NavBoundingSphereRadius * Mathf.Rad2Deg;

        Vector3 direction = Vector3.Cross(sourceVector, usedTan).normalized;
        // Sign is picked from the cross product so the rotation turns toward the chosen tangent
        // side.
        if (Vector3.Dot(Vector3.up, direction) < 0)
        {
            rotationAngle = -rotationAngle;
        }

        var rot = Quaternion.AngleAxis(rotationAngle, Vector3.up);

        Vector3 updatedSource = (rot * (sourceVector * (NavBoundingSphereRadius + moveRequest.playerRadius))) + NavSpacePosition;

        return new MoveRequest(updatedSource, moveRequest.playerRadius);
    }

    public INavPath NavAround(MoveRequest moveRequest, IntersectionResult res)
    {

        Debug.Log("Navigating around circle obstacle");
        float boundsPadding = .00001f;
        // A little padding keeps points projected onto the circle from testing as inside again.
        float dist = moveRequest.playerRadius + NavBoundingSphereRadius + boundsPadding;

        Vector3 tanPoint1;
        Vector3 tanPoint2;
        bool sourceInside = false;
        bool destInside = false;

        Vector3 source = moveRequest.source;
        Vector3 dest = moveRequest.dest;
        if (InSphere(moveRequest.source, dist))
        {
            sourceInside = true;
            moveRequest.source = ProjectOnToSphere(moveRequest.source, dist);
        }
        if (InSphere(moveRequest.dest, dist))
        {
            destInside = true;
            moveRequest.dest = ProjectOnToSphere(moveRequest.dest, dist);
        }

        if (sourceInside && destInside)
        {
            Debug.LogWarning("source and dest were both inside the collision sphere!");
            //this should hopefully not happen, because collisions are either secondary travel points,
            //in this case we are heading towards the circle, and therefore the source and dest are both outside

            //otherwise they are the result of travelling around a circle, in which case they would be outside

            //the only way I can go to a collision is either if something is moved into me, or I setup a path to inside me
            //if something is moved into me, then it just means I will be pushed out

            //if it is the result of something travelling around me then everything should be fine

            //I think if we just path to the destination then we will travel around this circle
            return new LinearNavPathSegment(source, dest);
        }

        // If exactly one end was inside and the projected straight line no longer hits, the path
        // is legs in and out plus the straight line.
        if (destInside || sourceInside)
        {
            var intersection = GetIntersection(moveRequest);
            if (!intersection.hit)
            {
                List<INavPath> path = new List<INavPath>();

                if (sourceInside)
                {
                    path.Add(new LinearNavPathSegment(source, moveRequest.source));
                }
                path.Add(new LinearNavPathSegment(moveRequest.source, moveRequest.dest));
                if (destInside)
                {
                    path.Add(new LinearNavPathSegment(moveRequest.dest, dest));
                }

                return new AggregatePath(path);
            }
        }





        Vector3 result1;
        //tangent point
        if (sourceInside)
        {
            result1 = moveRequest.source;
        }
        else
        {
            TangentPoints(moveRequest.source, NavSpacePosition, dist, out tanPoint1, out tanPoint2);
            // Of the two tangents from the source, the one nearer the destination begins the
            // shorter way round.
            result1 = ClosestPoint(tanPoint1, tanPoint2, moveRequest.dest);

            //means we won't be intersecting when we are going in a direction away from the circle
            if (destInside && ClosestPoint(result1, moveRequest.dest, moveRequest.source) == moveRequest.dest)
            {
                List<INavPath> result = new List<INavPath>();
                if (sourceInside)
                {
                    result.Add(new LinearNavPathSegment(source, moveRequest.source));
                }

                Vector3 fromDestAndSource = moveRequest.source - moveRequest.dest;
                // Skips a near-zero straight segment when source and dest coincide.
                if (fromDestAndSource.magnitude > .00001f)
                {
                    result.Add(new LinearNavPathSegment(moveRequest.source, moveRequest.dest));
                }

                if (destInside)
                {
                    result.Add(new LinearNavPathSegment(moveRequest.dest, dest));
                }


                return new AggregatePath(result);
            }
        }


        Vector3 result2;
        //tangent point
        if (destInside)
        {
            result2 = moveRequest.dest;
        }
        else
        {
            Vector3 destTan1, destTan2;
            TangentPoints(moveRequest.dest, NavSpacePosition, dist, out destTan1, out destTan2);
            result2 = ClosestPoint(destTan1, destTan2, result1);

            // Pushed out by a second padding so the arc end is clearly outside the circle.
            result2 = ProjectOnToSphere(result2, dist + boundsPadding);
        }

        LinearNavPathSegment tangent1 = new LinearNavPathSegment(moveRequest.source, result1);
        // Path is a straight line to the first tangent point, then an arc to the second, plus a
        // leg back inward when the real destination was inside.
        CircleNavPath circleResult = new CircleNavPath(result1, result2, NavSpacePosition, dist);
        if (destInside)
        {

            return new AggregatePath(new List<INavPath>() { tangent1, circleResult, new LinearNavPathSegment(result2, dest) });
        }


        return new AggregatePath(new List<INavPath>() { tangent1, circleResult });
    }

    private Vector3 ClosestPoint(Vector3 a, Vector3 b, Vector3 pt)
    {
        // Ties go to a.
        return Vector3.Distance(a, pt) <= Vector3.Distance(b, pt) ? a : b;
    }
}
