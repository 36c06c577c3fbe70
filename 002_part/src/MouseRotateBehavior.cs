using UnityEngine;
using UnityEngine.EventSystems;

public class MouseRotateBehavior : MonoBehaviour
{
    // This object will consist of a globe and a trail renderer.
    // The object will then be made to rotate the gameObject based upon the users mouse movements
    // in an intutive manor.  It will become a bit like a trackerball.

    private bool mouseDown = false;       // Has the mouse button been pressed
    private Vector3 downPt;
    private Vector3 lastPt;            
    private Vector3 lastMousePt;

    private Vector3 mouseDragVelocity;    // This is the amount in degree/sec the mouse has been moved.
    private Vector3 lastAxis;              // Last axis of rotation (if applicable)
    private float spinStartAngularVelocity;
    private float angularVelocity;         // Current angular velocity

    private bool dragging;              // The object is being dragged

    private bool spinning = false;

	public float spinDragFactor = 0.05f;

	public float maxAnglePerUpdate = 0.1f;



	public void SetSpinDragFactor(float value)
	{	spinDragFactor = value;
	}
    void Start()
    {
        lastMousePt = Input.mousePosition;
		worldMask = LayerMask.NameToLayer("World");
    }

    void StartSpin()                    
    {
        spinStartAngularVelocity = angularVelocity;
        spinning = true;
		dragging = false;
		Debug.Log("StartSpin() called,  angular Velocity: " + angularVelocity + " mouseDragVelocity: " + mouseDragVelocity);
    }

    void UpdateSpin()
    {
        if (spinning)
        {
            if (angularVelocity > 0.01)
            {
                transform.Rotate(lastAxis,-angularVelocity*Time.deltaTime,Space.World);
                // Each frame loses spinDragFactor of the speed; e.g. 0.05 keeps 95%, so the spin
                // decays by frame count rather than time.
                angularVelocity -= angularVelocity * spinDragFactor;
                
            }
            else
            {
                angularVelocity = 0;
                   spinning = false;
            }
        }
    }
	private int worldMask=0;
    void StopSpin()                    
    {
        spinning = false;
            angularVelocity = 0;
            
    }
    /// <summary>
    /// Checks the mouse and each touch, so drags that start over UI do not rotate the globe.
    /// </summary>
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
	void Update()
    {
		// Check for mouse button state
		
       	if (Input.GetMouseButton(0) && !IsMouseOrTouchOverGameObject()&& Input.touchCount<=1)
        {

			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			bool hitResult = Physics.Raycast(ray, out hit);
			if (!mouseDown) {    // mouse was pressed
				
				if(hitResult==true)
				{
					downPt = hit.point;
					
					Debug.Log("touch down: " + hit.point);
					Debug.DrawRay(ray.origin,ray.direction*hit.distance,Color.green,1.0f);
				   
					dragging = true;
					spinning = false;
				}
				else{
							Debug.Log("touch down hit miss");
							dragging = false;
							spinning = false;
						}
			}
			else{    // mouse is held down
			
				if(Debug.isDebugBuild)
				{
					Debug.DrawRay(Vector3.zero,downPt,Color.red);
					Debug.DrawRay(Vector3.zero,hit.point,Color.yellow);
					Debug.DrawRay(Vector3.zero,Vector3.Cross(downPt.normalized,hit.point.normalized).normalized*downPt.magnitude,Color.blue);
				}


				// Calculate the mouse drag velocity for later potential usage
				Vector3 displacement = Input.mousePosition - lastMousePt;
			
             	if (dragging)
				{
					if (hitResult==true)
					{
					mouseDragVelocity = displacement/Time.deltaTime;
                    // The angle between the previous frame's point and the current point, seen from the
                    // origin, is taken as the rotation; the globe is assumed centred at the
                    // origin.
                    float angleMoved = Vector3.Angle(lastPt.normalized, hit.point.normalized);
                        lastAxis = Vector3.Cross(lastPt.normalized,hit.point.normalized);
                        lastAxis.Normalize();
							// Caps each frame's step at maxAnglePerUpdate degrees so a fast drag
							// cannot jump.
							angleMoved = Mathf.Clamp(angleMoved,0,maxAnglePerUpdate);
							angularVelocity = angleMoved/ Time.deltaTime;
                        transform.Rotate(lastAxis, -angleMoved,Space.World);  // Rotate the object world axis
                        dragging = true;
					}
					else
					{
						// Dragging off the globe hands the last velocity over to a free spin.
						StartSpin();  // Start the spinning
                    dragging = false;
					}
					
                }
                else if(hitResult==true)
				{
					StopSpin();      // Stop any current spinning
                    dragging = true;
				}
            }
			mouseDown = true;
			
			// lastPt is updated only on a hit, so it keeps the last point on the globe.
			if(hitResult)
				lastPt = hit.point;
            
        }
        else
		{
			
			if(mouseDown)
			{
				Debug.Log ("mouse released");
				if (dragging) {
					dragging=false;
					StartSpin();
				}
			}
			dragging=false;
			mouseDown = false;
		
		}

        UpdateSpin();

        lastMousePt = Input.mousePosition;
    }		
}
