/*
 * Plays frames 0 to 40 of the PC2 vertex animation named pc2Name on this object's mesh, advancing
 * it each frame. When that animation completes, it requests loading the photosphere level and
 * unsubscribes, so the request fires once.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class TubeAnimation : MonoBehaviour {
	
	private Mesh mesh;
	public string pc2Name = "tube";
	private bool visible = true;
	private PC2MeshAnimator meshAnimator = new PC2MeshAnimator();
	AnimationDef downTubeAnimation = new AnimationDef() { start = 0, end = 40, loop = true, speed = 1f };

	void Start() {
		mesh = GetComponent<MeshFilter>().mesh;
		meshAnimator = new PC2MeshAnimator();
		meshAnimator.Load(pc2Name, mesh, 0.001f);

		meshAnimator.ResetToAnimation(downTubeAnimation, null);

		meshAnimator.AnimationComplete += meshAnimator_AnimationComplete;
	}

	void meshAnimator_AnimationComplete (AnimationDef complete, AnimationDef next, bool hideWhenComplete) {
		// Only completion of the down-tube animation triggers the level load.
		if ( complete == downTubeAnimation ) {
			CustomEvents.FireLevelLoadRequest(GameState.PhotosphereLevel, true, false, 0f);
			meshAnimator.AnimationComplete -= meshAnimator_AnimationComplete;
		}
	}

	void OnEable() {
	}
	
	void OnDisable() {
	}

	void Update() {

		// The renderer is looked up on every frame and passed with the visibility flag.
		meshAnimator.Update(mesh, GetComponent<Renderer>(), visible);
	}
}
