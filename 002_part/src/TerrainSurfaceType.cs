/*
 * Sets areaSurfaceType each frame from a pixel of surfaceTypeMap: the alpha becomes depthRatio and
 * picks land or snow, and a downward ray hitting an Ice-tagged collider overrides both with ice.
 */
using UnityEngine;

public partial class TerrainSurfaceType : MonoBehaviour, IAreaSurfaceTypeProvider {

	public Texture2D surfaceTypeMap;
	public LongLatFlat longLat;

	public AreaSurfaceType areaSurfaceType = new AreaSurfaceType();

	public float waterThreshold = 0.5f;
	public float snowThreshold = 0.7f;

	public IAreaSurfaceType AreaSurfaceType {
		get {
			return this.areaSurfaceType;
		}
	}

	// The amounts are sampled from the map at this object's position.
	public GameObject AreaSurfaceGameObject {
		get {
			return this.gameObject;
		}
	}

	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// The sample point is longLat.terrainUV scaled to pixel indices, so u = 0.25 on a 1024-wide
	/// map reads column 256; without longLat the result is Color.clear, whose alpha 0 counts as
	/// land.
	/// </summary>
	Color SurfaceSample(Vector3 normalizedPosition) {

		if(longLat == null) {
			return Color.clear;
		}

		var terrainUV = longLat.terrainUV;
		var sampleUV = new Vector2(terrainUV.x, terrainUV.y);

		var sampleX = Mathf.RoundToInt(this.surfaceTypeMap.width * sampleUV.x);
		var sampleY = Mathf.RoundToInt(this.surfaceTypeMap.height * sampleUV.y);

		return this.surfaceTypeMap.GetPixel(sampleX, sampleY);
	}
	
	// Update is called once per frame
	void Update () {
	
		// Without a map the amounts keep whatever the previous frame set.
		if(this.surfaceTypeMap == null) {
			return;
		}

		var color = this.SurfaceSample(transform.position.normalized);

		this.areaSurfaceType.depthRatio = color.a;

		// Alpha exactly 0.5 still counts as land.
		if(color.a <= 0.5f) {
			this.areaSurfaceType.Land = 1;
			this.areaSurfaceType.Water = 0;
			this.areaSurfaceType.Ice = 0;
			this.areaSurfaceType.Snow = 0;
		} else {
			this.areaSurfaceType.Land = 0;
			this.areaSurfaceType.Water = 0;
			this.areaSurfaceType.Ice = 0;
			this.areaSurfaceType.Snow = 1;
		}

		var closestRaycast = Utils.RaycastWorld(transform.position, -transform.up); 

		if(closestRaycast != null) {
			if(closestRaycast.Value.collider.CompareTag("Ice")) {
				this.areaSurfaceType.water = 0;
				this.areaSurfaceType.Ice = 1;
				this.areaSurfaceType.land = 0;
				this.areaSurfaceType.Snow = 0;
			}
		}
	}
}
