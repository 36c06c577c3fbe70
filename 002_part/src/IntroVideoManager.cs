/*
 * Plays the intro video once per run and hides HUD controls until it ends, moving through a static
 * state that other code reads through the two static properties. Start saves and hides the HUD,
 * mutes audio and waits for the media to report ready. After the first FadingFinished event,
 * Update starts playback and sets a deadline; when it passes, or a skip arrives, the blackout
 * fades out. The next FadingFinished fades back in, restores the HUD and volume and fires
 * IntroVideoEnded, and the one after that disables this object and marks the intro finished.
 */
using UnityEngine;

public class IntroVideoManager : MonoBehaviour {

    public MediaPlayerCtrl sourceMedia;

    public RectTransform actionButton;
    public RectTransform dPad;
    public RectTransform minimap;
    public RectTransform hamburgerMenuButton;

    private Vector2 actionButtonPos;
    private Vector2 dPadPos;
    private Vector2 minimapPos;
    private Vector2 hamburgerMenuButtonPos;

    public Blackout blackout;

    private Camera introCamera;
    public IntroVideoPointerManager pointerManager;

    public GameObject stillImage;
    public float turnOffStillDelay = 0.25f;
    private float turnOffStillTime = -1f;

    private bool startFadeInFinished = false;
    private bool mediaReady = false;
    public float videoTimeoutInWindows = 3f;
    public float videoToFadeInDuration = 11f;
    private float endTime;
    private float originalAudioVolume;

    enum States {
        start,
        intro,
        endFadeOut,
        endFadeIn,
        finished,
    }
    /// <summary>
    /// Static, so it is shared by every instance and kept across scene loads; once it has left
    /// start, any later instance disables itself in Start instead of replaying the intro.
    /// </summary>
    private static States state = States.start;

    public static bool HasIntroMovieFinished {
        get {
            return state == States.finished;
        }
    }

    /// <summary>
    /// True through both blackout stages, from the moment the end fade-out begins until the last
    /// fade-in completes.
    /// </summary>
    public static bool IsIntroMovieFinishing {
        get {
            return state == States.endFadeIn || state == States.endFadeOut;
        }
    }

    void Awake() {
        // Captured in Awake, before Start mutes the listener, so the end of the intro can restore
        // the volume the game began with.
        originalAudioVolume = AudioListener.volume;
    }

    // Use this for initialization
    void Start() {
        if (state != States.start) {
            gameObject.SetActive(false);
            // A later instance also hides its still image, so that image does not stay shown over
            // the game.
            if (stillImage != null) {
                stillImage.SetActive(false);
            }
            return;
        }

        // Positions must be saved before hiding, or ShowMainPanel would later restore the hidden
        // positions.
        SaveMainPanelState();
        HideMainPanel();

        // Only the ready event is subscribed; the end of the intro comes from the deadline checked
        // in Update.
        sourceMedia.OnReady += OnReady;
        AudioListener.volume = 0.0f; // mute audio off of maingame.unity for now.

        introCamera = GetComponentInChildren<Camera>();
        if (pointerManager != null) {
            pointerManager.gameObject.SetActive(true);
        }
    }

    void OnEnable() {
        CustomEvents.FadingFinished += CustomEvents_FadingFinished;
    }

    void OnDisable() {
        CustomEvents.FadingFinished -= CustomEvents_FadingFinished;
    }

    public void SkipIntroMovie() {
        if (Debug.isDebugBuild) {
            Debug.Log("Skipping intro movie.");
        }

        // Skips are tracked separately from the video-complete event sent by OnEnd; both then take
        // the same end path.
        CustomEvents.FireTrackingEvent("ui", "video", "video-skip", 0);

        sourceMedia.Stop();
        OnEndInternal();
    }

    /// <summary>
    /// The fadeIn flag is ignored; the current state alone decides which fade has just finished. In
    /// the intro and finished states nothing happens.
    /// </summary>
    private void CustomEvents_FadingFinished(bool fadeIn) {
        if (state == States.start) {
            startFadeInFinished = true;
        } else if (state == States.endFadeOut) {
            state = States.endFadeIn;

            blackout.TriggerFadeIn();

            if (introCamera != null) {
                introCamera.enabled = false;
            }

            ShowMainPanel();

            AudioListener.volume = originalAudioVolume;

            // Fired at the start of the final fade-in, so listeners run while
            // IsIntroMovieFinishing is still true.
            CustomEvents.FireIntroVideoEnded();

        } else if (state == States.endFadeIn) {
            gameObject.SetActive(false);
            state = States.finished;
        }
    }

    private void SaveMainPanelState() {
        actionButtonPos = actionButton.anchoredPosition;
        dPadPos = dPad.anchoredPosition;
        minimapPos = minimap.anchoredPosition;
        hamburgerMenuButtonPos = hamburgerMenuButton.anchoredPosition;
    }

    private void HideMainPanel() {
        Vector2 pos = hamburgerMenuButton.anchoredPosition;
        // Sets x to minus the button's scaled width, e.g. width 80 at scale 1.5 gives x = -120;
        // the minimap gets its unscaled width. The D-pad and action button are not moved, only
        // their RawImages are disabled.
        pos.x = -hamburgerMenuButton.rect.width * hamburgerMenuButton.localScale.x;
        hamburgerMenuButton.anchoredPosition = pos;

        pos = minimap.anchoredPosition;
        pos.x = minimap.rect.width;
        minimap.anchoredPosition = pos;

        UnityEngine.UI.RawImage[] rawImages = dPad.gameObject.GetComponentsInChildren<UnityEngine.UI.RawImage>();
        for (int i = 0; i < rawImages.Length; ++i) {
            rawImages[i].enabled = false;
        }
        rawImages = actionButton.gameObject.GetComponentsInChildren<UnityEngine.UI.RawImage>();
        for (int i = 0; i < rawImages.Length; ++i) {
            rawImages[i].enabled = false;
        }
    }

    /// <summary>
    /// Restores all four positions saved in Start and re-enables the RawImages that HideMainPanel
    /// disabled.
    /// </summary>
    private void ShowMainPanel() {
        hamburgerMenuButton.anchoredPosition = hamburgerMenuButtonPos;
        minimap.anchoredPosition = minimapPos;
        dPad.anchoredPosition = dPadPos;
        actionButton.anchoredPosition = actionButtonPos;
        UnityEngine.UI.RawImage[] rawImages = dPad.gameObject.GetComponentsInChildren<UnityEngine.UI.RawImage>();
        for (int i = 0; i < rawImages.Length; ++i) {
            rawImages[i].enabled = true;
        }
        rawImages = actionButton.gameObject.GetComponentsInChildren<UnityEngine.UI.RawImage>();
        for (int i = 0; i < rawImages.Length; ++i) {
            rawImages[i].enabled = true;
        }
    }

    private void OnReady() {
        // Only sets a flag; Update acts on it once the start fade has also finished.
        mediaReady = true;
    }

    private void OnEnd() {
        if (Debug.isDebugBuild) {
            Debug.Log("Intro video ended.");
        }

        CustomEvents.FireTrackingEvent("ui", "video", "video-complete", 0);

        OnEndInternal();
    }

    /// <summary>
    /// Shared by the timed end and the skip; the state change makes the next FadingFinished start
    /// the fade-in.
    /// </summary>
    void OnEndInternal() {
        if (pointerManager != null) {
            pointerManager.gameObject.SetActive(false);
        }

        blackout.TriggerFadeOut();
        state = States.endFadeOut;
    }

    // Update is called once per frame
    void Update() {
        // turnOffStillTime stays -1 until playback starts, so the still image remains shown until
        // turnOffStillDelay seconds after Play.
        if (stillImage != null && stillImage.activeSelf && turnOffStillTime != -1f && Time.time >= turnOffStillTime) {
            stillImage.SetActive(false);
        }

        if (state == States.start && startFadeInFinished) {
            // Playback needs both the finished start fade and the ready flag, except on the
            // Windows player and editor, where readiness is not checked.
            if ((Application.platform == RuntimePlatform.WindowsPlayer
                || Application.platform == RuntimePlatform.WindowsEditor
                || mediaReady)) {
                if (Debug.isDebugBuild) {
                    Debug.Log("Intro video playing...");
                }

                sourceMedia.Play();
                state = States.intro;
                // Example: Play at Time.time 4 with the defaults gives endTime 15, or 7 on
                // Windows, and the still image goes off at 4.25.
                endTime = Time.time + videoToFadeInDuration;
                if (Application.platform == RuntimePlatform.WindowsPlayer ||
                    Application.platform == RuntimePlatform.WindowsEditor) { // bug where it doesn't know media is ready without actual playing it.
                    endTime = Time.time + videoTimeoutInWindows;
                }

                turnOffStillTime = Time.time + turnOffStillDelay;
            }
        } else if (state == States.intro && Time.time >= endTime) {
            OnEnd();
        }
    }
}
