/*
 * Rotates this object like a globe centred at the origin: a left-button or single-touch drag turns
 * it, and after release it keeps spinning with per-frame friction. A right-button drag turns it
 * about its own up axis. For each drag frame, CalculateRotation places two screen points
 * symmetrically around the screen centre from the displacement since the last frame. It raycasts
 * both against every layer except World and rotates by the angle between the two hit points, about
 * their cross product. Release starts a spin at the last angular velocity, and UpdateSpin decays
 * it each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseRotateBehavior2d : MonoBehaviour {

	/// <summary>
	/// Starts as a unit diagonal, so the axis is never zero before the first drag sets it.
	/// </summary>
	private Vector3 lastRotationAxis = Vector3.one.normalized;              // Last axis of rotation (if applicable)
	private float spinStartAngularVelocity;
	private float angularVelocity;         // Current angular velocity
	
	private bool spinning = false;
	
	private bool lastTouchDown=false;

	public float spinDragFactor = 0.04f;
	private int worldLayerId=-1;
	private int rayCastMask;
	private Vector3 lastTouchPt = Vector3.zero;

	public void SetSpinDragFactor(float value)
	{	spinDragFactor = value;
		// Stores the value under EarthSpinDrag; nothing in this class reads it back.
		PlayerPrefs.SetFloat("EarthSpinDrag",value);
	}
		
	void Start()
	{
		worldLayerId = LayerMask.NameToLayer ("World");
		// Inverted mask: raycasts hit every layer except World. Without a layer named World,
		// NameToLayer returns -1, and 1 << -1 shifts by 31, so layer 31 is excluded instead.
		rayCastMask = ~(1 << worldLayerId);
		lastTouchPt = Input.mousePosition;
		
	}
	
	void StartSpin()                    // Start the spinning motion after mouse released
	{	spinStartAngularVelocity = angularVelocity;
		spinning = true;
	}
	
	void UpdateSpin()
	{	worldLayerId = LayerMask.NameToLayer ("World");
		rayCastMask = ~(1 << worldLayerId);
		if (spinning)
		{
			if (angularVelocity > 0.001)
			{
				transform.Rotate(lastRotationAxis,-angularVelocity*Time.deltaTime,Space.World);
				// Friction is per frame, not per second. A factor of 0.04 keeps 96% each frame, so
				// 100 deg/s falls below 0.001 after about 282 frames.
				angularVelocity -= angularVelocity * spinDragFactor;
			}
			else
			{
				angularVelocity = 0;
				
				spinning = false;
			}
		}
	}
	
	void StopSpin()                    // Stop the spinning motion after mouse pressed
	{
		spinning = false;
		angularVelocity = 0;
		
	}
	bool IsMouseOrTouchOverGameObject()
	{
		if (EventSystem.current.IsPointerOverGameObject()) {
			
			return true;
			
		}
		
		for(int i=0;i<Input.touchCount;i++)
		{	int fingerId = Input.GetTouch(i).fingerId;
			
			if (EventSystem.current.IsPointerOverGameObject(fingerId))
			{
				return true;
			}
		}
		return false;
	}
	// Update is called once per frame
	void Update()
	{
		// Check for mouse button state
		if (Input.GetMouseButton (0) && Input.touchCount <= 1) {
				
			// The press frame applies no rotation; turning begins on the next frame of the hold.
			if (lastTouchDown == false) {
					
				} else {
					CalculateRotation ();
					
				}
					
			lastTouchDown = true;
		}else
	
	{
		
		
		// Release applies one more rotation from the final displacement, so the spin starts at
		// that frame's angular velocity.
		if(lastTouchDown==true && Input.touchCount <= 1)
		{
			CalculateRotation ();
			
			
			StartSpin();
		}
		
		lastTouchDown = false;
	}
		
		if (Input.GetMouseButton (1) && Input.touchCount <= 1) {
			Vector3 displacement = Input.mousePosition - lastTouchPt;
			
			Vector3 axis = transform.TransformDirection(Vector3.up);            // Get the axis of rotation
			// Example: a 10-pixel move to the right rotates -5 degrees. The amount is per frame,
			// so the turn speed depends on frame rate.
			float rotAngle = -0.5f*displacement.x;                      // Determine how much to rotate
			transform.Rotate(axis, rotAngle,Space.World);                   // Rotate the object around that axis
		
			
		}
		
		UpdateSpin();
		lastTouchPt = Input.mousePosition;
	}
	void CalculateRotation()
	{
		Vector3 displacement = Input.mousePosition - lastTouchPt;
		
		
		// Centring both points on the screen middle makes the rotation depend only on drag length
		// and direction. Example: on 1920x1080, a drag of (40, 0) gives points (940, 540) and
		// (980, 540).
		Vector3 screenDownPos  = new Vector3(Screen.width/2f-displacement.x/2,Screen.height/2f-displacement.y/2,0);
		Vector3 screenUpPos = new Vector3(Screen.width/2f+displacement.x/2,Screen.height/2f+displacement.y/2,0);
			
			Ray rayDown = Camera.main.ScreenPointToRay(screenDownPos);
			Ray rayUp = Camera.main.ScreenPointToRay(screenUpPos);

			
			RaycastHit hitDown;
			RaycastHit hitUp;
			
			bool touchHitDown = Physics.Raycast(rayDown, out hitDown,Mathf.Infinity,rayCastMask);
			bool touchHitUp = Physics.Raycast(rayUp, out hitUp,Mathf.Infinity,rayCastMask);
			// If either ray misses, nothing rotates and angularVelocity keeps its previous value,
			// which a following release would spin with.
			if(touchHitDown==true && touchHitUp==true)
			{
				// Angle and axis are both taken about the world origin, so the turn follows the
				// drag only for a body centred there.
				float angleMoved = Vector3.Angle(hitDown.point,hitUp.point);
				lastRotationAxis = Vector3.Cross(hitDown.point.normalized,hitUp.point.normalized).normalized;
				angularVelocity = angleMoved/Time.deltaTime;
				transform.Rotate(lastRotationAxis,-angleMoved,Space.World);                   // Rotate the object around that axis

			}
				

			if (Debug.isDebugBuild)
			{
				Debug.DrawRay(rayDown.origin,rayDown.direction,Color.green,1.0f);
				Debug.DrawRay(rayUp.origin,rayUp.direction,Color.green,1.0f);
				Debug.DrawRay(Vector3.zero,hitDown.point,Color.red);
				Debug.DrawRay(Vector3.zero,hitUp.point,Color.yellow);
				Debug.DrawRay(Vector3.zero,lastRotationAxis*hitDown.point.magnitude,Color.blue);
			}

	}
	
}
