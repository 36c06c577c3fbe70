/*
 * Pointer down and up callbacks, plus RunOnUsedData and enabled flags.
 */
using UnityEngine.EventSystems;

public interface IExtendedPointerHandler
{
	void OnPointerDown(PointerEventData eventData);
	void OnPointerUp(PointerEventData eventData);

	bool RunOnUsedData { get; }
	bool enabled { get; set; }
}
