/*
 * Keeps a flat list of obstacle bounds and answers navigation queries against it: nearest-obstacle
 * and sphere-overlap lookups, a single collision-avoiding move, and multi-segment path planning.
 * SafeMove and PlanPath share one step. An overlap test around a sphere enclosing the move, padded
 * by the player radius, narrows the candidates. GetClosestIntersection then picks the hit nearest
 * the move's source, and the hit bounds decide how to go around it. The distances and
 * overlapResults buffers are reused between calls and are resized when the obstacle count changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Simple2dNavigationScene : INavigationScene
{
    List<INavigationBounds> obstacles = new List<INavigationBounds>();

    /// <summary>
    /// Scratch buffer for SphereOverlapTest in SafeMove and PlanPath, kept at the obstacle count by
    /// EnsureOverlapResultsAllocated.
    /// </summary>
    INavigationBounds[] overlapResults;

    // need distances cached incase allocs are an issue?
    float[] distances;

    public Simple2dNavigationScene()
    {
    }

    public void Reset()
    {
        this.obstacles.Clear();
        // Dropping distances makes the next GetNearestObstacles allocate an array that matches the
        // new obstacle count.
        this.distances = null;
    }

    public void AddObstacle(INavigationBounds bounds)
    {
        this.obstacles.Add(bounds);
        this.distances = null;
    }

    /// <summary>
    /// Picks the enabled obstacle with the smallest cached distance. With resetDistance it sets
    /// that entry to float.MaxValue, so repeated calls return the next-nearest obstacle each time.
    /// </summary>
    private INavigationBounds GetMinDistanceBounds(bool resetDistance = true)
    {
        float minDist = float.MaxValue;
        int minIdx = -1;
        for (int i=0; i < obstacles.Count; ++i)
        {
            if (distances[i] < minDist && obstacles[i].Enabled)
            {
                minIdx = i;
                minDist = distances[i];
            }
        }

        if (resetDistance)
        {
            distances[minIdx] = float.MaxValue;
        }

        return obstacles[minIdx];
    }

    /// <summary>
    /// Writes enabled obstacles into results, nearest first by distance from pt to each
    /// NavSpacePosition, and returns how many were written. radius plays no part in the selection.
    /// </summary>
    public int GetNearestObstacles(Vector3 pt, float radius, INavigationBounds[] results)
    {
        if (distances == null)
        {
            distances = new float[obstacles.Count];
        }

        int enabledCount = 0;
        for (int i=0; i < obstacles.Count; ++i)
        {
            // Disabled obstacles get a distance too, but GetMinDistanceBounds skips them through
            // its Enabled check.
            distances[i] = Vector3.Distance(pt, obstacles[i].NavSpacePosition);
            if (obstacles[i].Enabled)
            {
                ++enabledCount;
            }
        }

        // Capped by both sizes, e.g. 3 slots and 5 enabled obstacles gives 3 results.
        int n = Mathf.Min(results.Length, enabledCount);
        for (int i = 0; i < n; ++i)
        {
            results[i] = GetMinDistanceBounds(true);
        }

        return n;
    }

    public int SphereOverlapTest(Vector3 center, float radius, INavigationBounds[] results)
    {
        // An enabled obstacle is a hit when the two spheres overlap. For example, centres 3 apart
        // with radii 1 and 2.5 count as a hit, since 3 < 3.5. The scan stops once results is full.
        int allocations = Mathf.Min(results.Length, obstacles.Count);
        int numberAllocated = 0;
        for (int i=0; i< obstacles.Count; ++i)
        {
            if (!obstacles[i].Enabled)
            {
                continue;
            }

            float dist = Vector3.Distance(center, obstacles[i].NavSpacePosition);
            if (dist < radius + obstacles[i].NavBoundingSphereRadius)
            {
                results[numberAllocated++] = obstacles[i];
                if (numberAllocated >= allocations)
                {
                    break;
                }
            }
        }

        return numberAllocated;
    }

    void EnsureOverlapResultsAllocated()
    {
        // Reallocates only when the size differs, so repeated moves over an unchanged obstacle set
        // don't allocate.
        if (overlapResults == null || overlapResults.Length != obstacles.Count)
        {
            overlapResults = new INavigationBounds[obstacles.Count];
        }
    }

    /// <summary>
    /// Tests only the first count entries. Of the hits, the one whose hitPoint is closest to
    /// moveRequest.source wins; with no hit, NoIntersection is returned.
    /// </summary>
    public IntersectionResult GetClosestIntersection(MoveRequest moveRequest, INavigationBounds[] bounds, int count)
    {
        float minDist = float.MaxValue;
        IntersectionResult r = IntersectionResult.NoIntersection;
        for (int i=0; i< count; ++i)
        {
            INavigationBounds nb = bounds[i];
            IntersectionResult result = nb.GetIntersection(moveRequest);

            if (result.hit)
            {
                float d = Vector3.Distance(moveRequest.source, result.hitPoint);
                if (d < minDist)
                {
                    minDist = d;
                    r = result;
                }
            }
        }

        return r;
    }

    public Vector3 SafeMove(MoveRequest moveRequest, ITargetTransformContext context)
    {
        EnsureOverlapResultsAllocated();

        // The query sphere sits halfway along diff from the source, with half the move distance as
        // its radius. For example, source (0,0,0), diff (4,0,0) and distance 4 give centre (2,0,0)
        // and radius 2, plus playerRadius.
        Vector3 center = moveRequest.diff * 0.5f + moveRequest.source;
        float centerRadius = moveRequest.distance * 0.5f;

        int hits = SphereOverlapTest(center, centerRadius + moveRequest.playerRadius, overlapResults);
        if (hits == 0)
        {
            // no collision, no need to raycast this, but do it anyway, cant be more than 2d
            Vector3 up = -context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;
            return Utils.RaycastMoveWorldSpace(context.TargetTransform.position, moveRequest.diff, up);
        }

        IntersectionResult intersection = GetClosestIntersection(moveRequest, overlapResults, hits);
       
        if (!intersection.hit)
        {
            Vector3 up = -context.TargetTransform.localToWorldMatrix.GetColumn(1).normalized;
            return Utils.RaycastMoveWorldSpace(context.TargetTransform.position, moveRequest.diff, up);
        }

        // The hit bounds return an adjusted request. A zero distance means there is nothing left
        // to move, so its dest is the answer; otherwise SafeMove recurses until a request has zero
        // distance or meets no obstacle.
        MoveRequest request = intersection.bounds.MoveAround(moveRequest, intersection);
        if (request.distance == 0)
        {
            return request.dest;
        }
        else
        {
            return SafeMove(request, context);
        }
    }

    public INavPath PlanPath(MoveRequest moveRequest, ITargetTransformContext context)
    {
        List<INavPath> paths = new List<INavPath>();

        Vector3 startDest = moveRequest.dest;
        Vector3 startSource = moveRequest.source;

        EnsureOverlapResultsAllocated();
        int count = 0;
        // Caps the number of obstacle detours; reaching the cap abandons the planned segments.
        const int k_nodeCountDebugLimit = 10;

        while (count < k_nodeCountDebugLimit)
        {
            Vector3 center = moveRequest.diff * 0.5f + moveRequest.source;
            float centerRadius = moveRequest.distance * 0.5f;

            int hits = SphereOverlapTest(center, centerRadius + moveRequest.playerRadius, overlapResults);
            if (hits == 0)
            {
                // no more collisions, add path from now to destination and exit
                paths.Add(new LinearNavPathSegment(moveRequest.source, moveRequest.dest));
                break;
            }

            IntersectionResult intersection = GetClosestIntersection(moveRequest, overlapResults, hits);

            if (!intersection.hit)
            {
                // no more collisions, add path from now to destination and exit
                paths.Add(new LinearNavPathSegment(moveRequest.source, moveRequest.dest));
                break;
            }

            Debug.Log("Navigating around obstacle collision");
            INavPath pathSegment = intersection.bounds.NavAround(moveRequest, intersection);
            // Aggregate results are flattened, so paths holds only individual segments.
            if (pathSegment is AggregatePath)
            {
                paths.AddRange(((AggregatePath)pathSegment).PathSegments);
            }
            else
            {
                paths.Add(pathSegment);
            }

            count++;
            // Unity's Vector3 equality already allows a tiny error. The next branch bridges ends
            // within 0.0001 with a short linear segment.
            if (pathSegment.End == moveRequest.dest)
            {
                // end of path matches destination, end
                break;
            }
            else if (Vector3.Distance(pathSegment.End, moveRequest.dest) < 0.0001f)
            {
                // close enough, add small straight line segment to destination and end
                paths.Add(new LinearNavPathSegment(pathSegment.End, moveRequest.dest));
                break;
            }
            else
            {
                // make left over move request continue at end of this path segment
                moveRequest = new MoveRequest(pathSegment.End, moveRequest.dest, moveRequest.playerRadius);
            }
        }

        
        if (count == k_nodeCountDebugLimit)
        {
            // debug, something wrong is happening here if this causes to many issues, just return a straight line and log an error
            Debug.LogError("Navigation path node count matches debug limit, this is probably a bug! returning dummy linear path");
            // Falls back to one straight segment from the original source to the original
            // destination.
            return new LinearNavPathSegment(startSource, startDest);
        }

        // Every exit from the loop below the cap adds at least one segment, so paths is never
        // empty here.
        if (paths.Count > 1)
        {
            return new AggregatePath(paths);
        }

        return paths[0];
    }

    public IEnumerable<INavigationBounds> GetAllObstacles()
    {
        // Returns the live list rather than a copy, so later AddObstacle or Reset calls show
        // through it.
        return obstacles;
    }

}
