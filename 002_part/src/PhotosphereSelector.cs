/*
 * Loads the panorama texture named by GameState.Instance.photosphereToLoad onto this object's
 * renderer at Start, and fills the attribution text when one is found. The lookup matches the
 * controller's but keeps its own static cache.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PhotosphereSelector : MonoBehaviour {
	public Text attributionText;
	
	public static readonly String textureFolder = "Images/Photospheres/"; 

	private static SimpleJSON.JSONNode attributionsRoot;

	void Start()
	{
		GameObject attText = GameObject.Find("Attribution Text");
		// The found object is only used when no text was assigned in the inspector; if neither
		// exists, attribution display is skipped.
		if(attributionText == null && attText != null)
		{
			attributionText = attText.GetComponent<Text>();
		}
		
		// Nothing is loaded for a null or empty name. A failed load only logs and leaves the
		// renderer's texture unchanged.
		if(!String.IsNullOrEmpty(GameState.Instance.photosphereToLoad))
		{
			UnityEngine.Object texture = Resources.Load(textureFolder+GameState.Instance.photosphereToLoad);
			
			if(texture == null)
			{
				Debug.LogError("failed to load texture from resource at path: '"+textureFolder+GameState.Instance.photosphereToLoad+"'");
			}
			else
			{
				GetComponent<Renderer>().material.mainTexture = texture as Texture;
			}
			
			if(attributionText != null) {
				string attribution = GetAttribution(GameState.Instance.photosphereToLoad);
				
				if(attribution != null) {
					attributionText.text = attribution;
				} else {
					attributionText.text = string.Empty;
				}
			}
		}	
	}
	
	/// <summary>
	/// Case-sensitive linear search returning the first matching "attribution", or null; a missing
	/// asset is retried on each call because the cache stays null.
	/// </summary>
	private string GetAttribution(string photosphere)
	{
		if(attributionsRoot == null)
		{
			string attributionResourcePath = "Images/Photospheres/attributions";
			TextAsset attributionsAsset = Resources.Load(attributionResourcePath) as TextAsset;
			
			if(attributionsAsset == null)
			{
				if(Debug.isDebugBuild) {
					Debug.Log("Unable to resolve to read attributions JSON file.");
				}
				return null;
			}
			
			attributionsRoot = SimpleJSON.JSON.Parse(attributionsAsset.text);
		}
		
		SimpleJSON.JSONArray attributions = attributionsRoot["attributions"] as SimpleJSON.JSONArray;
		
		for(int i=0; i<attributions.Count; i++)
		{
			SimpleJSON.JSONNode attribution = attributions[i];
			if(photosphere.Equals(attribution["image"].Value))
			{
				return (string)attribution["attribution"];
			}
		}
		
		if(Debug.isDebugBuild) {
			Debug.Log("Could not find attribution for this photosphere: "+photosphere);
		}
		
		return null;
	}
}
