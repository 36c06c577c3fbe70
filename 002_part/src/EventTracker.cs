/*
 * Forwards every CustomEvents.TrackingEvent broadcast to a GoogleAnalyticsV4 component as an
 * analytics event. The tracker is taken from the Inspector first, then from this GameObject, then
 * from anywhere in the scene. The subscription lasts only while the component is enabled.
 */
using UnityEngine;

public class EventTracker : MonoBehaviour {    

    public GoogleAnalyticsV4 tracker;

    void Start() {
        if (tracker == null) {
            tracker = GetComponent<GoogleAnalyticsV4>();
        }
        if (tracker == null) {
            tracker = FindObjectOfType<GoogleAnalyticsV4>();
        }
        if (tracker == null) {
            Debug.LogError("GoogleAnalyticsV4 tracker not supplied, tracking will fail silently");
        }
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps a disabled or destroyed component from
    /// still receiving events.
    /// </summary>
    void OnEnable() {
        CustomEvents.TrackingEvent += CustomEvents_TrackingEvent;
    }
    void OnDisable() {
        CustomEvents.TrackingEvent -= CustomEvents_TrackingEvent;
    }

    void CustomEvents_TrackingEvent(string category, string action, string label, int value) {
        // With no tracker found, events are dropped without any further log line.
        if (tracker != null) {
            if (Debug.isDebugBuild) {
                Debug.Log("TRACKING: " + category + ", " + action + ", " + label + ", " + value);
            }
            tracker.LogEvent(category, action, label, value);
        }
    }
}
