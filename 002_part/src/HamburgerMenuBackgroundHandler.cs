/*
 * Swallows drags and presses on the menu background and closes the hamburger menu on release. Use
 * marks each event as handled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HamburgerMenuBackgroundHandler : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler {

	public UIControlsManager uiControlsManager;

    public void OnDrag (PointerEventData eventData)
    {
		eventData.Use ();
    }

	public void OnPointerDown (PointerEventData eventData)
	{
		eventData.Use ();
	}

	public void OnPointerUp (PointerEventData eventData) {
		if(uiControlsManager != null) {
			uiControlsManager.HideHamburgerMenu();
		}
		eventData.Use ();
	}
}
