/*
 * Moves a tumbleweed over a globe centered at the world origin, so its normalized position is its
 * up direction. Each fixed step samples a desert map at that direction. Off the desert (red below
 * 0.5) it shrinks, and once nearly invisible it respawns and skips the forces for that step; on
 * the desert it grows back to full size. It is then pushed toward the origin by gravity and along
 * the tangent wind direction.
 */
using UnityEngine;

public class TumbleweedController : MonoBehaviour, IFixedUpdatable {
	
	public Vector3[] spawnPositions;
	Vector3 visibleScale = new Vector3(1,1,1);
	public float minLifeTime = 5;
	public Texture2D desertMap;
	public float disappearSpeed = 1; 
	private Rigidbody body;
	private GlobeWindManager wind; 
	
	private float lastSpawnTime;
	private Vector3 startPosition;

	public float gravity = 50.0f; 
	public float maxForceStrength = 100.0f;

	public void Start(){
		body = GetComponent<Rigidbody>(); 
		wind = GameObject.Find("Globe Wind").GetComponent<GlobeWindManager>();
		// Each instance gets its own strength; 100 becomes a value between 50 and 150.
		maxForceStrength *= Random.Range (0.5f,1.5f); 
		startPosition = body.position;
		
		GameObject[] spawnPointObjects = GameObject.FindGameObjectsWithTag ("Tumbleweed Spawn Point");
		spawnPositions = new Vector3[spawnPointObjects.Length]; 
		for(int i = 0; i < spawnPointObjects.Length; i++) {
			spawnPositions[i] = spawnPointObjects[i].transform.position; 
		}
	}
	
	public void CustomFixedUpdate() {
		Vector3 up = body.transform.position.normalized;
		if(desertMap != null) {
			Color c = Utils.GlobeSurfaceSample(desertMap, up); 
			if(c.r < 0.5f) {
				// Below 0.001 the scale snaps to zero and the tumbleweed is moved while invisible.
				if(body.transform.localScale.x < 0.001f) {
					body.transform.localScale = Vector3.zero;
					// After minLifeTime since the last respawn it returns to its start position;
					// otherwise it goes to a random spawn point. The integer Random.Range excludes
					// its upper bound, so the index stays valid.
					if(Time.time - lastSpawnTime > minLifeTime && spawnPositions.Length > 0)
						body.position = startPosition;
					else if(spawnPositions.Length > 0)
						body.position = spawnPositions[(int)Mathf.Round(Random.Range(0, spawnPositions.Length))];		
					lastSpawnTime = Time.time;
					return;
				}
				body.transform.localScale -= visibleScale * disappearSpeed * Time.deltaTime;
			} else {
				if(body.transform.localScale.x > .99f)
					body.transform.localScale = visibleScale;
				else
					body.transform.localScale += visibleScale * disappearSpeed * Time.deltaTime;
			}
		}
		Vector3 gravityDir = -up; 
		Vector3 force = Vector3.zero; 
		force += gravityDir * gravity; 
		
		// Turns world up onto the local up, takes forward in that tangent plane, then turns it
		// about the local up by the wind angle.
		Quaternion globeRot = Quaternion.FromToRotation(Vector3.up, -gravityDir); 
		Vector3 l0 = (globeRot * Vector3.forward); 
		Quaternion rot = Quaternion.AngleAxis(wind.AngleAboutUp, -gravityDir); 
		Vector3 windDir = rot*l0;
		
		Debug.DrawRay(body.position, windDir * 100, Color.red); 
		force += windDir * maxForceStrength;
		
		body.AddForce(force);		
	}
}
