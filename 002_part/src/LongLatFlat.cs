/*
 * Places this object on a flat rectangular terrain from a longitude/latitude pair or a terrain UV,
 * or, with reverseLookup, derives the pair from where the object already stands. Longitude maps
 * linearly along the terrain's local X from longLeft to longRight, and latitude along local Z from
 * latBottom to latTop. The terrain transform then turns that local point into world space. Start
 * caches the transform and places the object once, and Update repeats this every frame while
 * alwaysUpdate is set, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LongLatFlat : MonoBehaviour
{
	public TerrainLongLatData terrain;
	private Transform terrainTransform;
	public bool sourceUV=false;
	public bool reverseLookup=false;
	public bool keepY=false;
	public float rayCastOffset=0;
	public bool takeRayCastNormalAsUp=false;
	[Range(-90, 90)]
	public float latitude = 27.979437f ;
	[Range(-180, 180)]
	public float longitude = 86.92383f;
	public Vector2 terrainUV=new Vector2(0.5f,0.5f);
	float prevLat=-1,prevLong=-1;
	Vector2 prevTerrainUV=Vector2.one*-1;


	public bool rayCastPosition=true;
	public bool alwaysUpdate=true;

	int worldLayerId=-1;
	int rayCastMask = -1;

	/*
	 * Converts UVs to Longitude and Latitude
	 */
	public void SetLongLatFromUV(Vector2 uv){
		
		// Inputs outside 0..1 are clamped, so the result never leaves the terrain's
		// longitude/latitude bounds.
		float u = Mathf.Clamp01 (uv.x);
		float v = Mathf.Clamp01 (uv.y);
		longitude = Mathf.Lerp (terrain.longLeft, terrain.longRight, u);
		latitude = Mathf.Lerp (terrain.latBottom, terrain.latTop, v);
	}

	//get terrain UV from long lat
	public Vector2 PositionUV(float longitude,float latitude)
	{

		float posx =  longitude - terrain.longLeft;
		float posy =  latitude- terrain.latBottom;
		// Example: longLeft 86 and LongSpan 2 with longitude 87 give u = 0.5. Nothing is clamped
		// here, so points off the terrain give UVs outside 0..1.
		return new Vector2(posx/  terrain.LongSpan , posy/terrain.LatSpan);
	}
	public Vector3 WorldXZPosition(float longitude, float latitude)
	{
		// Side effect: the computed UV also overwrites the terrainUV field.
		this.terrainUV = PositionUV (longitude, latitude);
		return WorldXZPosition (this.terrainUV);

	}
	public Vector3 WorldXZPosition(Vector2 terrainUV)
	{
		
		Vector3 terrainPos = new Vector3 (terrainUV.x*terrain.longSize,0,terrainUV.y*terrain.latSize);
		if(terrainTransform!=null)
		{
			return terrainTransform.TransformPoint(terrainPos);;
		}
		else
		{
			// terrainTransform is assigned only in Start, so calls made before Start return the
			// unscaled local point.
			Debug.LogWarning("No terrain provided to lat/long script, returning results in world space");
			return terrainPos;
		}
		
	}
	
	public void CalculatePostionAndOrientation()
	{
		// Syncing first lets scanPos follow whichever of UV or longitude/latitude sourceUV marks
		// as the input.
		SyncLatLongUV ();
		Vector3 scanPos = WorldXZPosition(terrainUV);
		Vector3 up = Vector3.up;
		if(rayCastPosition)
		{
			// On a miss the position is left unchanged, but the rotation below still resets to
			// world up.
			RaycastHit? hit = Utils.RaycastWorld(scanPos, Vector3.down, 1000,1000000f);
			
			if(hit!=null)
			{
				if(takeRayCastNormalAsUp)
					up = hit.Value.normal;
				
				transform.position = hit.Value.point+up*rayCastOffset;
			}
		}
		else
		{
			if (keepY==true) 
			{
				scanPos.y = transform.position.y;
			}
			transform.position=scanPos;
		}
		
		// Rebuilds the rotation from the object's current local Z axis as forward and the chosen
		// up vector.
		transform.rotation = Utils.LookRotationUpPriority(transform.localToWorldMatrix.GetColumn(2).normalized,up);
	}
	void SyncLatLongUV()
	{
		if(!sourceUV)
			terrainUV = PositionUV(longitude,latitude);
		else
			SetLongLatFromUV(terrainUV);
	}
	void ReverseLookup()
	{
		Vector3 localPoint = terrainTransform!=null ?terrainTransform.worldToLocalMatrix.MultiplyPoint (transform.position) :transform.position;
		terrainUV = new Vector2(localPoint.x/terrain.longSize,localPoint.z/terrain.latSize);
		// Set replaces both components with clamped values, so an object past the edge reports the
		// nearest border longitude/latitude.
		terrainUV.Set (Mathf.Clamp01 (terrainUV.x), Mathf.Clamp01 (terrainUV.y));
		SetLongLatFromUV (terrainUV);
		RaycastHit? hit = Utils.RaycastWorld(transform.position, Vector3.down, 1000,1000000f);
		Vector3 up = Vector3.up;
		if(hit!=null)
		{
			if(takeRayCastNormalAsUp)
				up = hit.Value.normal;
			
			transform.position = hit.Value.point+up*rayCastOffset;
		}
	}
	void Start()
	{
		terrainTransform = terrain.transform;
		worldLayerId = LayerMask.NameToLayer ("World");
		rayCastMask = 1 << worldLayerId;
		CalculatePostionAndOrientation ();
	}
	void Update()
	{
		if (alwaysUpdate) {
			if (reverseLookup == false)
				CalculatePostionAndOrientation();
			else {
				ReverseLookup();
			}
			prevLat = latitude;
			prevLong = longitude;
			prevTerrainUV = terrainUV;
				}
	}

}
