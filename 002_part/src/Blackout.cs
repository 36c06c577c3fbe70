/*
 * Covers the screen with a full-screen Image and animates its colour to fade the view in and out
 * around level loads. Awake shows the image in the shared fade colour, and Start then fades it to
 * clear. A level-load request either ends the transition at once or fades to the fade colour
 * first. A percent request sets the colour directly. Coroutines share one start-time token, so a
 * newer fade can stop an older one still running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class Blackout : MonoBehaviour
{	
	private Image image;
	public float fadeLength = 1;
	/// <summary>
	/// Token for the newest fade. A loop that finds a value other than its own start time stops, so
	/// fades started in the same frame do not cancel each other.
	/// </summary>
	private float latestFadeStartTime;
	
	private void Awake()
	{
		image = GetComponent<Image>();
		// Shown right away so the first frame is covered before Start begins fading in.
		image.color = GameState.Instance.fadeColor;
		image.enabled = true;
	}
	
	private void Start()
	{
		StartCoroutine(FadeIn(fadeLength, GameState.Instance.fadeColor));	
	}
	
	private void OnEnable ()
	{
		CustomEvents.LevelLoadRequest += CustomEvents_LevelLoadRequest;
		CustomEvents.ScreenFadePercentRequest += CustomEvents_ScreenFadePercentRequest;
	}
	
	private void OnDisable ()
	{
		CustomEvents.LevelLoadRequest -= CustomEvents_LevelLoadRequest;
		CustomEvents.ScreenFadePercentRequest -= CustomEvents_ScreenFadePercentRequest;
	}
	
	private void CustomEvents_ScreenFadePercentRequest (float percent, Color targetColor)
	{
		// Storing the colour here means later fades that read GameState use it too.
		GameState.Instance.fadeColor = targetColor;
		float percentEased = Easing.EaseOut(percent, EasingType.Sine);
	
		// Zero hides the image. Any other value is a linear lerp from clear by the raw percent.
		if(percent == 0)
		{
			image.color = Color.clear;
			image.enabled = false;
			
		}
		else
		{
			image.enabled = true;
			image.color = Color.Lerp(Color.clear, targetColor, percent);	
		}
	}
	
	private void CustomEvents_LevelLoadRequest (string levelToLoad, bool pushOnStack, bool skipFade, float fadeStart)
	{
		if(skipFade)
		{
			// With no fade, the transition-begin event is not fired and the end event fires at
			// once.
			CustomEvents.FireLevelLoadTransitionEnd(levelToLoad, pushOnStack);
		}
		else
		{
			StartCoroutine(FadeOut(fadeLength, levelToLoad, pushOnStack, GameState.Instance.fadeColor, fadeStart));
		}
	}
	
	private IEnumerator FadeIn(float time, Color color)
	{
		float startTime = Time.time;
		latestFadeStartTime = startTime;
		image.color = color;
		image.enabled = true;
		yield return null;

		while(true)
		{
			// A newer fade has taken over, so this one stops where it is.
			if(latestFadeStartTime != startTime)
			{
				break;
			}
			
			float percent = Mathf.Clamp01((Time.time - startTime)/time);
			float percentEased = Easing.EaseOut(percent, EasingType.Sine);
			
			image.color = Color.Lerp(color, Color.clear, percentEased);
			
			if(percentEased >= 1f)
			{
				break;
			}
			
			yield return null;
		}
		
		// The image is hidden only if no newer fade replaced this one, but fading-finished fires
		// in both cases.
		if(latestFadeStartTime == startTime)
		{
			image.enabled = false;
		}
		
		CustomEvents.FireFadingFinished(true);
	}
	
	private IEnumerator FadeOut (float time, string levelToLoad, bool pushOnStack, Color color, float startPercent = 0f)
	{
		// Backdating the start lets a fade resume partway through. With time 1 and startPercent
		// 0.5, startTime is now minus 0.5, so percent starts at 0.5.
		float timeOffset = startPercent * time;
		CustomEvents.FireLevelLoadTransitionBegin(levelToLoad, pushOnStack);
		float startTime = Time.time - timeOffset;
		latestFadeStartTime = startTime;
		image.color = Color.clear;
		image.enabled = true;
		yield return null;

		while(true)
		{
			float percent = Mathf.Clamp01((Time.time - startTime)/time);
			float percentEased = Easing.EaseOut(percent, EasingType.Sine);
			image.color = Color.Lerp(Color.clear, color, percentEased);
			
			if(percentEased >= 1f)
			{
				break;
			}
			
			yield return null;
		}
		
		// The level transition ends only once the screen is fully covered.
		CustomEvents.FireLevelLoadTransitionEnd(levelToLoad, pushOnStack);
		CustomEvents.FireFadingFinished(false);
	}
	
	public void TriggerFadeIn ()
	{
		StartCoroutine(FadeIn(fadeLength, GameState.Instance.fadeColor));	
	}
	
	public void TriggerFadeOut ()
	{
		// Calls the overload that takes no level, so no level-transition events fire.
		StartCoroutine(FadeOut(fadeLength, GameState.Instance.fadeColor));	
	}
	
	private IEnumerator FadeOut (float duration, Color color, float startPercent = 0f)
	{
		float timeOffset = startPercent * duration;
		float startTime = Time.time - timeOffset;
		latestFadeStartTime = startTime;
		image.color = Color.clear;
		image.enabled = true;
		yield return null;

		while(true)
		{
			// a new fade start has been requested, stop all prior ones
			if(latestFadeStartTime != startTime)
			{
				break;
			}
			
			float percent = Mathf.Clamp01((Time.time - startTime)/duration);
			float percentEased = Easing.EaseOut(percent, EasingType.Sine);
			image.color = Color.Lerp(Color.clear, color, percentEased);
			
			if(percentEased >= 1f)
			{
				break;
			}
			
			yield return null;
		}
		
		CustomEvents.FireFadingFinished(false);
	}
}
