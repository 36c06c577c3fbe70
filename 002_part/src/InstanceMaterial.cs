/*
 * Gives this renderer a newly instantiated copy of its material at start.
 */
using UnityEngine;

public class InstanceMaterial : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Renderer renderer = GetComponent<Renderer>();
        renderer.material = Instantiate(renderer.material);
	}
}
