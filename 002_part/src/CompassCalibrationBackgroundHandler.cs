/*
 * Backs the compass calibration dialog: it marks pointer down, drag and up events as used, and
 * cancels the dialog when a pointer is released on it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CompassCalibrationBackgroundHandler : MonoBehaviour, IDragHandler, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler {

    public CompassCalibrationDialog dialog;

    public void OnDrag(PointerEventData eventData)
    {
        eventData.Use();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        eventData.Use();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
	    if( dialog != null )
        {
            dialog.Cancel();
        }

        eventData.Use();
	}
}
