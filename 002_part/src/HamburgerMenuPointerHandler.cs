/*
 * Turns pointer drags on the hamburger menu into vertical scrolling of its list or horizontal
 * sliding of the whole menu, with inertia after release and a snap open or shut. OnPointerDown
 * resets both axis states. The first drag past a threshold on one axis locks that axis for the
 * gesture, since each branch requires the other axis to still be undetermined. After a horizontal
 * release, Update waits for horizontal inertia to stop and then fades uiControlsManager's
 * visibility to 0 or 1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HamburgerMenuPointerHandler : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler {


	public bool isVerticalScrollEnabled = true;
	public bool isHorizontalScrollEnabled = true;
	public float verticalScrollFactor = 2400;
	public float horizontalScrollFactor = 2400;
	public float minYDelta = 5f;
	public float minXDelta = 0.0001f;
	public Scrollbar scrollbar;
	public ScrollRect scrollRect;
	public RectTransform hamburgerMenu;
	public UIControlsManager uiControlsManager;

	public float fadeDuration = 0.75f;
	public bool verticalInertia = true;
	public float verticalDecelerationRate = 35f;
	public bool horizontalInertia = true;
	public float horizontalDecelerationRate = 35f;
	
	private enum HorizontalScrollStates {undetermined, scrolling};
	private enum VerticalScrollStates {undetermined, scrolling};
	private HorizontalScrollStates horizontalScrollState;
	private VerticalScrollStates verticalScrollState;

	private bool fadingPending = false;
	private bool isFading = false;
	private bool fadingIn;
	private float fadeStartTime;
	private float fadeEndTime;
	private float startVisibility;
	public EasingType fadeEasingType = EasingType.Quad;
	

	private float currentDeltaY = 0;
	private float currentDeltaX = 0;

	void Start() {
		if(scrollRect == null) {
			scrollRect = GetComponent<ScrollRect>();
		}
	}

	/// <summary>
	/// Sets the scrollbar to value 1 and stops vertical inertia.
	/// </summary>
	public void Reset() {
		currentDeltaY = 0;
		scrollbar.value = 1;
	}

    public void OnDrag (PointerEventData eventData)
    {
		if(Mathf.Abs(eventData.delta.y) > minYDelta && horizontalScrollState == HorizontalScrollStates.undetermined) {
			// A negative delta at value 1, or a positive one at value 0, would push past the end.
			// Such drags neither scroll nor lock the vertical axis.
			if((scrollbar.value != 1 || eventData.delta.y >= 0) && (scrollbar.value != 0 || eventData.delta.y <= 0)) {
				verticalScrollState = VerticalScrollStates.scrolling;
				if(isVerticalScrollEnabled) {
					currentDeltaY = eventData.delta.y;
					scrollbar.value = GetNewVerticalScrollFromDelta(currentDeltaY);
				}
			}
		}
		if(isHorizontalScrollEnabled) {
			if(Mathf.Abs (eventData.delta.x) > minXDelta && verticalScrollState == VerticalScrollStates.undetermined) {
				horizontalScrollState = HorizontalScrollStates.scrolling;
				// Disabling the ScrollRect stops it moving the list while the menu slides.
				// OnPointerUp re-enables it.
				scrollRect.enabled = false;
				currentDeltaX = eventData.delta.x;
				if(!uiControlsManager.IsHamburgerMenuFading) {
					uiControlsManager.HamburgerMenuVisibility = GetNewHorizontalScrollFromDelta(currentDeltaX);
				}
			}
		}
    }

	private float GetNewVerticalScrollFromDelta(float delta) {
		// For example, a drag of +24 pixels with a factor of 2400 lowers the value by 0.01.
		return Mathf.Clamp01(scrollbar.value - delta / verticalScrollFactor);
	}

	private float GetNewHorizontalScrollFromDelta(float delta) {
		// Positive x opens the menu. For example, visibility 0.5 plus a 120 pixel drag at a factor
		// of 2400 gives 0.55.
		return Mathf.Clamp01(uiControlsManager.HamburgerMenuVisibility + delta / horizontalScrollFactor);
	}
	
	public void OnPointerDown (PointerEventData eventData)
	{
		verticalScrollState = VerticalScrollStates.undetermined;
		horizontalScrollState = HorizontalScrollStates.undetermined;
		currentDeltaX = 0;
		currentDeltaY = 0;
	}
	
   	public void OnPointerUp (PointerEventData eventData)
   	{
		if(horizontalScrollState == HorizontalScrollStates.scrolling) {
		    fadingPending = true;
			scrollRect.enabled = true;
		}
   	}

	void Update() {
		if (verticalInertia) {
			UpdateVerticalInertia();
		}
		if (horizontalInertia) {
			UpdateHorizontalInertia();
		}

		if(fadingPending) {
			// With inertia on, the snap waits until UpdateHorizontalInertia has brought
			// currentDeltaX to 0.
			if(!horizontalInertia || (horizontalInertia && currentDeltaX == 0)) {
				// Below one half the menu fades shut, and from one half up it fades open. A menu
				// already fully open or shut needs no fade, so the pending flag is just cleared.
				if(uiControlsManager.HamburgerMenuVisibility > 0 && uiControlsManager.HamburgerMenuVisibility < 0.5f) {
					isFading = true;
					fadingIn = false;
					// Real time is used so the fade runs regardless of Time.timeScale.
					fadeStartTime = Time.realtimeSinceStartup;
					// The duration scales with the current visibility. At 0.4 with fadeDuration
					// 0.75, the fade takes 0.3 seconds.
					fadeEndTime = fadeStartTime + fadeDuration * uiControlsManager.HamburgerMenuVisibility;
					startVisibility =  uiControlsManager.HamburgerMenuVisibility;
				} else if(uiControlsManager.HamburgerMenuVisibility < 1 && uiControlsManager.HamburgerMenuVisibility >= 0.5f) {
					isFading = true;
					fadingIn = true;
					fadeStartTime = Time.realtimeSinceStartup;
					fadeEndTime = fadeStartTime + fadeDuration * uiControlsManager.HamburgerMenuVisibility;
					startVisibility =  uiControlsManager.HamburgerMenuVisibility;
				}
				fadingPending = false;
			}
		}

		if (isFading) {
			if (Time.realtimeSinceStartup >= fadeEndTime) {
				if (fadingIn) {
					uiControlsManager.HamburgerMenuVisibility = 1f;
				} else {
					uiControlsManager.HamburgerMenuVisibility = 0f;
				}
				isFading = false;
			} else {
				float t = (Time.realtimeSinceStartup - fadeStartTime) / (fadeEndTime - fadeStartTime);
				if(fadingIn) {
					uiControlsManager.HamburgerMenuVisibility = startVisibility + (1f - startVisibility) * Easing.EaseIn(t, fadeEasingType);
				} else {
					// Fading out scales the start value down toward 0 along the ease-out curve.
					// Fading in covers the remaining gap up to 1.
					uiControlsManager.HamburgerMenuVisibility = startVisibility * (1f - Easing.EaseOut(t, fadeEasingType));
				}
			}
		}
	}
					
		
	private void UpdateVerticalInertia() {
		// Each frame the last drag delta shrinks by the deceleration rate times the unscaled frame
		// time and is applied again. For example, a rate of 35 and a 0.02 second frame remove 0.7
		// pixels. A delta smaller than one step drops to 0 rather than changing sign.
		if (Mathf.Abs(currentDeltaY) > 0.1f) {
			float decelQuantity = verticalDecelerationRate * Time.unscaledDeltaTime;
			if (decelQuantity > Mathf.Abs (currentDeltaY)) {
				currentDeltaY = 0;
			} else if (currentDeltaY >= 0) {
				currentDeltaY -= decelQuantity;
			} else {
				currentDeltaY += decelQuantity;
			}
				scrollbar.value = GetNewVerticalScrollFromDelta(currentDeltaY);
		}
	}

	private void UpdateHorizontalInertia() {
		// Horizontal momentum is dropped once the menu is fully closed.
		if (Mathf.Abs (currentDeltaX) > 0.1f && uiControlsManager.HamburgerMenuVisibility != 0){
			float decelQuantity = horizontalDecelerationRate * Time.unscaledDeltaTime;
			if (decelQuantity > Mathf.Abs (currentDeltaX)) {
				currentDeltaX = 0;
			} else if (currentDeltaX >= 0) {
				currentDeltaX -= decelQuantity;
			} else {
				currentDeltaX += decelQuantity;
			}
			if(!uiControlsManager.IsHamburgerMenuFading) {
				uiControlsManager.HamburgerMenuVisibility = GetNewHorizontalScrollFromDelta(currentDeltaX);
			}
		} else {
			currentDeltaX = 0;
		}
		
	}
}
