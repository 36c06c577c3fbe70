using UnityEngine;

/// <summary>
/// Wraps a native Android listener; on other platforms, or before OnEnable runs, the fake Inspector
/// values stand in for all readings.
/// </summary>
public class CompassQualityListener : MonoBehaviour {

    AndroidJavaObject androidJavaObj;
    bool isListenerRegistered = false;

    // Used in the editor so we can test with a defined value
    public int fakeThreshold = 1;
    public int fakeAccuracy = 2;

    void Awake() {
    }

    /// <summary>
    /// A fresh native object is created on each enable and dropped on disable, so listener
    /// registration must be redone after re-enabling.
    /// </summary>
    void OnEnable() {
        if (Application.platform != RuntimePlatform.Android) { return; }
        // We initialize the javaObject in OnEnable instead of Awake because of a bug in Unity on Android
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        androidJavaObj = new AndroidJavaObject(
            "com.priletix.androidutils.CompassQualityListener", activity);
    }

    /// <summary>
    /// The native listener is unregistered before the reference is dropped, so it is not left
    /// registered with no way to remove it.
    /// </summary>
    void OnDisable() {
        if (isListenerRegistered) {
            UnregisterListener();
        }
        androidJavaObj = null;
    }

    /// <summary>
    /// Registers listener for compass calibration changes.
    /// </summary>
    public void RegisterListener() {
        if (Application.platform != RuntimePlatform.Android || androidJavaObj == null) { return; }
        // Registration is tracked here so repeated calls do not register the native listener
        // twice.
        if (isListenerRegistered) { return; }
        androidJavaObj.Call("registerListener");
        isListenerRegistered = true;
    }

    /// <summary>
    /// Unregisters listener for compass calibration changes.
    /// </summary>
    public void UnregisterListener() {
        if (Application.platform != RuntimePlatform.Android || androidJavaObj == null) { return; }
        if (!isListenerRegistered) { return; }
        androidJavaObj.Call("unregisterListener");
        isListenerRegistered = false;
    }

    /// <summary>
    /// Gets the calibration threshold.
    /// </summary>
    /// <returns>The calibration threshold.</returns>
    public int GetCompassCalibrationThreshold() {
        // If we're not on android or androidJavaObj is null, return a fake value for testing
        if (Application.platform != RuntimePlatform.Android || androidJavaObj == null) {
            return fakeThreshold;
        }

        return androidJavaObj.Call<int>("getCalibrationThreshold");
    }

    /// <summary>
    /// Sets the calibration threshold.
    /// </summary>
    /// <param name="threshold">Threshold.</param>
    public void SetCompassCalibrationThreshold(int threshold) {
        // If we're not on android or androidJavaObj is null, store a fake value for testing
        if (Application.platform != RuntimePlatform.Android || androidJavaObj == null) {
            // Off Android the threshold is stored in fakeThreshold, so threshold reduction also
            // works in the editor.
            fakeThreshold = threshold;
            return;
        }

        androidJavaObj.Call("setCalibrationThreshold", threshold);
    }

    /// <summary>
    /// Gets the compass accuracy.
    /// </summary>
    /// <returns>The compass accuracy.</returns>
    public int CompassAccuracy() {
        // If we're not on android or androidJavaObj is null, return a fake value for testing
        if (Application.platform != RuntimePlatform.Android || androidJavaObj == null) {
            return fakeAccuracy;
        }

        return androidJavaObj.Call<int>("getCompassAccuracy");
    }

    /// <summary>
    /// Determines whether compass is calibrated.
    /// </summary>
    /// <returns><c>true</c> if this instance calibrated; otherwise, <c>false</c>.</returns>
    public bool CompassCalibrated() {
        // If we're not on android or androidJavaObj is null, return a fake value for testing
        if (Application.platform != RuntimePlatform.Android || androidJavaObj == null) {
            return fakeAccuracy >= fakeThreshold;
        }

        return androidJavaObj.Call<bool>("isCompassCalibrated");
    }

    /// <summary>
    /// Gots the first sensor sample.
    /// </summary>
    /// <returns><c>true</c>, if first sensor sample was gotten, <c>false</c> otherwise.</returns>
    public bool CompassGotFirstSensorSample() {
        // Off Android the first sample is always reported as received, so callers never wait for
        // one.
        if (Application.platform != RuntimePlatform.Android || androidJavaObj == null) { return true; }

        return androidJavaObj.Call<bool>("gotFirstSensorSample");
    }
}
