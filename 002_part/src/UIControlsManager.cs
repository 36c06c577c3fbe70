/*
 * Drives the on-screen touch controls and a slide-in pause menu for a Unity scene. Each frame, the
 * caller passes an input state to UpdateFromInputState, which shows or hides the d-pad, action,
 * secondary and back buttons, picks the action icon texture and pulses it. It also shows tutorial
 * arrows on first use. Update handles Escape and advances menu fades on unscaled real time,
 * writing each step into HamburgerMenuVisibility. That property moves the panel, dims the
 * background, pauses or resumes time, audio and touch input, and swaps the main camera between a
 * one-off snapshot and an empty culling mask.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIControlsManager : MonoBehaviour
{

    /// <summary>
    /// Set as Time.timeScale while paused: a tiny nonzero scale, so scaled Time.time and coroutines
    /// driven by it barely advance until ResumeApplication restores 1.
    /// </summary>
    private const float TIME_STOPPED_SCALE = 0.0000001f;

    public RawImage dpadBackground;
    public RawImage dpadIcon;
    public RawImage actionBackground;
    public RawImage actionIcon;
    public RawImage backBackground;
    public RawImage backIcon;
    public RawImage secondaryActionBackground;
    public RawImage secondaryActionIcon;

    public Texture2D defaultActionTexture;
    public Texture2D jumpTexture;
    public Texture2D popBalloonTexture;
    public Texture2D useTexture;
    public Texture2D exitTexture;
    public Texture2D enterTexture;
    public Texture2D cancelTexture;

    public Animator actionAnimator;
    public Animator secondaryActionEnableDisableAnimator;
    public Animator actionButtonEnableDisableAnimator;
    public Animator dpadButtonEnableDisableAnimator;

    public ButtonPad actionButtonPad;
    public DPadJoystick dPadJoystick;

    public GameObject hamburgerMenuPanel;
    public GameObject hamburgerMenuBackground;
    RectTransform hamburgerMenuRectTransform;
    Image hamburgerMenuBackgroundImage;
    Scrollbar hamburgerMenuScrollbar;
    Color hamburgerMenuBackgroundColor;
    public float hamburgerMenuBackgroundMaxAlpha = 0.25f;

    public Button hamburgerMenuButton;
    Button[] hamburgerMenuButtons;

    public HamburgerMenuPointerHandler hamburgerMenuPointerHandler;

    public GameObject quitConfirmationPanel;

    public float fadeOutDelay;
    public float fadeInDelay = 1.0f;
    public float fadeInDuration = 2.0f;
    public float fadeOutDuration = 0.5f;
    public EasingType fadeEasingType;
    /// <summary>
    /// Set by ShowHamburgerMenu/HideHamburgerMenu and cleared by Update once the fade ends; while
    /// true, new show or hide requests are ignored.
    /// </summary>
    bool isFading;
    bool fadingIn;
    /// <summary>
    /// Both times are in Time.realtimeSinceStartup, because once the menu pauses the game, scaled
    /// time nearly stops and could not finish the fade.
    /// </summary>
    float fadeStartTime;
    float fadeEndTime;

    public bool IsHamburgerMenuFading { get { return isFading; } }

    float hamburgerMenuVisibility;
    /// <summary>
    /// Runs from 0 (closed, panel off-screen to the left) to 1 (fully open); every write lays out
    /// the panel, background alpha, pause state and camera for that value.
    /// </summary>
    public float HamburgerMenuVisibility
    {
        get
        {
            return hamburgerMenuVisibility;
        }
        set
        {
            // Out-of-range writes are clamped, and an unchanged value returns at once, so the
            // close event, pausing and button toggles do not repeat.
            float newValue = Mathf.Clamp01(value);
            if(newValue == hamburgerMenuVisibility)
            {
                return;
            }

            // Track menu closed event
            if (newValue == 0.0f)
            {
                CustomEvents.FireTrackingEvent("ui", "menu","menu-close", 0);
            }

            float oldValue = hamburgerMenuVisibility;
            hamburgerMenuVisibility = newValue;

            // Only the exact end values 0 and 1 enable or disable the menu buttons. During a close
            // from 1 they stay interactable until 0 is reached; during an open they stay off until
            // 1.
            if (hamburgerMenuVisibility == 0.0f)
            {
                // Resets the scrollbar value to 1 so the menu reopens at that scroll position.
                hamburgerMenuScrollbar.value = 1.0f;
                hamburgerMenuRectTransform.anchoredPosition = new Vector2(-hamburgerMenuRectTransform.rect.width, 0.0f);
                hamburgerMenuBackgroundColor.a = 0.0f;
                hamburgerMenuBackground.SetActive(false);

                ResumeApplication();

                for(int i = 0; i < hamburgerMenuButtons.Length; ++i)
                {
                    hamburgerMenuButtons[i].interactable = false;
                }
            }
            else if (hamburgerMenuVisibility == 1.0f)
            {
                hamburgerMenuRectTransform.anchoredPosition = new Vector2(0.0f, 0.0f);
                hamburgerMenuBackgroundColor.a = hamburgerMenuBackgroundMaxAlpha;
                hamburgerMenuBackground.SetActive(true);

                PauseApplication();

                for(int i = 0; i < hamburgerMenuButtons.Length; ++i)
                {
                    hamburgerMenuButtons[i].interactable = true;
                }
            }
            else
            {
                // Slides the panel in proportion to visibility, e.g. width 400 and visibility 0.5
                // gives x = (0.5 - 1) * 400 = -200, half on screen, and alpha 0.5 * 0.25 = 0.125.
                hamburgerMenuRectTransform.anchoredPosition = new Vector2(
                    (hamburgerMenuVisibility - 1.0f) * hamburgerMenuRectTransform.rect.width, 0.0f);
                hamburgerMenuBackgroundColor.a = hamburgerMenuVisibility * hamburgerMenuBackgroundMaxAlpha;

                // True when the previous value was one of the two ends, 0 or 1, so the background
                // shows and play pauses once on the first in-between step. Opening a fade from 0 or
                // a close from 1 both enter here.
                bool wasAtEnd = oldValue == 1.0f || oldValue == 0.0f;
                if(wasAtEnd)
                {
                    hamburgerMenuBackground.SetActive(true);
                    PauseApplication();
                }
            }

            hamburgerMenuBackgroundImage.color = hamburgerMenuBackgroundColor;

            // Disable main camera background when in hamburger menu
            if (hamburgerMenuVisibility != 0.0f)
            {
                // Setup screenshot camera
                if (snapshotFrameCounter == 0)
                {
                    Camera.main.targetTexture = renderTexture;
                    screenshotObj.SetActive(true);
                    snapshotFrameCounter++;
                }
                else if(snapshotFrameCounter == 1)
                {
                    Camera.main.targetTexture = null;
                    Camera.main.cullingMask = mainCameraMenuCullingMask;
                }
            }
            else
            {
                // Closing restores the camera's original mask and screen output, hides the
                // snapshot, and rearms the counter for the next opening.
                Camera.main.cullingMask = mainCameraOriginalCullingMask;
                Camera.main.targetTexture = null;
                screenshotObj.SetActive(false);
                snapshotFrameCounter = 0;
            }
        }
    }

    LayerMask mainCameraOriginalCullingMask;
    /// <summary>
    /// Zero selects no layers, so the main camera draws nothing while the menu is up.
    /// </summary>
    LayerMask mainCameraMenuCullingMask = 0;
    RenderTexture renderTexture;

    public Image renderImage;
    public GameObject screenshotObj;
    bool exitingLevel = false;
    PhotosphereController photosphereController;
    int snapshotFrameCounter;

    ActionButtonIcon previousIcon;
    float originalAudioVolume;

    /// <summary>
    /// Pairs with ResumeApplication; both are called from the visibility setter and the quit
    /// confirmation panel, and the last call decides the state. The implicit Unity bool checks skip
    /// input components that are unassigned or destroyed.
    /// </summary>
    void PauseApplication()
    {
        Time.timeScale = TIME_STOPPED_SCALE;
        AudioListener.pause = true;

        if (actionButtonPad)
            actionButtonPad.enabled = false;
        if (dPadJoystick)
            dPadJoystick.enabled = false;
    }

    void ResumeApplication()
    {
        Time.timeScale = 1.0f;
        AudioListener.pause = false;

        if (actionButtonPad)
            actionButtonPad.enabled = true;
        if (dPadJoystick)
            dPadJoystick.enabled = true;
    }

    void Awake()
    {
        originalAudioVolume = AudioListener.volume;
    }

    void Start()
    {
        // Overwrites any Animator assigned in the inspector with the one on the action icon's
        // object.
        actionAnimator = actionIcon.gameObject.GetComponent<Animator>();
        hamburgerMenuRectTransform = hamburgerMenuPanel.GetComponent<RectTransform>();
        // Places the panel one full width to the left, matching visibility 0, before it is
        // activated.
        hamburgerMenuRectTransform.anchoredPosition = 
            new Vector2(-hamburgerMenuRectTransform.rect.width, 0.0f);
        hamburgerMenuPanel.SetActive(true);

        hamburgerMenuBackgroundImage = hamburgerMenuBackground.GetComponent<Image>();
        hamburgerMenuBackgroundColor = hamburgerMenuBackgroundImage.color;
        hamburgerMenuScrollbar = hamburgerMenuPanel.GetComponentInChildren<Scrollbar>();
        hamburgerMenuButtons = hamburgerMenuPanel.GetComponentsInChildren<Button>();

        hamburgerMenuPanel.SetActive(true);

        // Recorded before any menu change so closing the menu can restore the camera's own layers.
        mainCameraOriginalCullingMask = Camera.main.cullingMask;

        // Setup background image
        renderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
        renderTexture.Create();

        if (renderImage != null)
        {
            renderImage.material.SetTexture("_MainTex", renderTexture);
        }

        ShowHamburgerMenuButton();

        photosphereController = FindObjectOfType<PhotosphereController>();

        if (quitConfirmationPanel == null)
        {
            quitConfirmationPanel = GameObject.Find("Quit Confirmation Panel");
        }

        // Besides hiding the panel, this calls ResumeApplication, so every scene starts with time
        // scale 1, audio unpaused and touch input enabled.
        HideQuitConfirmationPanel();
    }

    /// <summary>
    /// Subscriptions are paired with OnDisable so a disabled or destroyed manager stops receiving
    /// static event callbacks.
    /// </summary>
    void OnEnable()
    {
        CustomEvents.IntroVideoEnded += CustomEvents_IntroVideoEnded;
        CustomEvents.LevelLoadTransitionBegin += CustomEvents_LevelLoadTransitionBegin;
        CustomEvents.LevelLoadTransitionEnd += CustomEvents_LevelLoadTransitionEnd;
    }

    void OnDisable()
    {
        CustomEvents.IntroVideoEnded -= CustomEvents_IntroVideoEnded;
        CustomEvents.LevelLoadTransitionBegin -= CustomEvents_LevelLoadTransitionBegin;
        CustomEvents.LevelLoadTransitionEnd -= CustomEvents_LevelLoadTransitionEnd;
    }

    void CustomEvents_LevelLoadTransitionBegin (string level, bool pushOnStack)
    {
        // Blocks the Escape handling in Update until LevelLoadTransitionEnd fires; that handler
        // only clears the flag and does not show the menu button again.
        exitingLevel = true;
        HideHamburgerMenuButton();
    }

    void CustomEvents_LevelLoadTransitionEnd(string level, bool pushOnStack)
    {
        exitingLevel = false;
    }

    void CustomEvents_IntroVideoEnded()
    {
        StartCoroutine(ShowDpadTutorialTimer());
    }

    public float dpadTutorialTimeout = 5.0f;

    /// <summary>
    /// Polls once per frame. If the player starts using the d-pad within dpadTutorialTimeout
    /// seconds, the tutorial is marked as displayed without showing it. Otherwise, past the
    /// timeout, the arrow is shown and showingDpadTutorial lets UpdateFromInputState hide it once
    /// the d-pad is used.
    /// </summary>
    IEnumerator ShowDpadTutorialTimer()
    {
        float start = Time.time;
        while(true)
        {
            if(dPadJoystick.IsTracking)
            {
                GameState.Instance.displayedDpadTutorial = true;
                break;
            }

            float ellapsed = Time.time - start;

            if(ellapsed > dpadTutorialTimeout)
            {
                showingDpadTutorial = true;
                GameState.Instance.displayedDpadTutorial = true;
                StartCoroutine(ShowTutorialArrow(dpadButtonTutorialArrow));
                break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// CANCEL returns cancelTexture as assigned, even when unassigned; the other known icons fall
    /// back to defaultActionTexture when their texture is missing, and unknown values go straight
    /// to it.
    /// </summary>
    public Texture2D MapIconToTexture(ActionButtonIcon icon)
    {
        Texture2D texture = null;
        switch(icon)
        {
            case ActionButtonIcon.ACTION:
                texture = defaultActionTexture;
                break;
            case ActionButtonIcon.JUMP:
                texture = jumpTexture;
                break;
            case ActionButtonIcon.POP_BALLOON:
                texture = popBalloonTexture;
                break;
            case ActionButtonIcon.USE:
                texture = useTexture;
                break;
            case ActionButtonIcon.ENTER:
                texture = enterTexture;
                break;
            case ActionButtonIcon.EXIT:
                texture = exitTexture;
                break;
            case ActionButtonIcon.CANCEL:
                return cancelTexture;
            default:
                return defaultActionTexture;
        }

        if(texture == null)
        {
            return defaultActionTexture;
        }

        return texture;
    }

    public IController showBackground = new EaseInOutController(0.0f, 1.0f, EasingType.CubicInOut);
    public IController hideBackground = new EaseInOutController(1.0f, 0.0f, EasingType.CubicInOut);
    public float transitionAmount = 1.0f;
    public float pulseMag = 0.2f;
    public float pulseSpeed = 1.0f;
    public float pulseOffset = 0.3f;
    float actionPulseStart;

    /// <summary>
    /// Enable and disable changes for the d-pad, action and secondary buttons act only on the frame
    /// they change: an assigned animator gets an enable/disable trigger, otherwise the background
    /// and icon images are toggled directly. The back button is set on every call.
    /// </summary>
    public void UpdateFromInputState(IInputState inputState)
    {
        if(inputState.DPadInput.EnabledChangedThisFrame)
        {
            if(dpadButtonEnableDisableAnimator)
            {
                if(inputState.DPadInput.Enabled)
                {
                    dpadButtonEnableDisableAnimator.SetTrigger("enable");
                }
                else
                {
                    dpadButtonEnableDisableAnimator.SetTrigger("disable");
                }
            }
            else
            {
                dpadBackground.enabled = inputState.DPadInput.Enabled;
                dpadIcon.enabled = inputState.DPadInput.Enabled;
            }
        }

        if(inputState.ActionButtonInput.EnabledChangedThisFrame)
        {
            if(actionButtonPad)
            {
                actionButtonPad.buttonEnabled = inputState.ActionButtonInput.Enabled;
            }

            if(actionButtonEnableDisableAnimator)
            {
                if(inputState.ActionButtonInput.Enabled)
                {
                    actionButtonEnableDisableAnimator.SetTrigger("enable");
                }
                else
                {
                    actionButtonEnableDisableAnimator.SetTrigger("disable");
                }
            }
            else
            {
                actionBackground.enabled = inputState.ActionButtonInput.Enabled;
                actionIcon.enabled = inputState.ActionButtonInput.Enabled;
            }
        }

        backBackground.enabled = inputState.BackButtonInput.Enabled;
        backIcon.enabled = inputState.BackButtonInput.Enabled;

        if(inputState.SecondaryActionButtonInput.EnabledChangedThisFrame)
        {
            if(secondaryActionEnableDisableAnimator)
            {
                if(inputState.SecondaryActionButtonInput.Enabled)
                {
                    secondaryActionEnableDisableAnimator.SetTrigger("enable");
                }
                else
                {
                    secondaryActionEnableDisableAnimator.SetTrigger("disable");
                }
            }
            else
            {
                secondaryActionBackground.enabled = inputState.SecondaryActionButtonInput.Enabled;
                secondaryActionIcon.enabled = inputState.SecondaryActionButtonInput.Enabled;
            }
        }

        actionIcon.texture = MapIconToTexture(inputState.ActionButtonIcon);

        // Every icon except ACTION, JUMP and CANCEL pulses and may trigger the one-time action
        // tutorial arrow.
        if (inputState.ActionButtonIcon != ActionButtonIcon.ACTION && 
            inputState.ActionButtonIcon != ActionButtonIcon.JUMP &&
            inputState.ActionButtonIcon != ActionButtonIcon.CANCEL)
        {
            if(!GameState.Instance.displayedActionTutorial)
            {
                showingActionTutorial = true;
                GameState.Instance.displayedActionTutorial = true;
                StartCoroutine(ShowTutorialArrow(actionButtonTutorialArrow));
            }

            // previousIcon holds last call's icon, so a change of icon restarts the pulse at phase
            // 0, where sin(0) = 0 gives scale exactly 1.
            if(inputState.ActionButtonIcon != previousIcon)
            {
                actionPulseStart = Time.time;
            }

            // Scale = 1 + sin(elapsed * pulseSpeed) * pulseMag; with pulseMag 0.2 it swings
            // between 0.8 and 1.2.
            float val = Mathf.Sin((Time.time - actionPulseStart) * pulseSpeed) * pulseMag + 1.0f;
            actionBackground.transform.localScale = new Vector3(val, val, val);

            // The icon's Animator runs only while the action button is held and is switched off on
            // release.
            if(inputState.ActionButtonInput.IsPressed && !actionAnimator.enabled)
            {
                actionAnimator.enabled = true;
            }
            else if(!inputState.ActionButtonInput.IsPressed && actionAnimator.enabled)
            {
                actionAnimator.enabled = false;
            }

            // pulseOffset is added to elapsed time before multiplying by pulseSpeed, so the icon
            // leads the background by pulseOffset * pulseSpeed radians (0.3 with the defaults).
            val = Mathf.Sin((Time.time - actionPulseStart + pulseOffset) * pulseSpeed) * pulseMag + 1.0f;
            actionIcon.transform.localScale = new Vector3(val, val, val);
        }
        else
        {
            actionBackground.transform.localScale = Vector3.one;
        }

        if(showingActionTutorial)
        {
            // The action arrow is hidden once the pad reports a press this frame or whenever the
            // icon is anything other than USE.
            if(actionButtonPad.WasPressedThisFrame || inputState.ActionButtonIcon != ActionButtonIcon.USE)
            {
                showingActionTutorial = false;
                StartCoroutine(HideTutorialArrow(actionButtonTutorialArrow));
            }
        }

        if (showingDpadTutorial)
        {
            if(dPadJoystick.IsTracking)
            {
                showingDpadTutorial = false;
                StartCoroutine(HideTutorialArrow(dpadButtonTutorialArrow));
            }
        }

        // Stored last so the next call compares against this frame's icon.
        previousIcon = inputState.ActionButtonIcon;
    }

    public float tutorialInOutTime = 0.3f;
    public float tutorialYOffset = 100.0f;
    public EasingType tutorialInEasingType = EasingType.CubicOut;
    public EasingType tutorialOutEasingType = EasingType.CubicOut;
    public EasingDirection tutorialInEasingDirection = EasingDirection.Out;
    public EasingDirection tutorialOutEasingDirection = EasingDirection.Out;

    public bool showingActionTutorial;
    public TutorialArrow actionButtonTutorialArrow;
    public bool showingDpadTutorial;
    public TutorialArrow dpadButtonTutorialArrow;

    /// <summary>
    /// Uses scaled Time.time, so the animation nearly stalls while the menu has paused the game.
    /// Over tutorialInOutTime seconds, alpha follows raw progress p, while scale grows from 0.0001
    /// to 1 and the arrow drops from tutorialYOffset to 0 along the eased curve. For example, p =
    /// 0.5 gives alpha 0.5.
    /// </summary>
    IEnumerator ShowTutorialArrow(TutorialArrow arrow)
    {
        if(arrow != null)
        {
            arrow.gameObject.SetActive(true);

            arrow.Restart();

            RawImage image = arrow.GetComponent<RawImage>();

            float startTime = Time.time;
            while(true)
            {
                float p = Mathf.Clamp01((Time.time - startTime) / tutorialInOutTime);
                float pEased = (float)Easing.Ease(p, tutorialInEasingDirection, tutorialInEasingType);

                float scale = Mathf.Lerp(0.0001f, 1.0f, pEased);
                arrow.transform.localScale = new Vector3(scale, scale, 1.0f);
                arrow.transform.localPosition = new Vector3(
                    arrow.transform.localPosition.x, (1.0f - pEased) * tutorialYOffset, arrow.transform.localPosition.z);
                image.color = new Color(image.color.r, image.color.g, image.color.b, p);

                // Clamp01 makes p exactly 1 once the duration has elapsed, so the final pose is
                // written before the loop ends.
                if(p == 1.0)
                {
                    break;
                }

                yield return null;
            }
        }
    }

    /// <summary>
    /// Mirrors ShowTutorialArrow: the arrow shrinks, rises to tutorialYOffset and fades along the
    /// eased curve, then is deactivated after the last frame.
    /// </summary>
    IEnumerator HideTutorialArrow(TutorialArrow arrow)
    {
        if(arrow != null)
        {
            RawImage image = arrow.GetComponent<RawImage>();

            float startTime = Time.time;
            while(true)
            {
                float p = Mathf.Clamp01((Time.time - startTime) / tutorialInOutTime);
                float pEased = (float)Easing.Ease(p, tutorialOutEasingDirection, tutorialOutEasingType);

                float scale = Mathf.Lerp(1.0f, 0.0001f, pEased);
                arrow.transform.localScale = new Vector3(scale, scale, 1.0f);
                arrow.transform.localPosition = new Vector3(
                    arrow.transform.localPosition.x, pEased * tutorialYOffset, arrow.transform.localPosition.z);
                image.color = new Color(image.color.r, image.color.g, image.color.b, Mathf.Lerp(1.0f, 0.0f, pEased));

                if(p == 1.0)
                {
                    break;
                }

                yield return null;
            }

            arrow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only schedules the fade; Update applies it after fadeInDelay seconds of real time. The open
    /// tracking event fires here, while the close event fires from the visibility setter when 0 is
    /// reached.
    /// </summary>
    public void ShowHamburgerMenu()
    {
        if(isFading)
        {
            return;
        }

        if(HamburgerMenuVisibility == 1.0f)
        {
            return;
        }

        // Resets the pointer handler before a new opening begins.
        hamburgerMenuPointerHandler.Reset();

        isFading = true;
        fadingIn = true;
        fadeStartTime = Time.realtimeSinceStartup + fadeInDelay;
        fadeEndTime = fadeStartTime + fadeInDuration;

        CustomEvents.FireTrackingEvent("ui", "menu","menu-open", 0);
    }

    /// <summary>
    /// Ignored while any fade runs or when the menu is already closed; the delay and duration come
    /// from fadeOutDelay and fadeOutDuration.
    /// </summary>
    public void HideHamburgerMenu()
    {
        if(isFading)
        {
            return;
        }

        if(HamburgerMenuVisibility == 0.0f)
        {
            return;
        }

        isFading = true;
        fadingIn = false;
        fadeStartTime = Time.realtimeSinceStartup + fadeOutDelay;
        fadeEndTime = fadeStartTime + fadeOutDuration;
    }

    public void ShowHamburgerMenuButton()
    {
        hamburgerMenuButton.gameObject.SetActive(true);
    }

    public void HideHamburgerMenuButton()
    {
        hamburgerMenuButton.gameObject.SetActive(false);
    }

    public void Update()
    {
        // Escape is handled only once the intro movie is finishing or done, and not during a level
        // transition. If the menu is even partly visible it quits; otherwise it leaves an active
        // photosphere; otherwise, when no photosphere transition is running, it opens the menu.
        if(IntroVideoManager.IsIntroMovieFinishing || IntroVideoManager.HasIntroMovieFinished)
        {
            if (Input.GetKeyDown(KeyCode.Escape) &&
                !exitingLevel)
            {
                if (HamburgerMenuVisibility > 0.0f)
                {
                    QuitAppInternal();
                }
                else if (photosphereController != null &&
                    photosphereController.InPhotosphere)
                {
                    photosphereController.Exit();
                }
                else if (photosphereController == null ||
                    !photosphereController.Transitioning)
                {
                    ShowHamburgerMenu();
                }
            }
        }

        // Nothing changes until fadeStartTime, so the delay leaves visibility untouched. For
        // example, a request at real time 10 with delay 1 and duration 2 gives start 11 and end
        // 13; at 12, p = 0.5 and an opening sets visibility to EaseIn(0.5).
        if(isFading && Time.realtimeSinceStartup >= fadeStartTime)
        {
            // Past the end, the exact end value is written, so the setter's 0 or 1 branch runs and
            // pausing, buttons and the camera settle.
            if(Time.realtimeSinceStartup >= fadeEndTime)
            {
                if(fadingIn)
                {
                    HamburgerMenuVisibility = 1.0f;
                }
                else
                {
                    HamburgerMenuVisibility = 0.0f;
                }
                isFading = false;
            }
            else
            {
                float p = (Time.realtimeSinceStartup - fadeStartTime) / (fadeEndTime - fadeStartTime);
                if(fadingIn)
                {
                    HamburgerMenuVisibility = Easing.EaseIn(p, fadeEasingType);
                }
                else
                {
                    // A close runs from 1 down to 0 by subtracting the eased progress from 1.
                    HamburgerMenuVisibility = 1.0f - Easing.EaseOut(p, fadeEasingType);
                }
            }
        }
    }

    public void CopyrightLink()
    {
    }

    /// <summary>
    /// Opens the privacy policy page with Application.OpenURL; TermsLink and LearnMoreLink do the
    /// same for their pages.
    /// </summary>
    public void PrivacyLink()
    {
        Application.OpenURL("https://www.studio.example/policies/privacy/");
    }

    public void TermsLink()
    {
        Application.OpenURL("https://www.studio.example/policies/terms/");
    }

    public void LearnMoreLink()
    {
        Application.OpenURL("https://experience.studio.example");
    }

    /// <summary>
    /// Sends the quit tracking event before quitting; the Escape path in Update calls
    /// QuitAppInternal directly and sends no event.
    /// </summary>
    public void QuitApp()
    {
        // Track quit app event
        CustomEvents.FireTrackingEvent("ui", "menu","menu-quit", 0);
        QuitAppInternal();
    }

    /// <summary>
    /// Application.Quit has no effect in the Unity editor; it only closes a built player.
    /// </summary>
    static void QuitAppInternal()
    {
        Application.Quit();
    }

    /// <summary>
    /// Pauses before showing the panel; HideQuitConfirmationPanel resumes, whatever the menu's
    /// state.
    /// </summary>
    void ShowQuitConfirmationPanel()
    {
        PauseApplication();
        quitConfirmationPanel.SetActive(true);
    }

    public void HideQuitConfirmationPanel()
    {
        ResumeApplication();
        quitConfirmationPanel.SetActive(false);
    }
}
