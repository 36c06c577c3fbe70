/*
 * Each frame turns every listed transform to face along the main camera's view direction. When
 * useCameraPosition is set, each faces along its own line to the camera, and reverse flips the
 * sign either way. With usePositionAsUp, the transform's position from the world origin serves as
 * up, with world up used at the origin. Directions with squared length at or below 0.1 leave the
 * rotation unchanged.
 */
using UnityEngine;

public class MultiFaceCamera : MonoBehaviour {
	
	public Transform[] transforms;	
	Vector3 forwardAxis;
	public bool reverse;	
	Transform cameraTransform;
	public bool useCameraPosition = false;
	public bool usePositionAsUp=false;
	
	// Use this for initialization
	void Start () {
		cameraTransform = Camera.main.transform;	
	}
	
	// Update is called once per frame
	void Update () {
		if(reverse)
			forwardAxis = cameraTransform.forward;
		else
			forwardAxis = -cameraTransform.forward;
		for (int i = 0; i < transforms.Length; i++) {
			Transform t = transforms[i];
			if(useCameraPosition)
			{
				// The per-transform direction replaces the shared camera direction computed before
				// the loop.
				if(reverse)
					forwardAxis = cameraTransform.position-t.position;
				else
					forwardAxis = -(cameraTransform.position-t.position);
			}
			
			if(usePositionAsUp)
			{	if(forwardAxis.sqrMagnitude>0.1f)
				if(Utils.CloseToZeroFast(t.position,0.000001f))
					t.rotation = Utils.LookRotationUpPriority(forwardAxis,Vector3.up);
				else
					t.rotation = Utils.LookRotationUpPriority(forwardAxis,t.position);
			}
			else{
				if(forwardAxis.sqrMagnitude>0.1f)
					t.rotation = Utils.LookRotationUpPriority(forwardAxis,Vector3.up);
				}
		}
		
	}
}
