using UnityEngine;

public class ScreenFader : MonoBehaviour {
	public bool sceneStarting = true;
	public bool sceneEnding = false;
	public string levelToLoad;
	public bool pushOnStack;
	public float fadeSpeed = 1.5f;


	void Awake ()
	{
		// Set the texture so that it is the the size of the screen and covers it.
		GetComponent<GUITexture>().pixelInset = new Rect(0f, 0f, Screen.width, Screen.height);
	}
	
	
	void Update ()
	{
		// If the scene is starting...
		if(sceneStarting)
		{
			// Enable the texture before fading.
			GetComponent<GUITexture>().enabled = true;
			
			// Lerp the colour of the texture between itself and transparent.
			GetComponent<GUITexture>().color = Color.Lerp(GetComponent<GUITexture>().color, Color.clear, fadeSpeed * Time.deltaTime);		
			
			// If the texture is almost clear...
			if(GetComponent<GUITexture>().color.a <= 0.05f)
			{
				// ... set the colour to clear and disable the GUITexture.
				GetComponent<GUITexture>().color = Color.clear;
				GetComponent<GUITexture>().enabled = false;
				
				// The scene is no longer starting.
				sceneStarting = false;
			}
		}
		else if(sceneEnding)
		{
			// Enable the texture before fading.
			GetComponent<GUITexture>().enabled = true;
			
			// Lerp the colour of the texture between itself and black.
			GetComponent<GUITexture>().color = Color.Lerp(GetComponent<GUITexture>().color, Color.black, fadeSpeed * Time.deltaTime);
			
			// Check if the screen is almost black.
			if(GetComponent<GUITexture>().color.a >= .95f)
			{
				CustomEvents.FireLevelLoadTransitionEnd(levelToLoad, pushOnStack);
				sceneEnding = false;
			}
		}
		else
		{
			// set the GUITexture to be disabled (don't draw)
			GetComponent<GUITexture>().enabled = false;
		}
	}
	
	void OnEnable ()
	{
		CustomEvents.LevelLoadRequest += CustomEvents_LevelLoadRequest;
	}
	
	void OnDisable ()
	{
		CustomEvents.LevelLoadRequest -= CustomEvents_LevelLoadRequest;
	}
	
	/// <summary>
	/// Ignores skipFade and startPercent; the fade runs regardless.
	/// </summary>
	void CustomEvents_LevelLoadRequest (string level, bool pushOnStack, bool skipFade, float startPercent)
	{
		sceneStarting = false;
		sceneEnding = true;
		GetComponent<GUITexture>().enabled = true;
		levelToLoad = level;
		this.pushOnStack = pushOnStack;
	}
}
