/*
 * A flip-book calibration dialog: Awake loads numbered textures into images, and while the dialog
 * is visible Update advances one image every 1/fps seconds. On each advance it compares
 * CompassQualityListener's accuracy with a local threshold copied at Show, and once accuracy meets
 * it, hides the dialog and raises the static Calibrated event. The local threshold drops by one
 * every reduceCalibrationThresholdTimeout seconds, but not below 1, and the listener's own
 * threshold is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompassCalibrationDialog : MonoBehaviour {
    public GameObject panel;
    public GameObject backgroundPanel;
    public RawImage image;
    public Text statusText;

    public Texture[] images;
    public string imagePrefix = "tmp-";
    public int nImages = 217;
    public int fps = 20;
    public float reduceCalibrationThresholdTimeout = 20f;

    private int currentImage;

    private float nextUpdateTime;
    CompassQualityListener compassQualityListener;

    private bool isVisible;
    public bool IsVisible { get { return isVisible; } }

    // Defining Events
    public delegate void CalibratedDelegate();
    public static event CalibratedDelegate Calibrated;

    public delegate void CancelledDelegate();
    public static event CancelledDelegate Cancelled;

    private float reduceCalibrationThresholdNextTime;

    private int currentCalibrationThreshold;

    
    void Awake() {
        // Names are numbered from 1, so with prefix tmp- and 217 images, tmp-1 lands at index 0
        // and tmp-217 at index 216.
        if (nImages >= 1) {
            images = new Texture[nImages];
            for (int i = 1; i <= nImages; i++) {
                images[i-1] = Resources.Load("Images/Calibration Images/" + imagePrefix + i) as Texture;
            }
            UpdateCurrentImage();
        }

        compassQualityListener = FindObjectOfType<CompassQualityListener>();

        Hide();
    }

    public void Show() {
        currentImage = 0;
        UpdateCurrentImage();
        UpdateStatusText();
        currentCalibrationThreshold = compassQualityListener.GetCompassCalibrationThreshold();
        reduceCalibrationThresholdNextTime = Time.time + reduceCalibrationThresholdTimeout;
        isVisible = true;
        panel.SetActive(true);
        backgroundPanel.SetActive(true);
    }

    public void Hide() {
        isVisible = false;
        panel.SetActive(false);
        backgroundPanel.SetActive(false);
    }

    void Update() {
        if (!isVisible) return;

        if (Time.time >= reduceCalibrationThresholdNextTime) {
            // Mathf.Max keeps the threshold at 1 or above: with a 20 s timeout, a threshold of 3
            // becomes 2 at 20 s and 1 at 40 s, and then stays there.
            currentCalibrationThreshold = Mathf.Max(1, currentCalibrationThreshold - 1);
            reduceCalibrationThresholdNextTime = Time.time + reduceCalibrationThresholdTimeout;
        }

        if (Time.time >= nextUpdateTime) {
            currentImage = (currentImage + 1) % images.Length;
            UpdateCurrentImage();

            // Accuracy is checked only on image ticks, at most fps times per second.
            if (compassQualityListener.CompassAccuracy() >= currentCalibrationThreshold) {
                Hide();
                if (Calibrated != null) {
                    Calibrated();
                }
            }

            UpdateStatusText();
        }
    }

    private void UpdateCurrentImage() {
        if (image != null) {
            image.texture = images[currentImage];
        }
        nextUpdateTime = Time.time + 1.0f / fps;
    }

    private void UpdateStatusText() {
        statusText.text = "Current Calibration Level: " + compassQualityListener.CompassAccuracy() + " (Ideal: " + currentCalibrationThreshold + ")";
    }

    public void Cancel() {
        Hide();
        if (Cancelled != null) {
            Cancelled();
        }
    }
}
