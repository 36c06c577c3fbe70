/*
 * Plays a two-part compass-calibration animation and ends it once the compass is accurate enough
 * or time runs out. Show starts PlayMovie and FadeIn together. PlayMovie loads number and device
 * frames one pair at a time with Resources.LoadAsync, plays the intro once, then loops until play
 * is cleared, and finally fades out and unloads everything. While play is set, Update polls
 * CompassQualityListener each frame: it calls Complete when accuracy meets the threshold,
 * otherwise lowers the listener's threshold on a timer, and calls Cancel at the floor. Complete
 * and Cancel both go through Hide, which clears play so the running coroutine finishes its
 * fade-out.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class CompassCalibrationController : MonoBehaviour{

    /// <summary>
    /// Frame names take a five-digit, zero-padded index, so frame 7 of the intro becomes
    /// Images/Compass/Numbers_04_00007.
    /// </summary>
    private static readonly string introNumbersFormat = "Numbers_04_{0}";
    private static readonly string introDeviceFormat = "CompassIn_Device_15fps_{0}";
    
    private static readonly string loopNumbersFormat = "Numbers_04_loop_{0}";
    private static readonly string loopDeviceFormat = "CompassLoop_512x512_15fps_{0}";
    
    public RawImage numberImage;
    public RawImage deviceIntroImage;
    public RawImage deviceLoopImage;
    public Image backgroundImage;
    public int introFirst = 0;
    public int introLast = 39;
    public int loopFirst = 0;
    public int loopLast = 147;
    public float playBackFPS = 15;
    public float backgroundOpacity = 0.25f;
    public float backgroundFadeInTime = 0.1f;
    public float backgroundFadeOutTime = 0.1f;
    public float thresholdReductionTime = 30f;

    public Text text;
    public Text debugText;
    public Image cancelImage; 
    
    /// <summary>
    /// Frame counts include both ends: with the defaults, 39 - 0 + 1 gives 40 intro frames and 147
    /// - 0 + 1 gives 148 loop frames.
    /// </summary>
    private readonly int introFrames;
    private readonly int loopFrames;

    /// <summary>
    /// These are the requests for the frame pair currently loading; they are replaced for every
    /// frame and nulled by CleanUpAll.
    /// </summary>
    private ResourceRequest numberRR;
    private ResourceRequest deviceRR;

    /// <summary>
    /// Shared 1x1 transparent placeholder created in OnEnable; every unload step skips it so it
    /// survives for the next showing.
    /// </summary>
    private Texture2D empty;
    
    private readonly string[] introNumberPaths;
    private readonly string[] introDevicePaths;
    
    private readonly string[] loopNumberPaths;
    private readonly string[] loopDevicePaths;

    /// <summary>
    /// play asks PlayMovie to keep going and gates Update; coroutineRunning stops Show from
    /// starting a second playback while one is active.
    /// </summary>
    private bool play;
    private bool coroutineRunning = false;
    /// <summary>
    /// Time the current threshold took effect; Update lowers the threshold once
    /// thresholdReductionTime has passed since then.
    /// </summary>
    private float thresholdSetTime;
    
    public event Action CalibrationComplete;
    public event Action CalibrationCancelled;

    private CompassQualityListener compassQualityListener;
    public GameObject calibrationDialogGameObject;

    /// <summary>
    /// Builds all frame paths up front. Unity runs this constructor before it applies serialized
    /// Inspector values, so the ranges used here are the field initializer values.
    /// </summary>
    CompassCalibrationController() {
        introFrames = introLast - introFirst + 1;
        loopFrames = loopLast - loopFirst + 1;

        introNumberPaths = new string[introFrames];
        introDevicePaths = new string[introFrames];

        loopNumberPaths = new string[loopFrames];
        loopDevicePaths = new string[loopFrames];

        for (int i = 0; i < introFrames; i++) {
            introNumberPaths[i] = "Images/Compass/" + String.Format(introNumbersFormat, (i + introFirst).ToString("D5"));
            introDevicePaths[i] = "Images/Compass/" + String.Format(introDeviceFormat, (i + introFirst).ToString("D5"));
        }
        for (int i = 0; i < loopFrames; i++) {
            loopNumberPaths[i] = "Images/Compass/" + String.Format(loopNumbersFormat, (i + loopFirst).ToString("D5"));
            loopDevicePaths[i] = "Images/Compass/" + String.Format(loopDeviceFormat, (i + loopFirst).ToString("D5"));
        }
    }
    
    void Awake() {
        compassQualityListener = FindObjectOfType<CompassQualityListener>();
    }

    /// <summary>
    /// Swaps in the loaded texture only when the request produced one, so a missing frame leaves
    /// the previous image showing. The old texture is unloaded first unless it is the shared
    /// placeholder, which must stay alive.
    /// </summary>
    void UpdateTextureFromResourceRequest(RawImage image, ResourceRequest rr) {
        if(rr.asset != null) {
            Texture oldTexture = image.texture;
            
            image.texture = null;
            if(oldTexture != null && oldTexture != empty) {
                Resources.UnloadAsset(oldTexture);
            }
            oldTexture = null;
            
            image.texture = rr.asset as Texture;
        }
    }
    
    /// <summary>
    /// Applies both finished requests, sending the device frame to the intro or loop image
    /// depending on the flag.
    /// </summary>
    void UpdateFrame(int frame, bool intro) {
        UpdateTextureFromResourceRequest(numberImage, numberRR);
        UpdateTextureFromResourceRequest(intro ? deviceIntroImage : deviceLoopImage, deviceRR);
    }
    
    /// <summary>
    /// Unloads whatever the image shows, again sparing the placeholder, and then puts the
    /// placeholder back in its place.
    /// </summary>
    void CleanupImage(RawImage image) {
        Texture texture = image.texture;
        if(texture != null && texture != empty) {
            Resources.UnloadAsset(texture);
        }
        image.texture = empty;
    }

    /// <summary>
    /// Runs alongside PlayMovie. Progress p rises from 0 to 1 over backgroundFadeInTime; with 0.1
    /// s, after 0.05 s p is 0.5, the background alpha is 0.125 of a 0.25 opacity, and the text and
    /// cancel icon are half opaque. Clamp01 makes p reach exactly 1, which ends the loop.
    /// </summary>
    IEnumerator FadeIn() {
        float start = Time.time;
        while(true) {
            float p = Mathf.Clamp01((Time.time - start) / backgroundFadeInTime);
            float alpha = Mathf.Lerp(0f, backgroundOpacity, p);
            backgroundImage.color = new Color(0, 0, 0, alpha);

            // fade ui elements          
            Color whiteLerp = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, p));
            text.color = whiteLerp;
            cancelImage.color = whiteLerp;


            if(p == 1) {
                break;
            }
            yield return null;
        }
        yield break;
    }
    
    IEnumerator PlayMovie() {
        // Set first so Show and OnDisable see the playback as active immediately; StartCoroutine
        // runs this body up to its first yield before returning.
        coroutineRunning = true;
        calibrationDialogGameObject.SetActive(true);

        float startTime = Time.time;
        float frameTime = 1 / playBackFPS;
        
        // Resets visibility, placeholder textures, scale and colour, since an earlier fade-out
        // leaves everything shrunk to zero and transparent.
        numberImage.enabled = true;
        deviceIntroImage.enabled = true;
        deviceLoopImage.enabled = false;

        numberImage.texture = empty;
        deviceIntroImage.texture = empty;
        deviceLoopImage.texture = empty;

        numberImage.rectTransform.localScale = Vector3.one;
        deviceIntroImage.rectTransform.localScale = Vector3.one;
        deviceLoopImage.rectTransform.localScale = Vector3.one;
        text.rectTransform.localScale = Vector3.one;
        cancelImage.rectTransform.localScale = Vector3.one;

        numberImage.color = Color.white;
        deviceIntroImage.color = Color.white;
        deviceLoopImage.color = Color.white;
        text.color = Color.white;
        cancelImage.color = Color.white;

        // Frame 0 is loaded and shown before timing starts, so the load time of the first pair
        // does not count toward playback.
        numberRR = Resources.LoadAsync(introNumberPaths[0], typeof(Texture));
        deviceRR = Resources.LoadAsync(introDevicePaths[0], typeof(Texture));

        while(!numberRR.isDone || !deviceRR.isDone) {
            yield return null;
        }
        UpdateTextureFromResourceRequest(numberImage, numberRR);
        UpdateTextureFromResourceRequest(deviceIntroImage, deviceRR);

        startTime = Time.time;
        
        float frameStart = Time.time;
        float frameEllapsed = 0;
        
        // Each pass waits for both loads and at least one frame time, then picks the next frame
        // from the total elapsed time instead of counting up, so slow loads skip frames rather
        // than slowing the animation. At 15 fps one frame is about 0.067 s; after 0.5 s the next
        // frame is floor(7.5) = 7. The intro ends once this index reaches introFrames, or as soon
        // as play is cleared.
        int pendingFrame = 1;
        while(pendingFrame < introFrames && play) {

            numberRR = Resources.LoadAsync(introNumberPaths[pendingFrame], typeof(Texture));
            deviceRR = Resources.LoadAsync(introDevicePaths[pendingFrame], typeof(Texture));

            while(!numberRR.isDone || !deviceRR.isDone || frameEllapsed < frameTime) {
                yield return null;
                frameEllapsed = Time.time - frameStart;
            }
            
            UpdateTextureFromResourceRequest(numberImage, numberRR);
            UpdateTextureFromResourceRequest(deviceIntroImage, deviceRR);

            numberRR = null;
            deviceRR = null;

            frameStart = Time.time;
            frameEllapsed = 0;

            float introEllapsed = Time.time - startTime;
            int nextFrame = (Mathf.FloorToInt(introEllapsed / frameTime));
            pendingFrame = nextFrame;
        }

        // The loop restarts its clock so its index counts from 0, and the modulo wraps it: after
        // 10 s at 15 fps, floor(150) % 148 gives frame 2.
        startTime = Time.time;
        pendingFrame = 0;
        while(play) {

            numberRR = Resources.LoadAsync(loopNumberPaths[pendingFrame], typeof(Texture));
            deviceRR = Resources.LoadAsync(loopDevicePaths[pendingFrame], typeof(Texture));
            
            frameEllapsed = 0;
            while(!numberRR.isDone || !deviceRR.isDone || frameEllapsed < frameTime) {
                yield return null;
                frameEllapsed = Time.time - frameStart;
            }
            
            UpdateTextureFromResourceRequest(numberImage, numberRR);
            UpdateTextureFromResourceRequest(deviceLoopImage, deviceRR);
            
            frameStart = Time.time;
            frameEllapsed = 0;
            
            float introEllapsed = Time.time - startTime;
            int nextFrame = (Mathf.FloorToInt(introEllapsed / frameTime));
            pendingFrame = nextFrame % loopFrames;

            // The device image switches from the intro view to the loop view only after the first
            // loop frame has loaded. CleanupImage puts the placeholder back into the intro image,
            // so this check passes once per showing.
            if(deviceIntroImage.texture != null && deviceIntroImage.texture != empty) {
                deviceIntroImage.enabled = false;
                deviceLoopImage.enabled = true;
                CleanupImage(deviceIntroImage);
            }
        }

        // Fade out
        float fadeOutStart = Time.time;
        // Runs after play is cleared. Everything shares one alpha that falls from
        // backgroundOpacity to 0 while scale shrinks from 1 to 0 over backgroundFadeOutTime; with
        // 0.1 s, at 0.05 s the alpha is 0.125 and the scale is 0.5.
        while(true) {
            
            float ellapse = Time.time - fadeOutStart;
            float p = Mathf.Clamp01(ellapse / backgroundFadeOutTime);
            float alpha = Mathf.Lerp(backgroundOpacity, 0f, p);
            
            backgroundImage.color = new Color(0, 0, 0, alpha);
            Color whiteAlpha = new Color(1f, 1f, 1f, alpha);
            
            numberImage.color = whiteAlpha;
            deviceIntroImage.color = whiteAlpha;
            deviceLoopImage.color = whiteAlpha;
            text.color = whiteAlpha;
            cancelImage.color = whiteAlpha;

            Vector3 scale = Vector3.Lerp(Vector3.one, Vector3.zero, p);
            numberImage.rectTransform.localScale = scale;
            deviceIntroImage.rectTransform.localScale = scale;
            deviceLoopImage.rectTransform.localScale = scale;
            cancelImage.rectTransform.localScale = scale;
            text.rectTransform.localScale = scale;

            if(p == 1) {
                break;
            }
            yield return null;
        }

        // Textures are released and the dialog hidden only after the fade; coroutineRunning is
        // cleared last so Show may start again.
        CleanUpAll();
        calibrationDialogGameObject.SetActive(false);
        coroutineRunning = false;
    }
    
    /// <summary>
    /// Unloads the three images' textures, drops the request references and asks Unity to unload
    /// assets that nothing references anymore.
    /// </summary>
    void CleanUpAll() {
        CleanupImage(numberImage);
        CleanupImage(deviceIntroImage);
        CleanupImage(deviceLoopImage);
        
        numberRR = null;
        deviceRR = null;
        
        Resources.UnloadUnusedAssets();        
    }
    
    /// <summary>
    /// Ignored while playback runs. Resets the threshold timer so the first reduction comes a full
    /// thresholdReductionTime after showing.
    /// </summary>
    public void Show() {
        if(!coroutineRunning) {
            thresholdSetTime = Time.time;
            
            play = true;
            StartCoroutine(PlayMovie());
            StartCoroutine(FadeIn());            
        }
    }
    
    /// <summary>
    /// With playback running, clearing play lets PlayMovie finish its current frame wait, fade out
    /// and clean up by itself.
    /// </summary>
    public void Hide() {
        if (coroutineRunning){
            play = false;            
        } // Update variable to signal coroutine to end
        else {
            calibrationDialogGameObject.SetActive(false); // otherwise we can just turn this false (e.g. if coroutine was already completed)
        }
        
    }

    /// <summary>
    /// Hides first, then raises CalibrationCancelled, so subscribers may run while the fade-out is
    /// still playing.
    /// </summary>
    public void Cancel() {
        Debug.Log("Compass calibration canceled, hiding compass dialog");
        Hide();

        // Trigger the CalibrationCancelled event so all subscribers know we've been cancelled!
        if (CalibrationCancelled != null) {
            CalibrationCancelled();
        }
    }

    /// <summary>
    /// Same order as Cancel: Hide, then CalibrationComplete.
    /// </summary>
    public void Complete() {
        Debug.Log("Compass calibrated, hiding compass dialog");
        Hide();

        // Trigger the CalibrationComplete event so all subscribers know we've completed the calibration!
        if (CalibrationComplete != null) {
            CalibrationComplete();
        }
    }

    /// <summary>
    /// Creates the placeholder once: a single white pixel with zero alpha. Apply with
    /// makeNoLongerReadable set to true uploads it and drops the CPU-side copy.
    /// </summary>
    void OnEnable() {
        if (empty == null) {
            empty = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            empty.SetPixel(0, 0, new Color(1, 1, 1, 0));
            empty.Apply(false, true);
        }
    }

    /// <summary>
    /// Hide alone is not enough here: stopping the coroutines ends PlayMovie before its fade-out,
    /// so the cleanup that the fade-out would do is performed directly.
    /// </summary>
    void OnDisable() {
        Hide();
        if (coroutineRunning) {
            StopAllCoroutines();
            CleanUpAll();
            calibrationDialogGameObject.SetActive(false);
            coroutineRunning = false;
        }
    }

    void Update() {
        // Runs only while play is set, so polling stops once Hide has cleared it.
        if (!play) return; 
        if (Debug.isDebugBuild) {
            debugText.text = "Current calibration level: " + compassQualityListener.CompassAccuracy() + " (Ideal: " + compassQualityListener.GetCompassCalibrationThreshold() + ")";
        }

        if (compassQualityListener.CompassAccuracy() >= compassQualityListener.GetCompassCalibrationThreshold()) {
            if (Debug.isDebugBuild) {
                Debug.Log("Calibration reached the desired calibration level.");
            }
            
            // Fire off calibration complete event
            Complete();
            
            return;
        }

        // Lower the calibration threshold by one at intervals
        if (Time.time > thresholdSetTime + thresholdReductionTime) {
            // This changes the threshold stored in CompassQualityListener, not a local copy.
            // Starting from 3 with 30 s steps, it drops to 2 at 30 s and to 1 at 60 s; at 90 s the
            // value 1 leads to Cancel.
            int newThreshold = compassQualityListener.GetCompassCalibrationThreshold();

            // Only drop threshold if it has not reached minimum
            if (newThreshold > 1) {
                compassQualityListener.SetCompassCalibrationThreshold(newThreshold - 1);
                thresholdSetTime = Time.time;

                if (Debug.isDebugBuild) {
                    Debug.Log("Reduced threshold for compass calibration to: " + compassQualityListener.GetCompassCalibrationThreshold());
                }
            }
            // otherwise CANCEL
            else {
                // Hide the dialog
                if (Debug.isDebugBuild) {
                    Debug.Log("Compass Calibration CANCELLED, minimum threshold was not reached within the time limit");
                }
                Cancel();
            }
        }




    }
}
