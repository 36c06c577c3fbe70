/*
 * Marks each drag, pointer-down and pointer-up event that reaches this UI object as used, so the
 * object absorbs those pointer events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HideConfirmationBackgroundHandler : MonoBehaviour, 
    IDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public UIControlsManager uiControlsManager;

    public void OnDrag(PointerEventData eventData)
    {
        // Consume the focus event.
        eventData.Use();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        eventData.Use();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        eventData.Use();
    }
}
