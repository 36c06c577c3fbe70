/*
 * Measures play time from Start, using UTC timestamps, and ends the analytics session on quit.
 * Focus and pause callbacks only log their status.
 */
using UnityEngine;
using System;

public class PauseTracking : MonoBehaviour {

	DateTime lastResume;
	TimeSpan ellapsed;

	bool hasFocus = true;
	bool isPaused;
	public GoogleAnalyticsV4 tracker;

	void Start() {

		if ( tracker == null ) {
			tracker = FindObjectOfType<GoogleAnalyticsV4>();
		}

		StartTrackingTime();
	}

	void StartTrackingTime() {
		lastResume  = DateTime.UtcNow;
		ellapsed = new TimeSpan(0);
	}

	void PauseTimeTracking() {
		// Adds the span since the last resume, so paused intervals can be left out of the total.
		ellapsed += DateTime.UtcNow - lastResume;
	}
	
	void ResumeTimeTracking() {
		lastResume = DateTime.UtcNow;
	}

	void EndTimeTracking() {
		PauseTimeTracking();
		tracker.StopSession();
	}

	void OnApplicationFocus(bool focusStatus) {
		Debug.Log("OnApplicationFocus(" + focusStatus + ")");
	}

	void OnApplicationPause(bool pauseStatus) {
		Debug.Log("OnApplicationPause(" + pauseStatus + ")");
	}

	void OnApplicationQuit() {
		Debug.Log("OnApplicationQuit()");
		EndTimeTracking();
	}

}
