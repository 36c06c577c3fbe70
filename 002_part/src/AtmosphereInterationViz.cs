/*
 * Visualises, in the editor, a view ray passing through a spherical atmosphere shell around a
 * planet centred at the origin. Update takes the camera height and ray angle from cam when it is
 * set, otherwise from the inspector, and rebuilds a simplified setup with the camera on the +Y
 * axis and the ray tilted from straight down. It intersects that ray with the atmosphere sphere
 * and the planet sphere, and SetStartEndFromHits turns the hits into the start and end of the
 * segment that OnDrawGizmos draws, together with lines towards the centre.
 */
using UnityEngine;

public class AtmosphereInterationViz : MonoBehaviour {

	public float earthRadius = 10000;
	public float atmosRadius = 10250;

	[Range(0.001f, 1000)]
	public float cameraHeight = 10;
	// In degrees from vector pointing to center of the sphere
	[Range(0, 120)]
	public float rayAngle = 45;
	public int samples = 100;
	public float res;

	public Transform cam;

	private Vector3 camPos;
	private Vector3 viewRayDir;

	// Use this for initialization
	void Start () {}

	/// <summary>
	/// Result of a ray–sphere test. With two hits, near and far are the entry and exit points; with
	/// one, near is clamped to the ray origin and far is the exit.
	/// </summary>
	struct RayHit {
		public int hitCount;
		public Vector3 near;
		public Vector3 far;

		/// <summary>
		/// When the ray starts inside the sphere the only hit in front is far, so that is returned;
		/// zero hits throws.
		/// </summary>
		public Vector3 Closest() {
			if (hitCount == 2) {
				return near;
			} else if (hitCount == 1) {
				return far;
			}
			else {
				throw new System.Exception ("Hit count == 0 can't return closest hit point");
			}
		}
	}

	/// <summary>
	/// Solves |rayOrigin + t·rayDir|² = r² as a t² + b t + c = 0. For origin (0,10010,0), direction
	/// down, radius 10000: a 1, b −20020, c 200100, discriminant 4e8, q 20000, giving t 10 and
	/// 20010, so near is (0,10000,0) and far (0,−10000,0).
	/// </summary>
	private RayHit IntersectSphere(Vector3 rayOrigin, Vector3 rayDir, float sphereRadius) {
		// https://en.wikipedia.org/wiki/Line%E2%80%93sphere_intersection

		float a = Vector3.Dot(rayDir, rayDir); 
		float b = 2 * Vector3.Dot(rayDir, rayOrigin);
		float c = Vector3.Dot(rayOrigin, rayOrigin) - (sphereRadius * sphereRadius);

		RayHit rayHit;
		rayHit.hitCount = 0;
		rayHit.near = Vector3.zero;
		rayHit.far = Vector3.zero;

		float discriminant = (b * b) - (4 * a * c);

		float dist = 0;
		if (discriminant < 0) {
			return rayHit;
		} 
		else if (discriminant == 0) { // hits only ones, edge
			dist = -0.5f * b / a;
			rayHit.near = rayOrigin;
			rayHit.far = rayOrigin + (rayDir * dist);
			return rayHit;
		}

		// points of intersection are distance - t1 and t2 from the rayOrigin
		float q = Mathf.Sqrt(discriminant);

		float temp; 
		// Picks the sign that adds magnitudes, so temp avoids cancellation; the second root then
		// comes from c/temp.
		if (b < 0) {
			temp = -0.5f * (b - q);
		}
		else {
			temp = -0.5f * (b + q);
		}

		float t1 = temp / a;
		float t2 = c / temp;
		float min = Mathf.Min(t1, t2);
		dist = Mathf.Max(t1, t2);

		if (min < 0d) {
			if (dist < 0d) { // both intersection points are behind us
				rayHit.hitCount = 0;
				return rayHit;
			}
			rayHit.hitCount = 1;
			// Origin lies inside the sphere, so the entry point is replaced by the origin itself.
			min = 0; // clamp at front
		}
		else {
			// both intersection points are in front of us
			if (dist < 0d) {
				rayHit.hitCount = 0;
			} else {
				rayHit.hitCount = 2;
			}
		}

		rayHit.near = rayOrigin + (rayDir * min);
		rayHit.far = rayOrigin + (rayDir * dist);
		return rayHit;
	}

	// Get index of largest value
	private int maxIndex(float[] floats) {
		// Returns −1 for an empty array; on ties the first index is kept.
		int maxInd = -1;
		float max = float.MinValue;
		for(int i = 0; i < floats.Length; i++) {
			if (floats [i] > max) {
				maxInd = i;
				max = floats [i];
			}
		}

		return maxInd;
	}

	// Get index of smallest value
	private int minIndex(float[] floats) {
		// Returns −1 for an empty array or when every value is float.MaxValue; on ties the first
		// index is kept.
		int minInd = -1;
		float min = float.MaxValue;
		for(int i = 0; i < floats.Length; i++) {
			if (floats [i] < min) {
				minInd = i;
				min = floats [i];
			}
		}

		return minInd;
	}

	RayHit atmosHit;
	RayHit earthHit;

	Vector3 start;
	Vector3 end;

	public bool inAtmosphere = true;

	private void SetStartEndFromHits() {
		Vector3[] intersectionPoints = new Vector3 [4];
		// Unused slots keep float.MaxValue, so the minimum searches below skip them.
		float[] distances = new float[4] { float.MaxValue,  float.MaxValue,  float.MaxValue,  float.MaxValue }; 

		int i = 0;
		if (atmosHit.hitCount > 0) {
			intersectionPoints [i] = atmosHit.Closest ();
			distances [i] = Vector3.Distance (camPos, intersectionPoints [i]);
			i++;

			if (atmosHit.hitCount == 2) {
				intersectionPoints [i] = atmosHit.far;
				distances [i] = Vector3.Distance (camPos, intersectionPoints [i]);
				i++;
			}
		}

		if (earthHit.hitCount > 0) {
			intersectionPoints [i] = earthHit.Closest();
			distances [i] = Vector3.Distance (camPos, intersectionPoints [i]);
			i++;

			if (earthHit.hitCount == 2) {
				intersectionPoints [i] = earthHit.far;
				distances [i] = Vector3.Distance (camPos, intersectionPoints [i]);
				i++;
			}
		}

		if (i == 0) {
			start = Vector3.zero;
			end = Vector3.zero;
		} else {

			// Inside the atmosphere the segment runs from the camera to the nearest hit, which is
			// the ground if it is hit, otherwise the atmosphere exit.
			if (inAtmosphere) {
				start = camPos;
				int endIndex = minIndex (distances);
				end = intersectionPoints [endIndex];
			} else {	
				// Get 2nd min point
				int minIndex1 = minIndex (distances);
				distances [minIndex1] = float.MaxValue;
				int minIndex2 = minIndex (distances);
				start = intersectionPoints [minIndex1];
				end = intersectionPoints [minIndex2];
			}
		}
	}

	void Update () {
		if (cam != null) {
			Vector3 dirFromCenterOfEarthToCamera = -cam.position.normalized;
			cameraHeight = cam.position.magnitude - earthRadius;
			// Angle between straight down and the camera's view; 0 means looking at the planet
			// centre.
			rayAngle = Vector3.Angle(dirFromCenterOfEarthToCamera, cam.forward);
		}

		// The camera is always put on the +Y axis; only its height and the ray's tilt carry over
		// from cam.
		camPos = (earthRadius + cameraHeight) * Vector3.up;
		inAtmosphere = camPos.y < atmosRadius;

		Vector3 globalDir = Vector3.down;
		// rotate vector about arbitrary 
		viewRayDir = Quaternion.AngleAxis (rayAngle, Vector3.right) * globalDir;

		atmosHit = IntersectSphere (camPos, viewRayDir, atmosRadius);
		earthHit = IntersectSphere (camPos, viewRayDir, earthRadius);

		SetStartEndFromHits ();
	}

	private float Density(Vector3 point) {
		float height = point.magnitude - earthRadius;
		float heightPercent = height / (atmosRadius - earthRadius);
		float density = Mathf.Exp(-(1 - heightPercent));
		return density;
	}

	void OnDrawGizmos() {
		Gizmos.DrawWireSphere(camPos, 100);
		Gizmos.color = Color.green;

		float currDensity = 0;
		Gizmos.color = Color.blue;
		Gizmos.DrawLine (start, end);

		Gizmos.color = Color.red;

		Vector3 viewRayVector = end - start;
		Vector3 viewRayToCenter = -camPos;
		// Projects the camera-to-centre vector onto the segment direction, so pointOnRay is the
		// point on the line through the camera, parallel to the segment, that is closest to the
		// planet centre.
		Vector3 projection = (Vector3.Dot (viewRayToCenter, viewRayVector) / Vector3.Dot(viewRayVector, viewRayVector)) * viewRayVector;

		Vector3 pointOnRay = camPos + projection;

		Gizmos.DrawLine (camPos, pointOnRay);

		Gizmos.color = Color.yellow;
		Gizmos.DrawLine (camPos, camPos + viewRayToCenter);

		res = currDensity;
	}
}
