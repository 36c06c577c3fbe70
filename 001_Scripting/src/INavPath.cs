/*
 * Route from Start to End with total length Distance. MoveByDistance advances along it and reports
 * position, direction and whether the destination was reached.
 */
using UnityEngine;

public interface INavPath {
        Vector3 Start { get; }
        Vector3 End { get; }
        float Distance { get; }
        float MoveByDistance(float startDistance, float distanceToTravel, out Vector3 pos, out Vector3 direction, out bool destReached);
        void DrawGizmo();
    }
