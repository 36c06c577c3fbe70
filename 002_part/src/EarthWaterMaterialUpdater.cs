using UnityEngine;

public class EarthWaterMaterialUpdater : MonoBehaviour {
	public Material earthMaterial;
	public Transform targetPoint;
	private Quaternion lastCameraOrientation = Quaternion.identity;
	private Vector4 uvOffset = Vector4.zero;
	public float manualUVAngle = 0;
	public SharedProperties sharedProperties;

	public GameObject Earth;
	public GameObject Atmosphere;

	private Renderer earthRenderer, atmosRenderer;

	private Vector3 lastTargetPosition;

	private float earthRadius;

	void Start()
	{
		// Works on a copy so per-frame uniforms do not change the shared material asset.
		earthMaterial = Instantiate (earthMaterial) as Material;

		earthRenderer = Earth.GetComponent<Renderer> ();
		atmosRenderer = Atmosphere.GetComponent<Renderer> ();

		earthRenderer.material = earthMaterial;

		earthRadius = this.transform.localScale.x;

		// Shared EarthSize overrides the transform scale as the radius when present.
		if (sharedProperties != null) {
			earthRadius = sharedProperties.EarthSize;
		}

		lastTargetPosition = targetPoint.transform.position;
		lastCameraOrientation = Camera.main.transform.rotation;
		uvOffset = Vector4.zero;

		UpdateMaterial (earthMaterial);
	}

	void Update()
	{
		UpdateMaterial (earthMaterial);
	}

	void UpdateMaterial(Material mat)
	{
		// cameraXAxis = camera.cameraToWorldMatrix * (1,0,0,0) // camera X axis in world space
		Vector4 cameraXAxis = Camera.main.cameraToWorldMatrix * new Vector4 (1, 0, 0, 0);
		// cameraZAxis = camera.cameraToWorldMatrix * (0,0,1,0) // camera Z axis in world space
		Vector4 cameraZAxis = Camera.main.cameraToWorldMatrix * new Vector4 (0, 0, 1, 0);
		
		// Define up vector
		Vector3 globeUp = targetPoint.transform.position.normalized;
		// Use that up vector and camera's xAxis to calculate a third perpendicular axis
		Vector3 globeX = Vector3.Cross (cameraXAxis, globeUp).normalized;
		
		// Target local matrix is defined by a position and a rotation built from that axis and our up vector
		Quaternion targetLocalRotation = Quaternion.LookRotation (globeX, globeUp);
		Matrix4x4 localMatrix = Matrix4x4.TRS (targetPoint.transform.position, targetLocalRotation, Vector3.one);
		
		// invert to get the world to local matrix
		Matrix4x4 worldToTargetLocal = localMatrix.inverse;

		// transform our current target position and our last target position with the local matrix to get positions in our new Local space
		Vector3 localCurrentTargetPosition = worldToTargetLocal.MultiplyPoint (targetPoint.transform.position);	
		Vector3 localLastTargetPosition = worldToTargetLocal.MultiplyPoint (lastTargetPosition);
		
		// Get the direction we've traveled since our last position in our target local space
		Vector3 localMoveDirection = localCurrentTargetPosition - localLastTargetPosition;
		
		// establish rotation between our last orientation and our new one and include camera's rotation relative to traveling direction
		
		Vector4 lastLocalOrientation = worldToTargetLocal.MultiplyVector(Matrix4x4.TRS(Vector3.zero, lastCameraOrientation, Vector3.one).GetColumn(0));
		Vector4 newLocalOrientation = worldToTargetLocal.MultiplyVector(Matrix4x4.TRS(Vector3.zero, Camera.main.transform.rotation, Vector3.one).GetColumn(0));
		
		// Drops the vertical part so only the heading change in the local plane is measured.
		lastLocalOrientation.y = 0;
		newLocalOrientation.y = 0;
		
		lastLocalOrientation.Normalize();
		newLocalOrientation.Normalize();
		
		float angle = Vector4.Dot (lastLocalOrientation, newLocalOrientation);

		float radianOut = 0;
		// Below this dot threshold the heading is taken as changed; near 1 Acos is skipped and the
		// rotation stays 0.
		if (angle < 0.999999f) {
			// Sign of the turn comes from which side of the old heading the new one lies, since
			// Acos alone is unsigned.
			radianOut = (lastLocalOrientation.z > 0) ? Mathf.Acos (angle) : -Mathf.Acos (angle);
		}
		
		// Accumulated rotation angle in radians kept in z; x and y hold the UV translation.
		uvOffset.z += -radianOut;
		
		float dCos = Mathf.Cos (uvOffset.z);
		float dSin = Mathf.Sin (uvOffset.z);
		Vector3 clipSpaceMoveDiff3 = new Vector3 (localMoveDirection.x, localMoveDirection.z, 1f);
		
		
		// 2D rotation by uvOffset.z plus translation by the old offset, applied to the planar
		// movement.
		Vector3 kernelU = new Vector3 (dCos, -dSin, uvOffset.x);
		Vector3 kernelV = new Vector3 (dSin, dCos, uvOffset.y);
		float u2 = Vector3.Dot (kernelU, clipSpaceMoveDiff3);
		float v2 = Vector3.Dot (kernelV, clipSpaceMoveDiff3);
		uvOffset.x = u2;
		uvOffset.y = v2;
		
		mat.SetFloat ("fInnerRadius", earthRadius);
		mat.SetVector ("targetPointWorldSpace", targetPoint.transform.position);
		mat.SetVector ("cameraXAxis", cameraXAxis);
		mat.SetVector ("cameraZAxis", cameraZAxis);
		mat.SetVector ("_UVOffset", uvOffset);
		mat.SetMatrix("worldToTargetPosition", worldToTargetLocal);
		
		// Update values for the next frame
		lastTargetPosition = targetPoint.transform.position;
		lastCameraOrientation = Camera.main.transform.rotation;
	}
}
