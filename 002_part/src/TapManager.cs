/*
 * Turns pointer down and up pairs into taps on ITapable components. A press is tracked only when a
 * ray from the main camera through the pointer hits an ITapable on layerMask. That press event is
 * consumed. A release counts as a tap when it comes within maxTouchDownTime seconds and the
 * pointer is still over an ITapable. That component, which may differ from the one pressed, then
 * receives Tap.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class TapManager : MonoBehaviour, IExtendedPointerHandler
{
	private bool trackingTap = false;

    private float downTime;
	public float maxTouchDownTime = 1.0f;

    public LayerMask layerMask;

    /// <summary>
    /// Maps the interface's enabled property onto the component's own enabled flag.
    /// </summary>
    bool IExtendedPointerHandler.enabled
    {
        get { return base.enabled; }
        set { base.enabled = value; }
    }

    public void OnPointerDown(PointerEventData eventData)
	{
	    ITapable tapable = GetTapableFromEvent(eventData);
		if (tapable == null)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("TapManager::OnPointerDown() raycast missed tappables, skipped processing");
			}
			return;
		}
		trackingTap = true;
		downTime = Time.time;
        //We "use" the event so no other scripts can respond to the same event
        eventData.Use();

		if (Debug.isDebugBuild)
		{
			Debug.Log("TapManager::OnPointerDown() tracking pointer down");
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!trackingTap)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("TapManager::OnPointerUp() not currently tracking down, skipped processing up");
			}
			return;
		}

		// Tracking clears before any check, so a rejected release never leaves a press pending.
		trackingTap = false;

		var diff = Time.time - downTime;
		// Pressed at 2.0 and released at 3.5 with a limit of 1.0, the diff of 1.5 is rejected.
		if (diff > maxTouchDownTime)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("TapManager::OnPointerUp() time diff was too great from down to up: " + diff);
			}
			return;
		}
        
        var tapable = GetTapableFromEvent(eventData);
        if (tapable == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("TapManager::OnPointerUp() raycast missed tappables, skipped processing");
            }
            return;
        }
		if (Debug.isDebugBuild)
		{
            Debug.Log("TapManager::OnPointerUp() triggering tap: " + diff);
		}
        tapable.Tap();
	}

    public bool RunOnUsedData { get { return true; } }

    /// <summary>
    /// Returns the first MonoBehaviour on the hit object itself that implements ITapable, in
    /// GetComponents order; it returns null on a miss or when no such component exists.
    /// </summary>
    public ITapable GetTapableFromEvent(PointerEventData eventData)
    {
        var cam = Camera.main;
        var ray = cam.ScreenPointToRay(eventData.position);
        var raycast = Utils.RaycastLayerMask(ray.origin, ray.direction, layerMask);

        if (raycast == null)
        {
            return null;
        }
        var monos = raycast.Value.transform.gameObject.GetComponents<MonoBehaviour>();
        if (Debug.isDebugBuild)
        {
            Debug.Log("Tap hit: " + raycast.Value.transform.gameObject.name);
        }
        for (int i = 0; i < monos.Length; i++)
        {
            if (monos[i] is ITapable)
            {
                return (monos[i] as ITapable);
            }
        }
        return null;
    }
}
