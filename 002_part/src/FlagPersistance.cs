/*
 * Saves and restores the plantable flags in a scene through PlayerPrefs. Start finds every
 * FlagPickupHandler and loads the stored state for the active scene if any flags exist. When a
 * level load is requested, all flags are first saved as a JSON array under a key built from the
 * scene name. On loading, each stored entry is matched to a flag by name and applied to it.
 */
using UnityEngine;
using SimpleJSON;
using UnityEngine.SceneManagement;

public class FlagPersistance : MonoBehaviour {

	FlagPickupHandler[] flagHandlers;

	// Use this for initialization
	void Start () {
		flagHandlers = FindObjectsOfType<FlagPickupHandler>();
		Debug.Log ("Persistent Flags found in scene: " + flagHandlers.Length);

		if (flagHandlers.Length > 0) {
			LoadFlagsState (SceneManager.GetActiveScene().name);
		}
	}

	void OnEnable() {
		CustomEvents.LevelLoadRequest += CustomEvents_LevelLoadRequest;
	}

	void OnDisable() {
		CustomEvents.LevelLoadRequest -= CustomEvents_LevelLoadRequest;
	}

	string GetKeyName(string level) {
		return "plantable_flags::" + level;
	}

	void CustomEvents_LevelLoadRequest (string level, bool pushOnStack, bool skipFade, float fadeStart)
	{
		// Saves the scene being left, before the load, so the current positions are kept.
		SaveFlagsState (SceneManager.GetActiveScene().name);
	}

	public FlagPickupHandler GetFlagByName(string name) {

		for(int i  = 0; i < flagHandlers.Length; i++) {
			// The first flag with a matching name wins; if names are duplicated, the later flags
			// never get stored state.
			if(name == flagHandlers[i].flagName) {
				return flagHandlers [i];
			}
		}

		return null;
	}

	public void LoadFlagsState(string level) {

		string key = GetKeyName (level);

		if(!PlayerPrefs.HasKey (key)) {
			Debug.Log ("PlayerPrefs key not found: " + key + " skipping flag positioning");
			return; 
		}

		Debug.Log ("Loading flag state from key: " + key);

		string jsonString = PlayerPrefs.GetString (key);

		JSONArray jarray = JSON.Parse (jsonString).AsArray;

		Debug.Log ("Flags state from key: " + key);

		for(int i = 0; i < jarray.Count; i++) {

			JSONClass node = jarray[i].AsObject;
			string name = node["name"];

			Debug.Log ("Flag state found: '" + name + "'");

			FlagPickupHandler handler = GetFlagByName(name);

			// Stored entries with no matching flag in the scene are skipped.
			if(handler != null) {
				Debug.Log ("Matching flag handler found: '" + name + "'");
				handler.ApplyJSON(node);
			}
		}
	}

	public void SaveFlagsState(string level) {

		JSONArray jarray = new JSONArray();

		for(int i = 0; i < flagHandlers.Length; i++) {
			FlagPickupHandler handler = flagHandlers [i];
			jarray.Add(handler.ToJSON());
		}

		string jsonString = jarray.ToString();

		string key = GetKeyName (level);

		Debug.Log ("Saving flags state to key: " + key);

		// Overwrites the whole entry for this scene, with one element for each flag found at
		// Start.
		PlayerPrefs.SetString (key, jsonString);

		PlayerPrefs.Save();		
	}
}
