/*
 * Registry of navigation obstacles that answers movement queries. GetNearestObstacles fills a
 * results array supplied by the caller, so the caller sets its size. SafeMove and PlanPath both
 * take a move request and the target transform context.
 */
using UnityEngine;
using System.Collections.Generic;
 
public interface INavigationScene {
    void Reset();
 
    void AddObstacle(INavigationBounds bounds);
    int GetNearestObstacles(Vector3 pt, float radius, INavigationBounds[] results);
    IEnumerable<INavigationBounds> GetAllObstacles();
 
    Vector3 SafeMove(MoveRequest moveRequest, ITargetTransformContext context);
    INavPath PlanPath(MoveRequest moveRequest, ITargetTransformContext context);
}
