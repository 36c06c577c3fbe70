using UnityEngine;

public partial class TerrainDetection : MonoBehaviour, IAreaSurfaceTypeProvider{

	public Texture2D terranMap ;
	int worldMask;
	AreaSurfaceType areaSurfaceType = new AreaSurfaceType();

	// The sampled map does not set the amounts, so they stay at their defaults (all land), taken
	// at this object.
	public IAreaSurfaceType AreaSurfaceType {
		get {
			return this.areaSurfaceType;
		}
	}

	public GameObject AreaSurfaceGameObject {
		get {
			return this.gameObject;
		}
	}

	// Use this for initialization
	void Start () {
		worldMask = LayerMask.NameToLayer ("World");
	}

	// Update is called once per frame
	void Update () {

		// The sampled colour is not used by this method.
		Vector2 coorOnTexture = PlateCarreeUVGenerate.UVfromXYZ (transform.position);
		terranMap.GetPixelBilinear (coorOnTexture.x, coorOnTexture.y);
	}
}
