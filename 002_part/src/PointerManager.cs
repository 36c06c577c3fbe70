/*
 * Receives pointer events for this object and relays them to every enabled IExtendedPointerHandler
 * found on it or its children at Start. A handler sees events already marked used only when its
 * RunOnUsedData is set, and drag events go only to handlers that also implement IDragHandler.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerManager : MonoBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
{

	IExtendedPointerHandler[] handlers;
	// Use this for initialization
	void Start ()
	{
		// Handlers added after Start are not included.
		handlers = gameObject.GetComponentsInChildren<IExtendedPointerHandler>();
	}

	public void OnPointerDown (PointerEventData eventData)
	{
		for(int i = 0;i<handlers.Length;i++) {
			if(!handlers[i].enabled)
				continue;
			if(handlers[i].RunOnUsedData || !eventData.used) {
				handlers[i].OnPointerDown(eventData);
			}
		}
	}

	public void OnPointerUp (PointerEventData eventData)
	{
		for(int i = 0;i<handlers.Length;i++) {
			if(!handlers[i].enabled)
				continue;
			if(handlers[i].RunOnUsedData || !eventData.used) {
				handlers[i].OnPointerUp(eventData);
			}
		}
	}

	public void OnDrag (PointerEventData eventData)
	{
		for(int i = 0;i<handlers.Length;i++) {
			if(!handlers[i].enabled)
				continue;
			if(handlers[i].RunOnUsedData || !eventData.used) {
				var dragHanlder = handlers[i] as IDragHandler;
				if(dragHanlder!=null)
					dragHanlder.OnDrag(eventData);
			}
		}
	}
}
