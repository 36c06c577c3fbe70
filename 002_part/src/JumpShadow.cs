/*
 * Each physics step casts a ray straight down. Above minOnHeight it shows the projector shadow and
 * turns off the mesh's own shadow; otherwise it does the reverse.
 */
using UnityEngine;

public class JumpShadow : MonoBehaviour {
	public Projector shadowProjector;
    public Renderer characterMeshRenderer;

    Ray groundRay;
    RaycastHit groundRayHit;
    float distToGround;
    public float minOnHeight = 20;

	void Start () {
		shadowProjector.gameObject.SetActive(false);
	}

	void FixedUpdate () {
		groundRay = new Ray(transform.position, -Vector3.up);

		// With no hit the distance stays 0, so the projector stays off.
		distToGround = 0;
		if(Physics.Raycast(groundRay, out groundRayHit)){
			distToGround = groundRayHit.distance;
		}

		if(distToGround > minOnHeight){
			shadowProjector.gameObject.SetActive(true);
            characterMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
		else {
			shadowProjector.gameObject.SetActive(false);
            characterMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }
	}
}
