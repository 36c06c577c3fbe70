/*
 * Reports the surface under this object from a downward ray against Utils.envObjectsRayCastMask,
 * run in Update or FixedUpdate as updateMode selects. An Ice or Trampoline tag sets that amount to
 * 1 and the others to 0, any other hit counts as land, and AreaSurfaceGameObject becomes the hit
 * object.
 */
using UnityEngine;

public class TerrainSurfaceTypeProvider : MonoBehaviour, IAreaSurfaceTypeProvider {

    public UpdateMode updateMode;

    public AreaSurfaceType surfaceType = new AreaSurfaceType();

    public IAreaSurfaceType AreaSurfaceType {
        get { return surfaceType; }
    }

    public GameObject areaSurfaceGameObject;

    public GameObject AreaSurfaceGameObject {
        get { return this.areaSurfaceGameObject; }
    }

    void QuerySurface() {
        var closestRaycast = Utils.RaycastWorldAndMask(transform.position, -transform.up, Utils.envObjectsRayCastMask); 

        // Cleared first so a miss leaves no stale object; the amounts, however, keep their values
        // from the last hit.
        this.areaSurfaceGameObject = null;

        if(closestRaycast != null) {

          if(closestRaycast.Value.collider.CompareTag("Ice")) {
                this.surfaceType.water = 0;
                this.surfaceType.ice = 1;
                this.surfaceType.land = 0;
                this.surfaceType.trampoline = 0;
          } else if (closestRaycast.Value.collider.CompareTag("Trampoline")) {
                this.surfaceType.water = 0;
                this.surfaceType.ice = 0;
                this.surfaceType.land = 0;
                this.surfaceType.trampoline = 1;
          } else {
                this.surfaceType.water = 0;
                this.surfaceType.ice = 0;
                this.surfaceType.land = 1;
                this.surfaceType.trampoline = 0;
            }

            this.areaSurfaceGameObject = closestRaycast.Value.transform.gameObject;
        }
    }

    /// <summary>
    /// Only one of Update or FixedUpdate queries, so the surface is read once per chosen step.
    /// </summary>
    void Update() {
        if(this.updateMode == UpdateMode.Update) {
            this.QuerySurface();
        }
    }

    void FixedUpdate() {
        if(this.updateMode == UpdateMode.FixedUpdate) {
            this.QuerySurface();
        }
    }
}
