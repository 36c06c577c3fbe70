using UnityEngine;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

/// <summary>
/// Editor helper that writes the transforms of the "Labels" children under "Globe Borders" to an
/// XML file under the project data folder and reads them back.
/// </summary>
public class BordersEditor : MonoBehaviour {
	private static string filename = "/Levels/Globe/Borders/borderLabels.xml";

	public BordersEditor() {}
	
	[System.Serializable]
	public class GameObjectRecord
	{
		public string name;
		
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;
	}
	
	/// <summary>
	/// Disables itself in play mode, so it only does anything in the editor.
	/// </summary>
	void Start() {
		if (Application.isPlaying) {
			enabled = false;
		}
	}
		
	// Attempts to load labels
	// See SaveLabels() for where we search for labels.
	// Enumerates each child and checks if it matches up with one stored in the saved file.
	public void LoadLabels() {
		GameObject labelsRoot = GetLabelsRoot();
		
		if (labelsRoot == null) {
			if (Debug.isDebugBuild)
				Debug.Log("Oops, no labels found!");
			return;
		}
		
		string binoLabelFile = Application.dataPath + filename;
		if (!System.IO.File.Exists(binoLabelFile))
		{
			if (Debug.isDebugBuild)
				Debug.Log("Failed to load labels: File with saved data not found.");
			return;
		}
		
		// First, sort the labels by name
		SortedList<string, GameObject> sortedLabelsList = new SortedList<string, GameObject>();
		// SortedList.Add throws on a duplicate key, so two labels with the same name abort the
		// whole load.
		foreach (Transform trans in labelsRoot.transform) {
			sortedLabelsList.Add(trans.gameObject.name, trans.gameObject);
		}
		
		// Open the labels file
		XmlSerializer deserializer = new XmlSerializer(typeof(List<GameObjectRecord>));
		FileStream stream = new FileStream(binoLabelFile, FileMode.Open);
		XmlReaderSettings settings = new XmlReaderSettings();
		// A null resolver means external entities and DTDs referenced by the file are not fetched.
		settings.XmlResolver = null;
		XmlReader reader = XmlReader.Create(stream, settings);
		List<GameObjectRecord> labelsList = (List<GameObjectRecord>)deserializer.Deserialize(reader);
		reader.Close();
		stream.Close();
		
		// Go through each loaded name/location/etc, and update the respective script
		foreach (GameObjectRecord record in labelsList) {
			// Saved records with no matching child are skipped, and children with no record keep
			// their current transform.
			if (!sortedLabelsList.ContainsKey(record.name)) {
				if (Debug.isDebugBuild)
					Debug.Log("Warning: Could not find border label mesh for: " + record.name);
				continue;
			}
			
			GameObject go = sortedLabelsList[record.name];
			// Position and rotation are world space while scale is local, matching what SaveLabels
			// records.
			go.transform.position = record.position;
			go.transform.rotation = record.rotation;
			go.transform.localScale = record.scale;
		}
		
		if (Debug.isDebugBuild)
			Debug.Log("Loaded labels from: " + filename);
	}
	
	
	// Attempts to save labels
	// It searches for the labels by first searching for the GameObject of name "Globe Borders".
	// Then it searches for the child named "Labels" 
	// After getting the Labels group, it stores the name+position+rotation+scale of each of its children
	public void SaveLabels() {
		GameObject labelsRoot = GetLabelsRoot();
		
		if (labelsRoot == null) {
			if (Debug.isDebugBuild)
				Debug.Log("Oops, no labels found!");
			return;
		}
		
		// We find a list of labels, and then we record their location, rotation, and scale 
		List<GameObjectRecord> bbList = new List<GameObjectRecord>();
		foreach (Transform trans in labelsRoot.transform) {
			GameObjectRecord bb = new GameObjectRecord();
			bb.name = trans.gameObject.name;
			bb.position = trans.position;
			bb.rotation = trans.rotation;
			bb.scale = trans.localScale;
			bbList.Add(bb);
		}
		
		// Open the labels file
		XmlSerializer serializer = new XmlSerializer(typeof(List<GameObjectRecord>));
		// StreamWriter overwrites any existing file, so each save replaces the previous label set
		// completely.
		TextWriter textWriter = new StreamWriter(Application.dataPath + filename);
		serializer.Serialize(textWriter, bbList);
		textWriter.Close();
		
		if (Debug.isDebugBuild)
			Debug.Log("Saved labels to: " + filename);
	}
	
	// Look in GameObject "Globe Borders" for child "Labels"
	GameObject GetLabelsRoot() {
		GameObject root = GameObject.Find("Globe Borders");
		if (root == null)
			return null;
		
		// Only direct children are searched, so a nested "Labels" object is not found.
		foreach (Transform trans in root.transform) {
			if (trans.gameObject.name.Equals("Labels")) {
				return trans.gameObject;
			}
		}
		return null;
	}
}
