using UnityEngine;

/// <summary>
/// Calls that only do something on an Android device.
/// </summary>
public static class AndroidUtils
{
	/// <summary>
	/// Vibrates the device on Android through Handheld.Vibrate; does nothing on other platforms.
	/// </summary>
	public static void CustomVibration(long milliseconds)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			Handheld.Vibrate();
		}
	}
}
