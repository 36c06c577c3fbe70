using UnityEngine;

/// <summary>
/// Keeps a set of water planes riding on a surface near their anchors; each plane grows in when its
/// anchor comes within draw radius, pulses while drawn, and shrinks out and hides once it leaves.
/// </summary>
public class MultiLocalWaterPlanes : MonoBehaviour
{

    public Transform surfaceTransform;
    public FloorCollider floorCollider;
    public bool projectAlongGroundNormal;
    public LayerMask raycastLayerMask;

    public WaterPlaneInfo[] waterPlanes;

    /// <summary>
    /// Every plane starts hidden at zero scale and "at target", so nothing animates until an anchor
    /// first comes inside its draw radius.
    /// </summary>
    void Start()
    {
        //get short refs variables
        floorCollider = FindObjectOfType<FloorCollider>();

        raycastLayerMask = Utils.worldRayCastMask;

        for (int i = 0; i < waterPlanes.Length; i++)
        {
            if (waterPlanes[i].attachTo == null)
            {
                // With no anchor set, the plane follows its own parent.
                waterPlanes[i].attachTo = waterPlanes[i].transform.parent;
            }

            if (waterPlanes[i].meshRender == null)
            {
                // Assumes the first child carries the renderer; a plane with no children throws
                // here.
                waterPlanes[i].meshRender = waterPlanes[i].transform.GetChild(0).GetComponent<MeshRenderer>();
            }

            waterPlanes[i].meshRender.enabled = false;


            // The authored x scale is kept as the full grown size; only x is read, so planes are
            // treated as uniformly scaled.
            waterPlanes[i].initialScale = waterPlanes[i].transform.localScale.x;
            waterPlanes[i].startScale = waterPlanes[i].transform.localScale.x;
            waterPlanes[i].targetScale = waterPlanes[i].transform.localScale.x;

            waterPlanes[i].transform.localScale = Vector3.zero;

            waterPlanes[i].turnOnFadeWhenDone = false;
            waterPlanes[i].turnOffDrawWhenDone = false;


            waterPlanes[i].atTargetScale = true;
        }

    }

    /// <summary>
    /// Takes the plane by ref because WaterPlaneInfo is written back into the array; a copy would
    /// lose draw state between frames.
    /// </summary>
    void UpdateWaterPlaneInfo(ref WaterPlaneInfo wp, Vector3 yAxis, Vector3 oldSurfaceTransformPosition, Vector3 cameraForward, float worldToLocalScale)
    {
        // Drops the anchor onto the plane through the depth-adjusted surface point with normal
        // yAxis, then lifts it by surfaceOffset.
        Vector3 projectedPosition = Vector3.ProjectOnPlane(wp.attachTo.position - oldSurfaceTransformPosition, yAxis) + oldSurfaceTransformPosition;
        projectedPosition += yAxis * wp.surfaceOffset;
        wp.transform.position = projectedPosition;

        Vector3 up = yAxis;

        //need to project it onto y plane again or it might be off due to the bone calculations that may
        //not have run yet
        if (projectAlongGroundNormal)
        {
            RaycastHit hit;
            // Casts down from 10 units above along the plane's own up, so the hit normal comes
            // from the ground under the plane; on a miss the rotation from the previous frame
            // stays.
            if (Physics.Raycast(new Ray(wp.transform.position + wp.transform.up * 10, -wp.transform.up), out hit, 1000, raycastLayerMask))
            {
                up = hit.normal;
                wp.transform.rotation = Utils.LookRotationUpPriority(cameraForward, up);
            }
        }
        else
        {
            wp.transform.rotation = surfaceTransform.rotation;
        }


        // Distance is turned into the parent's local units so drawRadius is compared in the same
        // units it was authored in.
        wp.distanceToSurface = (wp.transform.position - wp.attachTo.position).magnitude * worldToLocalScale;

        //if draw then check to see if we are out of draw radius, else check to see if we are inside draw radius
        if (wp.draw)
        {

            //if player is out of the draw radius * the exit percent, stop drawing start scaling down
            if (wp.distanceToSurface > wp.drawRadius * wp.exitPercent)
            {

                // Hiding uses drawRadius * exitPercent while showing uses drawRadius; with
                // exitPercent above 1 this gap keeps a plane from flickering at the edge.
                wp.draw = false;



                //lerp the scale to the smaller scale over time
                wp.startScale = wp.transform.localScale.x;
                wp.targetScale = 0;
                wp.startTime = Time.time;

                wp.turnOnFadeWhenDone = false;
                wp.turnOffDrawWhenDone = true;
                wp.atTargetScale = false;
            }
            else
            {
                //modulate the scale of each water plane over time
                float scaleRange = wp.scaleEnd - wp.scaleStart;
                // Pulse scale is scaleStart + (scaleEnd - scaleStart) * 0.5 * sin, e.g. start 1,
                // end 2 swings between 0.5 and 1.5, not between start and end.
                float sine = Mathf.Sin(Time.time * wp.speed);
                sine *= 0.5f;
                float sineOffset = scaleRange * sine;
                float currentScale = wp.scaleStart + sineOffset;
                wp.transform.localScale = new Vector3(currentScale, currentScale, currentScale);

            }

        }
        else
        {
            //it is currently off, see if we are close enough to draw it
            if (wp.distanceToSurface < wp.drawRadius)
            {

                // The renderer is shown right away so the grow-in is visible; on the way out it is
                // hidden only after the shrink ends.
                wp.draw = true;
                wp.meshRender.enabled = true;

                //lerp the scale to the larger scale over time
                wp.startScale = wp.transform.localScale.x;
                wp.targetScale = wp.initialScale;
                wp.startTime = Time.time;

                wp.turnOnFadeWhenDone = true;
                wp.turnOffDrawWhenDone = false;
                wp.atTargetScale = false;

            }
        }




        //update scale over time
        if (!wp.atTargetScale)
        {
            float elapsedTime = Time.time - wp.startTime;
            // perc is the fraction of updateScalingTime used; at 0 scaling time it becomes
            // infinite and jumps straight to the target.
            float perc = elapsedTime / wp.updateScalingTime;


            if (perc >= 1)
            {

                if (wp.turnOnFadeWhenDone)
                {
                    wp.turnOnFadeWhenDone = false;
                }

                if (wp.turnOffDrawWhenDone)
                {
                    wp.meshRender.enabled = false;
                    wp.turnOffDrawWhenDone = false;
                }

                wp.atTargetScale = true;
                // Snaps to the exact target so Lerp leaves no rounding gap, and zero scale really
                // reaches zero.
                wp.transform.localScale = new Vector3(wp.targetScale, wp.targetScale, wp.targetScale);

            }
            else
            {
                float newScale = Mathf.Lerp(wp.startScale, wp.targetScale, perc);
                wp.transform.localScale = new Vector3(newScale, newScale, newScale);
            }
        }


    }

    void Update()
    {



        // Column 1 of the matrix is the surface's world Y axis, used as the plane normal.
        Vector3 yAxis = surfaceTransform.localToWorldMatrix.GetColumn(1).normalized;


        //NOTE:  make sure you have set this in the editor to have DOWN as the transform Y axis or it will be floating
        Vector3 oldSurfaceTransformPosition = surfaceTransform.position + surfaceTransform.up * floorCollider.SmoothedCurrentDepth;


        // Column 2 is the camera's world forward, used as the look direction when aligning planes
        // to the ground normal.
        Vector3 cameraForward = Camera.main.transform.localToWorldMatrix.GetColumn(2).normalized;

        //figure out the local to world scale ratio so we know how big draw radius really is?
        //this could probably be simplified...  whatever
        float worldToLocalScale = waterPlanes[0].transform.parent.worldToLocalMatrix.MultiplyVector(Vector3.forward).magnitude;

        //update all the water planes
        for (int i = 0; i < waterPlanes.Length; i++)
        {
            UpdateWaterPlaneInfo(ref waterPlanes[i], yAxis, oldSurfaceTransformPosition, cameraForward, worldToLocalScale);

        }
    }
}
