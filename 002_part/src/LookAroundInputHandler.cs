/*
 * Lets a background drag orbit the camera around its look-at point while the pointer is down,
 * easing back to the default view afterwards. OnDrag accumulates pointer movement into targetX and
 * targetY, each kept in -1..1. CameraOffsetUpdater, called through the input stack, smooths those
 * targets and turns them into a local camera offset. OnPointerDown registers this object for
 * camera offset, camera parameters and the action button. OnPointerUp releases only the action
 * button, and Update releases the other two once both axes rest at zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class LookAroundInputHandler : MonoBehaviour,IActionButtonHandler,ICameraOffsetUpdater,IExtendedPointerHandler,ICameraParametersUpdater,IDragHandler {

	[Range(-1,1)]
	public float targetX=0;
	[Range(-1,1)]
	public float targetY=0;

	public float pitch;

	public float upDownMaxAngle=30;
	public float leftRightMaxAngle=30;
	public float pixelLength = 300;

	public UpdateMode updateMode;

	public Vector2 delta = Vector2.zero;


	public SymetricSmoothApproachedValueWithDampen currentX;
	public SymetricSmoothApproachedValueWithDampen currentY;

	public float cameraDampening = 40;

	public bool pointerDown = false;

	Vector3 currentLocalCameraOffset  = Vector3.zero;
	public float cameraOffsetSpeed = 10;

	public bool handling = false;

	ICharacterUpdateContext context;
	IInputStack inputStack;

	// Use this for initialization
	void Start () {
		this.context = GlobalInterfaces.Instance.CharacterUpdateContext;
		inputStack = GlobalInterfaces.Instance.InputStack;
	}
	
	// Update is called once per frame
	void Update () {

		// Forcing the targets to zero while background drag is disabled makes the view ease back
		// to default.
		if (!context.InputState.BackgroundDrag.Enabled) {
			targetX = 0;
			targetY = 0;
		}

		// Exact float equality: the release waits until the smoothed values reach exactly zero,
		// not just near it.
		if (handling && !pointerDown && currentX.targetValue==0 && currentX.currentValue== 0 && currentY.targetValue==0 && currentY.currentValue==0) {
			// touch has lifted and the animations have fuly completed
			inputStack.StopHandling((ICameraOffsetUpdater)this);
			inputStack.StopHandling((ICameraParametersUpdater)this);
			handling = false;
		}
	}
	
	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData) {
		pointerDown = true;
		delta = Vector2.zero;

		targetX = 0;
		targetY = 0;

		// The handling flag stops a second set of registrations while an earlier drag is still
		// easing out.
		if (context.InputState.BackgroundDrag.Enabled && !handling && inputStack.CanTakeOverActionButton) {
			inputStack.StartHandling ((ICameraOffsetUpdater)this);
			inputStack.StartHandling((ICameraParametersUpdater)this);
			inputStack.StartHandling ((IActionButtonHandler)this);
			handling = true;
		}
	}
	
	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData) {
		targetX = 0;
		targetY = 0;
		pointerDown = false;
		delta = Vector2.zero;
		inputStack.StopHandling ((IActionButtonHandler)this);
		eventData.Use();

	}


	public bool RunOnUsedData {
		get {
			return false;
		}
	}
	
	public void OnDrag(PointerEventData eventData)
	{	if (eventData.used)
			return;
		delta = eventData.delta;
		// Example: with pixelLength 300, a 150-pixel drag to the right adds 0.5 to targetX. The
		// total saturates at 1, which maps to the full leftRightMaxAngle.
		targetX+=delta.x*(1.0f/pixelLength);
		targetY+=delta.y*(1.0f/pixelLength);
		targetX = Mathf.Clamp(targetX,-1,1);
		targetY = Mathf.Clamp(targetY,-1,1);
		eventData.Use();
	}



	
	public Vector3 CameraOffsetUpdater(ICharacterUpdateContext context)
	{
	
		
		currentX.Update(targetX,Time.deltaTime);
		
		currentY.Update(targetY,Time.deltaTime);

		// Yaw: rotates the default camera position about world up through the look-at point. A
		// currentX of 1 gives -leftRightMaxAngle degrees.
		Vector3 cameraRotAround = Utils.RotateAroundPoint (context.CameraDefaultTransform.position, context.CameraLookAtTransform.position, Vector3.up, -currentX.currentValue*leftRightMaxAngle);

		Vector3 xAxisForward = context.CameraLookAtTransform.localToWorldMatrix.GetColumn (0).normalized;
		// Pitch is applied after yaw, around the look-at transform's local X axis.
		cameraRotAround = Utils.RotateAroundPoint (cameraRotAround, context.CameraLookAtTransform.position, xAxisForward,  currentY.currentValue*upDownMaxAngle);

		// The offset is expressed in the default camera transform's local space.
		Vector3 localOffset = context.CameraDefaultTransform.worldToLocalMatrix.MultiplyPoint (cameraRotAround);

		// Each frame closes cameraOffsetSpeed*deltaTime of the remaining gap. With speed 10 at 60
		// fps, that is about a sixth of the gap per frame.
		currentLocalCameraOffset +=(localOffset-currentLocalCameraOffset)*(this.cameraOffsetSpeed*Time.deltaTime);


		return currentLocalCameraOffset;
	}
	
	public void UpdateCameraParameters(ICharacterUpdateContext context,CameraParameters parameters)
	{
		
		parameters.lookDampening = this.cameraDampening;

	}


	public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
	{

		// While registered, every action button press is consumed with no further effect.
		return true;

	}
	
	public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
	{
		return ActionButtonIcon.Look360;
	}
	

	#region IExtendedPointerHandler implementation
	/// <summary>
	/// Maps the interface's enabled property onto the component's Behaviour.enabled.
	/// </summary>
	bool IExtendedPointerHandler.enabled { get { return base.enabled; } set { base.enabled=value; }}
	#endregion
}
