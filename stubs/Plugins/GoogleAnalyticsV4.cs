// Stand-in for the Google Analytics v4 Unity plugin: nothing is sent; each call is logged with
// Debug.Log and recorded in GoogleAnalyticsV4.Hits for tests to read.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    /// <summary>
    /// Every call made on any tracker, in order, e.g. "LogScreen(everest)",
    /// "LogEvent(ui, video, video-skip, 0)", "StopSession()".
    /// </summary>
    public static readonly List<string> Hits = new List<string>();

    public void LogScreen(string title)
    {
        Record("LogScreen(" + title + ")");
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Record("LogEvent(" + eventCategory + ", " + eventAction + ", " + eventLabel + ", " + value + ")");
    }

    public void StopSession()
    {
        Record("StopSession()");
    }

    private static void Record(string hit)
    {
        Hits.Add(hit);
        Debug.Log("[GoogleAnalyticsV4] " + hit);
    }
}
