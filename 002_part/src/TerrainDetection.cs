using UnityEngine;

public partial class TerrainDetection : MonoBehaviour, IAreaSurfaceTypeProvider{

	public Texture2D terranMap ;
	int worldMask;

	// Use this for initialization
	void Start () {
		worldMask = LayerMask.NameToLayer ("World");
	}

	// Update is called once per frame
	void Update () {

		// The sampled colour is not used by this method.
		Vector2 coorOnTexture = PlateCarreeUVGenerate.UVfromXYZ (transform.position);
		Color uvColor = terranMap.GetPixelBilinear (coorOnTexture.x, coorOnTexture.y);
	}
}
