/*
 * A screen button that polls touch, mouse and keyboard in Update and keeps a tracking state
 * recording which source is holding it down. A press starts only while the button is enabled and
 * either a touch or mouse position falls inside the circle inscribed in boundsRectTransform's
 * corners, or the key goes down. A release comes when that same source lets go or the button is
 * disabled. changedThisFrame is cleared at the top of each Update, so the WasPressed and
 * WasReleased properties are true only for the frame of the change. The pointer handlers never
 * change the state; they only mark UI events inside the button, or from the tracked pointer, as
 * used.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonPad : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	
	public bool allowTouch = true;
	public bool allowMouse = true;
	public bool allowKeyboard = true;
	
	public bool vibrateOnDown;
	public bool vibrateOnUp;
	
	public bool buttonEnabled = true;
	
	public KeyCode key = KeyCode.Space;
	
	public RectTransform boundsRectTransform;
	public RectTransform iconRectTransform;
	
	public bool IsDown { get { return trackingState != InputTrackingState.NotTracked; } } 
	public bool IsUp { get { return trackingState == InputTrackingState.NotTracked; } } 
	
	public bool WasPressedThisFrame { get { return changedThisFrame && IsDown; } }
	public bool WasReleasedThisFrame { get { return changedThisFrame && IsUp; } }

	/// <summary>
	/// Start at extreme values so the first corner replaces them. They are computed only in Start,
	/// so later moves or resizes of the rect are not picked up.
	/// </summary>
	Vector2 minCorner = new Vector2(float.MaxValue, float.MaxValue);
	Vector2 maxCorner = new Vector2(float.MinValue, float.MinValue);
	
	public Animator buttonAnimator;
	
	Vector3[] worldCorners = new Vector3[4];
	public bool changedThisFrame;
	
	public InputTrackingState trackingState;
	
	public float downTime;
	public float upTime;
	public int mouseButton;
	public int touchId = -1;
	public bool touchOnlyOnBegan;
	
	public Vector2 downPosition;
	public Vector2 currentPosition;
	
	// Determine a rect object from its world space corners
	void CalculateCenterFromCorners() {	
		boundsRectTransform.GetWorldCorners(worldCorners);
		for (int i = 0; i < worldCorners.Length; ++i) {
			if (worldCorners[i].x < minCorner.x) {
				minCorner.x = worldCorners[i].x;
			}
			if (worldCorners[i].x > maxCorner.x) {
				maxCorner.x = worldCorners[i].x;
			}
			if (worldCorners[i].y < minCorner.y) {
				minCorner.y = worldCorners[i].y;
			}
			if (worldCorners[i].y > maxCorner.y) {
				maxCorner.y = worldCorners[i].y;
			}
		}
	}
	
	bool PointInRect(Vector2 pt) {
		return pt.x >= minCorner.x && pt.x <= maxCorner.x && pt.y >= minCorner.y && pt.y <= maxCorner.y;
	}
	
	/// <summary>
	/// The circle is centred on the bounding box, with a diameter equal to its shorter side. For
	/// corners (0,0) to (200,100), the centre is (100,50) and the radius is 50, so (160,50) is
	/// inside the rect but outside the circle.
	/// </summary>
	bool PointInCircle(Vector2 pt) {
		var delta = maxCorner - minCorner;
		var center = (delta / 2f) + minCorner;
		var diameter = Mathf.Min(delta.x, delta.y);
		var radius = diameter / 2f;
		return Vector2.Distance(pt, center) <= radius;
	}
	
	void StartTracking (InputTrackingState trackingState) {
		this.trackingState = trackingState;
		changedThisFrame = true;
		if (buttonAnimator != null) {
			buttonAnimator.enabled = true;
			buttonAnimator.SetBool("Down", true);
		}
		if (vibrateOnDown) {
			Utils.CustomVibration(100);
		}
		
	}
	
	void StopTracking() {
		this.trackingState = InputTrackingState.NotTracked;
		touchId = -1;
		changedThisFrame = true;
		if (buttonAnimator != null) {
			buttonAnimator.enabled = true;
			buttonAnimator.SetBool("Down", false);
		}
		if (vibrateOnUp) {
			Utils.CustomVibration(100);
		}
	}
	
	void Start() {
		CalculateCenterFromCorners();
	}
	
	void Update() {
		changedThisFrame = false;
		switch (trackingState) {
		case InputTrackingState.NotTracked:
			if (!buttonEnabled) {
				break;
			}
			// While any touch exists, touch is checked first and mouse and keyboard are skipped
			// for that frame.
			if (allowTouch && Input.touchCount > 0) {
				for (int i = 0; i < Input.touches.Length; ++i) {
					var touch = Input.touches [i];
					if (PointInCircle(touch.position)) {
						// With touchOnlyOnBegan set, a finger that was already down and then
						// slides onto the button does not press it.
						if (touchOnlyOnBegan) {
							var testTouch = Input.GetTouch(i); // updated result
							if (testTouch.phase != TouchPhase.Began) { // Phase updated result
								continue;
							}
						}
						StartTracking(InputTrackingState.Touch);
						// Stores the finger id so the Touch case can follow this one finger.
						touchId = touch.fingerId;
						break;
					}
				}
			} else if (allowMouse && Input.GetMouseButtonDown(mouseButton)) {
				if (PointInCircle(Input.mousePosition)) {
					StartTracking(InputTrackingState.Mouse);
				}
			} else if (allowKeyboard && Input.GetKeyDown(key)) {
				StartTracking(InputTrackingState.Keyboard);
			}
			break;
		case InputTrackingState.Keyboard:
			if (!Input.GetKey(key) || !buttonEnabled) {
				StopTracking();
			}
			break;
		case InputTrackingState.Mouse:
			if (!Input.GetMouseButton(mouseButton) || !buttonEnabled) {
				StopTracking();
			}
			break;
		case InputTrackingState.Touch:
			// Releases only when the tracked finger is gone from the active touches. Sliding off
			// the button while still touching keeps it held.
			bool anyTouch = false;
			for (int i = 0; i < Input.touches.Length; ++i) {
				var touch = Input.touches [i];
				if (touch.fingerId == touchId) {
					anyTouch = true;
				}
			}
			if (!anyTouch || !buttonEnabled) {
				StopTracking();
			}
			break;
		}
	}
	
	public void OnPointerDown(PointerEventData eventData) {
		if (eventData.used) {
			return;
		}
		// During a mouse or touch hold, only the event whose pointerId equals touchId is consumed.
		// A mouse hold leaves touchId at -1.
		if (trackingState == InputTrackingState.Mouse || trackingState == InputTrackingState.Touch) {
			if (eventData.pointerId == this.touchId) {
				eventData.Use();
			}
		} 
		else if (PointInCircle(eventData.position)) {
			eventData.Use();
		}
	}
	
	public void OnPointerUp (PointerEventData eventData) {
		if (eventData.used) {
			return;
		}
		if (trackingState == InputTrackingState.Mouse || trackingState == InputTrackingState.Touch) {
			if (eventData.pointerId == this.touchId) {
				eventData.Use();
			} 
		} 
		else if (PointInCircle(eventData.position)) {
			eventData.Use();
		}
	}
}
