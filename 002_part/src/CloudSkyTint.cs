using UnityEngine;

public class CloudSkyTint : MonoBehaviour {

	public Material[] cloudMaterials;

	// Use this for initialization
	private void Start () {

	}

	// Update is called once per frame
	private void Update () {
        for (int i = 0; i < cloudMaterials.Length; i++) {
			// Clouds take the current fog color every frame so they follow the sky's lighting.
			cloudMaterials[i].SetColor("_Tint", RenderSettings.fogColor);
		}
	}
}
