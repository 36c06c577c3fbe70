/*
 * Each frame, projects every bone's position onto a sphere of radius EarthSize around the world
 * origin and picks the bone lying nearest that sphere. The transform snaps to the projected point
 * and turns its up toward the outward radial only when that bone matches the one picked last
 * frame. When the closest bone changes, the frame only records the new index.
 */
using UnityEngine;
using System.Collections.Generic;

public class MultiTransformWaterPlane : MonoBehaviour
{

    public List<Transform> bones = new List<Transform>();

    public Vector3 previousSurfacePosition = Vector3.zero;


    float[] distances = new float[0];

    public SharedProperties sharedProperties;

    public int currentClosesBoneIndex = 0;

    void Update()
    {
        if (distances.Length != bones.Count)
        {
            distances = new float[bones.Count];
        }

        float closestDistance = float.MaxValue;
        // Stays -1 when bones is empty, and that -1 is then stored as the current index.
        int indexOfClosestPoint = -1;
        Vector3 closestPoint = Vector3.zero;
        Vector3 currentClosestPoint = Vector3.zero;

        for (int i = 0; i < bones.Count; i++)
        {
            var spot = (bones[i].position.normalized) * sharedProperties.EarthSize;
            if (i == currentClosesBoneIndex)
            {
                currentClosestPoint = spot;
            }

            // Equals the gap between the bone's distance from the origin and EarthSize; for
            // example, EarthSize 10 and a bone at distance 12 give 2.
            float distance = Vector3.Distance(spot, bones[i].position);

            if (distance < closestDistance)
            {
                closestDistance = distance;
                indexOfClosestPoint = i;
                closestPoint = spot;
            }

        }


        if (currentClosesBoneIndex != indexOfClosestPoint)
        {
            currentClosesBoneIndex = indexOfClosestPoint;
        }
        else
        {
            //We are already on the closest surface
            //rotate ourselves to the surface
            transform.position = closestPoint;
            Transform parent = transform;
            // Up is the radial direction from the origin, and the parent's local Z axis serves as
            // the forward hint.
            Quaternion surfaceRotation = Utils.LookRotationUpPriority(transform.parent.localToWorldMatrix.GetColumn(2), transform.position.normalized);
            transform.rotation = surfaceRotation;
            parent.rotation = surfaceRotation;
        }


        previousSurfacePosition = transform.position;

    }
}
