/*
 * Each frame, places the camera at an offset in lookAtPoint's local space (up by cameraHeight,
 * back by followDistance) and aims it at a point targetHeightOffset above lookAtPoint. The setters
 * save the new value to PlayerPrefs and reposition the camera at once.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {

	public Transform lookAtPoint;
	[Range(0.01f, 1000.0f)] public float followDistance = 300.0f;
	[Range(0.01f, 10000.0f)] public float cameraHeight = 300.0f;
	[Range(0.01f, 1000.0f)] public float targetHeightOffset = 120.0f;
	
	private Vector3 xAxis = new Vector3(1, 0, 0);
	private Vector3 yAxis = new Vector3(0, 1, 0);
	private Vector3 zAxis = new Vector3(0, 0, 1);
	
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (lookAtPoint == null)
			return;
		
		transform.position = lookAtPoint.TransformPoint(new Vector3(0, cameraHeight, -followDistance));
		// Up starts as the camera's direction from the world origin. The two cross products then
		// make it perpendicular to the view direction before LookRotation uses it.
		yAxis = transform.position.normalized;
		zAxis = (lookAtPoint.position + lookAtPoint.TransformDirection(0, targetHeightOffset, 0) - transform.position).normalized;
		xAxis = Vector3.Cross(yAxis, zAxis).normalized;
		yAxis = Vector3.Cross(zAxis, xAxis).normalized;
		
		transform.rotation = Quaternion.LookRotation(zAxis, yAxis);
	}
	
	public void SetFollowDistance(float value) {
		followDistance = value;
		PlayerPrefs.SetFloat("CameraFollowDistance", value);
		Update ();
	}
	
	public void SetCameraHeight(float value) {
		cameraHeight = value;
		PlayerPrefs.SetFloat("CameraHeight", value);
		Update ();
	}
	
	public void SetLookAtPointHeight(float value) {
		targetHeightOffset = value;
		PlayerPrefs.SetFloat("CameraTargetHeight", value);
		Update ();
	}
}
