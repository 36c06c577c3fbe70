/*
 * Classifies the ground beneath a body on a globe. The direction from the world origin becomes
 * latitude and longitude, which sample an equirectangular surfaceTypeMap. The red channel becomes
 * waterDepthRatio. An alpha above 0.01 marks water, unless a downward ray hits the glacier layer,
 * in which case the spot counts as land. Ice is always set to 0.
 */
using UnityEngine;

public class GlobeAreaSurfaceType : MonoBehaviour, IAreaSurfaceTypeProvider
{
    public AreaSurfaceType areaSurfaceType = new AreaSurfaceType();
    public Texture2D surfaceTypeMap;
    public LayerMask glaciersLayerMask;
    public GameObject areaSurfaceGameObject;

    Color SurfaceSample(Vector3 normalizedPosition)
    {
        // For a unit vector, y gives latitude from -pi/2 to pi/2, and Atan2 gives longitude from
        // -pi to pi. Both map to 0 to 1, so a point on +x gives uv (0.5, 0.5).
        float lat = Mathf.Asin(normalizedPosition.y);
        float lon = Mathf.Atan2(normalizedPosition.z, normalizedPosition.x);

        Vector2 uv;
        uv.x = (lon + Mathf.PI) / (2 * Mathf.PI);
        uv.y = (lat + Mathf.PI / 2) / Mathf.PI;

        // R: Ocean Depth
        // A: Land/Water Mask

        int ux = Mathf.RoundToInt(surfaceTypeMap.width * uv.x);
        int uy = Mathf.RoundToInt(surfaceTypeMap.height * uv.y);
        Color fromColor = surfaceTypeMap.GetPixel(ux, uy);
        return fromColor;
    }

    // Update is called once per frame
    void Update()
    {
        if (surfaceTypeMap == null)
        {
            return;
        }

        Vector3 dir = transform.position.normalized;
        Color sample = SurfaceSample(dir);

        areaSurfaceType.waterDepthRatio = sample.r;

        // Starts 100 units above the body and looks down along its own up axis, up to 1000 units.
        Ray ray = new Ray(transform.position + transform.up * 100, -transform.up);
        RaycastHit hit = new RaycastHit();
        // Reset each frame; it is set only when the glacier ray hits something.
        areaSurfaceGameObject = null;
        // Short-circuit: the glacier ray is cast only over water-mask pixels, so over land the
        // surface object stays null.
        if (sample.a > 0.01f && !Physics.Raycast(ray, out hit, 1000, glaciersLayerMask))
        {
            areaSurfaceType.Land = 0;
            areaSurfaceType.Water = 1;
            areaSurfaceType.Ice = 0;
        } else
        {
            areaSurfaceType.Land = 1;
            areaSurfaceType.Water = 0;
            areaSurfaceType.Ice = 0;
        }
        // A RaycastHit that never hit has no transform, so this test also covers a miss.
        if (hit.transform != null)
            areaSurfaceGameObject = hit.transform.gameObject;
    }

    public IAreaSurfaceType AreaSurfaceType { get { return areaSurfaceType; } }

    public GameObject AreaSurfaceGameObject { get { return areaSurfaceGameObject; } }
}
