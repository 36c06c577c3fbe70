/*
 * Logs the active scene to Google Analytics as a screen view when this component starts, looking
 * the tracker up in the scene if none was assigned, and logs an error if none exists.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelTracking : MonoBehaviour {

	public GoogleAnalyticsV4 tracker;

	// Use this for initialization
	void Start () {
		TracSceneAsScreen();
	}

	void TracSceneAsScreen() {
		if ( tracker == null ) {
			tracker = FindObjectOfType<GoogleAnalyticsV4>();
		}

		if ( tracker != null ) {

			string sceneName = SceneManager.GetActiveScene().name;
			// The loading scene is skipped so it is never reported as a screen.
			if ( sceneName != GameState.LoadingLevel ) {
				Debug.Log("[TRACKING] : LogScreen(\"" + sceneName + "\")");
				tracker.LogScreen(sceneName);	
			}

		} else {
			Debug.LogError("GoogleAnalyticsV4 was not found in the scene. Failed to track level change");
		}
	}
}
