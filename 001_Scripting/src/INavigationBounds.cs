/*
 * Navigation obstacle: a bounding sphere in navigation space, a hit test against a move request,
 * and two ways past a hit, either an adjusted move or a path.
 */
using UnityEngine;
 
public interface INavigationBounds {
    bool Enabled { get; }
    Vector3 NavSpacePosition { get; }
    float NavBoundingSphereRadius { get; }
    IntersectionResult GetIntersection(MoveRequest moveRequest);
    MoveRequest MoveAround(MoveRequest moveRequest, IntersectionResult res);
    INavPath NavAround(MoveRequest moveRequest, IntersectionResult res);
}
