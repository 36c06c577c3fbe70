/*
 * Switches between the normal scene and a textured panorama sphere behind a fade, then turns the
 * view by drag or by a compass mode. Enter saves the player and UI state, pushes this object on
 * the input stack and starts a fade out. CustomEvents_FadingFinished moves the States machine
 * along. Each finished fade matching the current state swaps cameras, lights, the player's parent
 * and the sphere texture while the screen is dark, and Exit runs the same steps in reverse. Update
 * reads the back and secondary button pads and rebuilds this transform's rotation every frame.
 * Compass mode first passes an Android location-permission dialog, InitializeCompass and a
 * calibration coroutine; only then is compassModeSelected set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// While pushed on the input stack (from Enter until the return fade-out ends), UpdateInputState
/// turns off the shared D-pad, action, back and secondary inputs, and this class polls its own
/// ButtonPads instead.
/// </summary>
public class PhotosphereController : MonoBehaviour,IInputStateUpdater 
{
	private string photosphereName;
	public Text attributionText;
	/// <summary>
	/// Static, so the parsed attributions are shared by every instance and parsed once. If the
	/// asset is missing it stays null, so each later GetAttribution call tries to load it again.
	/// </summary>
	private static SimpleJSON.JSONNode attributionsRoot;
	
	public static readonly String textureFolder = "Images/Photospheres/"; 

	public Renderer photosphereRenderer;
	public GameObject pointerManager;


	public Blackout blackout;
	public RectTransform actionButton;
	public RectTransform dPad;
	public RectTransform minimap;
	/// <summary>
	/// Anchored positions saved in Enter before HideMainPanel moves the controls, and put back by
	/// ShowMainPanel.
	/// </summary>
	private Vector2 actionButtonPos;
	private Vector2 dPadPos;
	private Vector2 minimapPos;

	//button pads
	public GameObject backButtonObj;
	public GameObject secondaryButtonObj;
	public ButtonPad backButtonPad;
	public ButtonPad secondaryButtonPad;

	//state vars
	public Camera sceneCamera;
	public Camera photosphereCamera;
	public Light sceneLight;
	public Light photosphereLight;
	public AudioSource audioSource;

	public UIControlsManager uiManager;

	public RawImage secondaryActionIcon;
	public Texture compassTexture;
	public Texture touchTexture;

	public GameObject player;
	public Rigidbody playerRigidbody;
	private Animator animator;
	private Transform playerParent;
	/// <summary>
	/// The position passed to Enter, written back to playerRigidbody when the return swap runs.
	/// </summary>
	private Vector3 playerRigidbodyPreviousPosition;

	public GameObject photospherePlayerRoot;
	private Vector3 playerPreviousLocalPosition;
	private Quaternion playerPreviousLocalRotation;
	private Vector3 playerPreviousLocalScale;

	/// <summary>
	/// Local pose of the player under PhotospherePlayerRoot. Because that root is scaled to 0.005
	/// on entry, (0, -6.6, 10) works out to an offset of about (0, -0.033, 0.05) in the root's
	/// parent space.
	/// </summary>
	private Vector3 playerPhotosphereLocalPosition = new Vector3(0, -6.6f, 10);
	private Quaternion playerPhotosphereLocalRotation = Quaternion.identity;
	
	/// <summary>
	/// Static and only ever set to true, so once any check sees a gyroscope, IsGyroSupported keeps
	/// reporting support for later instances too.
	/// </summary>
	private static bool hasGyroEverBeenSupported = false;

	public string permissionExplanationTitle = "Permission Explanation";
	public string permissionExplanationMessage = "This app needs access to your location information to use the compass.";

	private bool compassPermissionGranted = false;
	private bool compassModeSelected = false;
	private bool compassInitialized = false;
	private bool compassCalibrated = false;
	private bool compassCalibrationCoroutineStarted = false;
	private PermissionCallbackReceiver permissionReceiver;
	public CompassCalibrationController compassCalibrationController;
	private CompassQualityListener compassQualityListener;
	private bool permissionExplanationShown = false;
	private const string COMPASS_DENIED_AND_DONT_ASK_AGAIN_KEY = "CompassDeniedAndDontAskAgain";

	public enum CompassTestModes {	frames,	time	};

	public CompassTestModes compassTestMode = CompassTestModes.frames;
	public Vector3 nSamples = new Vector3(10, 30, 10); //x,y,z
	public float lowPassThreshold = 0.5f; //the lower it is, the more important old values are (less responsiveness)
	/// <summary>
	/// Ring buffers that ResetSamples sizes from nSamples; nTurns counts full turns so the y
	/// samples can be unwrapped past 360.
	/// </summary>
	float[] samplesX;
	float[] samplesY;
	float[] samplesZ;
	float previousSampleY = 0;
	int sampleIndexX = 0;
	int sampleIndexY = 0;
	int sampleIndexZ = 0;
	int nCollectedSamples = 0;
	int nTurns = 0;

	public int compassNFrames = 20;
	public float compassTestDuration = 1.0f; //seconds
	private static bool compassTestCompleted = false;
	private float compassTestEndTime;
	private int compassFrameCount = 0;
	private bool compassIsWorking = false;

	Quaternion quatMult = new Quaternion(0,0,1,0);

	public float dragFactor = 0.25f;
	public Vector3 down = -Vector3.up;
	public float downAlpha = 0.1f;
	public float upLimit = 45;
	public float downLimit = -45;

	/// <summary>
	/// start means idle, photosphere means fully inside, and the four fade states mark a running
	/// transition; only CustomEvents_FadingFinished moves a fade state on.
	/// </summary>
	enum States
	{
		start,
		startFadeOut,
		startFadeIn,
		endFadeOut,
		endFadeIn,
		photosphere
	}
	
	private States state = States.start;
	private bool isExiting = false;
	private IInputStack inputStack;
	
	/// <summary>
	/// Pointer state carried between frames: a drag needs the button down on this frame and the one
	/// before, and touchId tracks which finger is followed.
	/// </summary>
	Vector3 lastScreenPosition = Vector2.zero;
	bool mouseOrTouchWasDownLastFrame = false;
	bool touchingLastFrame = false;
	int touchId = 0;

	public float xRotate= 0.0f;
    public float yRotate = 0.0f;
    public float zRotate = 0.0f;
    public float xRotateVel = 0.0f;
    public float yRotateVel = 0.0f;
    public float spinVelocity = 0.0f;
    public float maxSpinVelocity = 0.0f;

	public bool allowGyroControl = false;

	/// <summary>
	/// Falls back to the photosphere camera's GameObject when no separate root is assigned.
	/// </summary>
	private GameObject PhotospherePlayerRoot {
		get {
			if(photospherePlayerRoot != null) {
				return photospherePlayerRoot;
			}
			return photosphereCamera.gameObject;
		}
	}

	/// <summary>
	/// Always false while allowGyroControl is off. Otherwise it is true if this check, or any
	/// earlier one, saw a gyroscope.
	/// </summary>
	private bool IsGyroSupported {
		get {
			if(!allowGyroControl) {
				return false;
			}
			if(SystemInfo.supportsGyroscope) {
				hasGyroEverBeenSupported = true;
			}
			return hasGyroEverBeenSupported || SystemInfo.supportsGyroscope;
		}
	}

	public bool InPhotosphere {
		get {
			return state == States.photosphere;
		}
	}

	/// <summary>
	/// True in any of the four fade states.
	/// </summary>
	public bool Transitioning {
		get {
			return state != States.start && state != States.photosphere;
		}
	}

	/// <summary>
	/// The button pads are always fetched from their GameObjects here, so any inspector value for
	/// backButtonPad and secondaryButtonPad is replaced.
	/// </summary>
	void Start()
	{
		if(attributionText == null)
		{
			attributionText = GameObject.Find("Attribution Text").GetComponent<Text>();
		}
		attributionText.text = string.Empty;
		
		if(audioSource == null) {
			audioSource = GetComponentInChildren<AudioSource>();
		}

		inputStack = GlobalInterfaces.Instance.InputStack;

		lastScreenPosition = Input.mousePosition;
		playerParent = player.transform.parent;
		animator = player.GetComponent<Animator>();

		// The character scale is captured once at Start and restored on every return from the
		// photosphere.
		playerPreviousLocalScale = GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.localScale;
		backButtonPad = backButtonObj.GetComponent<ButtonPad>();
		secondaryButtonPad = secondaryButtonObj.GetComponent<ButtonPad>();
		permissionExplanationShown = false; //we'll show if we need
	}
	
	/// <summary>
	/// Unity runs OnEnable before Start, so compassCalibrationController must already be assigned
	/// in the inspector; OnDisable removes exactly the handlers added here.
	/// </summary>
	void OnEnable() {
		permissionReceiver = PermissionCallbackReceiver.GetPermissionCallbackReceiver();

		CustomEvents.FadingFinished += CustomEvents_FadingFinished;
		PermissionCallbackReceiver.PermissionRequestStatus += PermissionCallbackReceiver_PermissionRequestStatus;
		PermissionCallbackReceiver.DialogClosed += PermissionCallbackReceiver_DialogClosed;

		compassCalibrationController.CalibrationComplete += CompassCalibrationController_CalibrationComplete;
		compassCalibrationController.CalibrationCancelled += CompassCalibrationController_CalibrationCancelled;
	}

	void OnDisable() {
		CustomEvents.FadingFinished -= CustomEvents_FadingFinished;
		PermissionCallbackReceiver.PermissionRequestStatus -= PermissionCallbackReceiver_PermissionRequestStatus;
		PermissionCallbackReceiver.DialogClosed -= PermissionCallbackReceiver_DialogClosed;
		compassCalibrationController.CalibrationComplete -= CompassCalibrationController_CalibrationComplete;
		compassCalibrationController.CalibrationCancelled -= CompassCalibrationController_CalibrationCancelled;
	}

	/// <summary>
	/// Reached when the explanation dialog from HandleSecondaryButtonPress closes. The flag makes
	/// later secondary presses request the permission directly instead of showing the dialog again.
	/// </summary>
	void PermissionCallbackReceiver_DialogClosed ()
	{
		permissionExplanationShown = true;
		if(Debug.isDebugBuild) {
			Debug.Log("COMPASS: REQUESTING PERMISSION...");
		}
		permissionReceiver.RequestPermission(PermissionCallbackReceiver.ACCESS_FINE_LOCATION);
	}
	
	/// <summary>
	/// A grant goes straight on to ChangeToCompassMode. A denial where the platform says no
	/// rationale should be shown is saved in PlayerPrefs, and the button is hidden now and on later
	/// entries; CustomEvents_FadingFinished reads that flag.
	/// </summary>
	private void PermissionCallbackReceiver_PermissionRequestStatus (string permission, bool granted)
	{
		if(granted) {
			if(Debug.isDebugBuild) {
				Debug.Log("COMPASS: PERMISSION GRANTED");
			}
			compassPermissionGranted = true;
			ChangeToCompassMode();
		} else {
			if(Debug.isDebugBuild) {
				Debug.Log("COMPASS: PERMISSION DENIED");
			}
			compassPermissionGranted = false;
			if(!permissionReceiver.ShouldShowRequestPermissionRationale(PermissionCallbackReceiver.ACCESS_FINE_LOCATION)) {
				if(Debug.isDebugBuild) {
					Debug.Log("COMPASS: DENIED AND DON'T ASK AGAIN");
				}
				PlayerPrefs.SetInt(COMPASS_DENIED_AND_DONT_ASK_AGAIN_KEY, 1);
				secondaryButtonObj.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The UI positions must be saved before the fade-out handler calls HideMainPanel. The state is
	/// set before TriggerFadeOut so the resulting FadingFinished(false) matches startFadeOut.
	/// </summary>
	public void Enter(string photosphere, Vector3 position)
	{
		photosphereName = photosphere;
		playerRigidbodyPreviousPosition = position;
		uiManager.HideHamburgerMenuButton();
		pointerManager.SetActive(false);
		
		actionButtonPos = actionButton.anchoredPosition;
		dPadPos = dPad.anchoredPosition;
		minimapPos = minimap.anchoredPosition;
		
		inputStack.StartHandling(this);
	
		xRotate = 0.0f;
		yRotate = 0.0f;
		zRotate = 0.0f;

		ChangeToTouchMode();

		isExiting = false;
		state = States.startFadeOut;
		blackout.TriggerFadeOut();
	}

	/// <summary>
	/// Skips everything when idle, while exiting, or whenever the hamburger menu is even partly
	/// visible. During fade states it still runs, so the pads and rotation stay live.
	/// </summary>
	void Update()
	{
		if(state == States.start)
			return;
		
		
		if(isExiting)
			return;
		
		if(uiManager.HamburgerMenuVisibility > 0.0f)
		{
			return;
		}
		
		if(secondaryButtonPad.buttonEnabled && secondaryButtonPad.WasPressedThisFrame) {
			HandleSecondaryButtonPress();
		}

		if(backButtonPad.buttonEnabled && backButtonPad.WasPressedThisFrame) {
			Exit();
			// isExiting is only cleared by Enter, so after a back press Update stays inert for the
			// rest of this visit.
			isExiting = true;
			return;
		}

		Vector3 mousePos = Input.mousePosition;
		bool isTouching = Input.touchCount > 0;
		
		// The first finger down is followed. If touch 0 becomes a different finger, the last
		// position is reused so the view does not jump.
		if(isTouching)
		{
			mousePos = Input.GetTouch(0).position;
			
			if(!touchingLastFrame) {
				touchId = Input.GetTouch(0).fingerId;
			}
			else if(Input.GetTouch(0).fingerId != touchId)
			{
				mousePos = lastScreenPosition;
			}
		}
		bool mouseOrTouchDown = Input.GetMouseButton(0);

		if (compassModeSelected) {
			UpdateCompass ();
		} else {
			float yDelta = 0.0f;
			float xDelta = 0.0f;
			// Example: a 10 px drag to the right gives yDelta = 10 × 0.01745 × 5 ≈ 0.87 degrees;
			// at 60 fps that is about 52 degrees per second stored for inertia. Note the crossed
			// naming: xRotateVel holds the horizontal drag, which feeds yRotate.
			if(mouseOrTouchDown && mouseOrTouchWasDownLastFrame)
			{
				Vector3 mouseDiff = mousePos - lastScreenPosition;
				yDelta = mouseDiff.x * Mathf.Deg2Rad * 5;
				xDelta = mouseDiff.y * Mathf.Deg2Rad * 5;
				xRotateVel = yDelta / Time.deltaTime;
				yRotateVel = xDelta / Time.deltaTime;
			}
			else if(xRotateVel != 0 || yRotateVel != 0)
			{
				yDelta = xRotateVel * Time.deltaTime;
				xDelta = yRotateVel * Time.deltaTime;
				
				xRotateVel -= xRotateVel * dragFactor;
				yRotateVel -= yRotateVel * dragFactor;

				if(Mathf.Abs(xRotateVel) < 0.0001f)
				{
					xRotateVel = 0.0f;
				}
				
				if(Mathf.Abs(yRotateVel) < 0.0001f)
				{
					yRotateVel = 0.0f;
				}
			}
			yRotate -= yDelta;
			xRotate += xDelta;
			zRotate = 0.0f;
		}

		// The rotation is rebuilt from identity every frame. First comes yaw about world up, then
		// pitch about the yawed right axis, then roll about the resulting forward axis. Pitch and
		// roll are both clamped to [downLimit, upLimit], which is ±45 by default.
		transform.rotation = Quaternion.identity;
		transform.Rotate(Vector3.up, yRotate, Space.World);
		
		// -- Free rotation around the horizontal axis
		xRotate = Mathf.Clamp (xRotate, downLimit, upLimit);
		Vector3 axisUp = transform.TransformVector (Vector3.right);
		Debug.DrawLine (Vector3.zero, axisUp * 100);
		transform.Rotate(axisUp, xRotate,Space.World);
		// Update the rotation status around the lateral axis
		zRotate = Mathf.Clamp(zRotate, downLimit, upLimit);
		Vector3 axisForward = transform.TransformVector (Vector3.forward);
		transform.Rotate(axisForward, zRotate,Space.World);
		
		// Saved for the next frame's drag delta and finger check.
		lastScreenPosition = mousePos;
		mouseOrTouchWasDownLastFrame = mouseOrTouchDown;
		
		touchingLastFrame = isTouching;
	}
	
	/// <summary>
	/// Each branch pairs a state with a fade direction; any other combination is ignored. The first
	/// branch runs when the screen has gone fully black on entry, so all swaps happen unseen.
	/// </summary>
	void CustomEvents_FadingFinished (bool fadeIn)
	{
		
		if(state == States.startFadeOut && !fadeIn) //start has faded out, so swap to photosphere
		{
			uiManager.ShowHamburgerMenuButton();
			HideMainPanel();
			
			photosphereCamera.gameObject.SetActive(true);
			sceneCamera.gameObject.SetActive(false);
			backButtonObj.SetActive(true);

			// Holding the permission now clears a stored "don't ask again" flag, so the compass
			// button can show again.
			if(permissionReceiver.HasPermission(PermissionCallbackReceiver.ACCESS_FINE_LOCATION))
			{
				PlayerPrefs.SetInt(COMPASS_DENIED_AND_DONT_ASK_AGAIN_KEY, 0);
			}

			// PlayerPrefs.GetInt returns 0 for a missing key, so the button shows by default when
			// a gyroscope is available.
			if(IsGyroSupported && PlayerPrefs.GetInt(COMPASS_DENIED_AND_DONT_ASK_AGAIN_KEY) != 1) {
				if(Debug.isDebugBuild) {
					Debug.Log("COMPASS: BUTTON ENABLED");
				}
							
				secondaryButtonObj.SetActive(true);
			} else {
				if(Debug.isDebugBuild) {
					Debug.Log("COMPASS: DISABLED");
				}
				secondaryButtonObj.SetActive(false);
			}
			backButtonPad.buttonEnabled = secondaryButtonPad.buttonEnabled = true;
			UpdateSecondaryButtonTexture();
			
			// The local pose is saved before SetParent, because it is relative to the original
			// parent and is restored after reparenting back.
			playerPreviousLocalPosition = player.transform.localPosition;
			playerPreviousLocalRotation = player.transform.localRotation;
			player.transform.SetParent(PhotospherePlayerRoot.transform);
			player.transform.localPosition = playerPhotosphereLocalPosition;
			player.transform.localRotation = playerPhotosphereLocalRotation;

			PhotospherePlayerRoot.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);
			animator.SetBool("LookingAround", true);
			
			sceneLight.enabled = false;
			photosphereLight.enabled = true;

			if(audioSource.enabled) {
				audioSource.Play();
			}

			state = States.startFadeIn;
			blackout.TriggerFadeIn();

			if(!string.IsNullOrEmpty(photosphereName))
			{
				// Loads e.g. "Images/Photospheres/" + name from Resources. On failure it only
				// logs, and the material keeps whatever texture it already has.
				UnityEngine.Object texture = Resources.Load(textureFolder+photosphereName);
				
				if(texture == null)
				{
					Debug.LogError("failed to load texture from resource at path: '"+textureFolder+photosphereName+"'");
				}
				else
				{
					ReplaceTexture(texture as Texture);
				}
				
				if(attributionText != null) {
					string attribution = GetAttribution(photosphereName);
					
					if(attribution != null) {
						attributionText.text = attribution;
					} else {
						attributionText.text = string.Empty;
					}
				}
			}
		}
		else if(state == States.startFadeIn && fadeIn) //done swapping to photosphere
		{
			state = States.photosphere;
		}
		else if(state == States.endFadeOut && !fadeIn)  //done fading out photos phere, swap back to player
		{
			ShowMainPanel();

			backButtonObj.SetActive(false);
			secondaryButtonObj.SetActive(false);

			if(compassInitialized) {
				if(Debug.isDebugBuild){
					Debug.Log("COMPASS: FINALIZING...");
				}
				compassInitialized = false;
			}
			
			PhotospherePlayerRoot.transform.localScale = new Vector3(1, 1, 1);
			// Reparent first, because the restored localPosition and localRotation are relative to
			// playerParent.
			player.transform.SetParent(playerParent);
			GlobalInterfaces.Instance.CharacterUpdateContext.CharacterTransform.localScale = playerPreviousLocalScale;
			player.transform.localPosition = playerPreviousLocalPosition;
			playerRigidbody.position = playerRigidbodyPreviousPosition;
			player.transform.localRotation = playerPreviousLocalRotation;
			
			sceneCamera.gameObject.SetActive(true);
			photosphereCamera.gameObject.SetActive(false);
			
			sceneLight.enabled = true;
			photosphereLight.enabled = false;

			if(audioSource.enabled) {
				audioSource.Stop();
			}

			state = States.endFadeIn;
			blackout.TriggerFadeIn();
			
			pointerManager.SetActive(true);
			inputStack.StopHandling(this);
			
			// FireExitingPhotosphere was already raised in Exit, so listeners receive it twice per
			// exit: once at the start and once here.
			CustomEvents.FireExitingPhotosphere();

			// Passing null unloads the sphere texture and leaves the material empty until the next
			// entry.
			ReplaceTexture(null);
			
			uiManager.ShowHamburgerMenuButton();
		}
		else if(state == States.endFadeIn && fadeIn) //done fading in player, done exiting
		{
			state = States.start;
		}
	}

	/// <summary>
	/// Called by the back pad in Update. Disabling both pads and setting endFadeOut before
	/// TriggerFadeOut makes the coming FadingFinished(false) run the return swap.
	/// </summary>
	public void Exit()
	{
		animator.SetBool("LookingAround", false);
		backButtonPad.buttonEnabled = secondaryButtonPad.buttonEnabled = false;
		uiManager.HideHamburgerMenuButton();
		attributionText.text = string.Empty;

		state = States.endFadeOut;
		blackout.TriggerFadeOut();
		
		if(compassQualityListener != null) {
			compassQualityListener.UnregisterListener();
		}
		compassCalibrationController.Hide ();
		
		CustomEvents.FireExitingPhotosphere();
	}
	
	/// <summary>
	/// Linear search of the "attributions" array for the first entry whose "image" exactly equals
	/// the name (case-sensitive). Returns its "attribution" text, or null if the asset or a match
	/// is missing.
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
	
	/// <summary>
	/// The slot is cleared before the old texture is unloaded, then the new one is assigned.
	/// UnloadUnusedAssets then frees anything left unreferenced. Passing null only clears.
	/// </summary>
	private void ReplaceTexture(Texture texture)
	{
		Texture oldTexture = photosphereRenderer.material.mainTexture;
		photosphereRenderer.material.mainTexture = null;
		
		if(oldTexture != null) {
			Resources.UnloadAsset(oldTexture);
		}
		
		if(texture != null) {
			photosphereRenderer.material.mainTexture = texture;
		}

		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Sets x to +width for the minimap and action button and to −width for the D-pad, leaving y
	/// unchanged. ShowMainPanel restores the positions saved in Enter.
	/// </summary>
	private void HideMainPanel()
	{
		Vector2 pos = minimap.anchoredPosition;
		pos.x = minimap.rect.width;
		minimap.anchoredPosition = pos;
		
		pos = actionButton.anchoredPosition;
		pos.x = actionButton.rect.width;
		actionButton.anchoredPosition = pos;
		
		pos = dPad.anchoredPosition;
		pos.x = -dPad.rect.width;
		dPad.anchoredPosition = pos;
	}

	private void ShowMainPanel()
	{
		minimap.anchoredPosition = minimapPos;
		dPad.anchoredPosition = dPadPos;
		actionButton.anchoredPosition = actionButtonPos;
	}

	public void UpdateInputState(IInputStateContext context)
	{
		context.InputState.DPadInput.Enabled = false;
		context.InputState.ActionButtonInput.Enabled = false;
		context.InputState.BackButtonInput.Enabled = false;
		context.InputState.SecondaryActionButtonInput.Enabled = false;
	}

	/// <summary>
	/// The threshold value 3 is passed to the listener unchanged.
	/// </summary>
	private void InitializeCompass() {
		if(Debug.isDebugBuild) {
			Debug.Log("COMPASS: INITIALIZING...");
		}
		ResetSamples();

		// The listener is looked up only once per controller. It is registered on each
		// initialisation, since Exit unregisters it.
		if(compassQualityListener == null) {
			compassQualityListener =  FindObjectOfType<CompassQualityListener>();
		}
		compassQualityListener.RegisterListener();
		compassQualityListener.SetCompassCalibrationThreshold(3);
		compassInitialized = true;
	}

	/// <summary>
	/// The loop body runs at most once because of the break. It sets compassIsWorking when the test
	/// has not completed and a gyroscope is reported, then sets startFadeOut and triggers a fade
	/// out within the first step.
	/// </summary>
	IEnumerator CompassTest() {
		if(Debug.isDebugBuild) {
			Debug.Log("COMPASS: TESTING...");
		}
		compassTestEndTime = Time.time + compassTestDuration;

		while(!compassTestCompleted && IsGyroSupported) {
			if(Debug.isDebugBuild){
				Debug.Log("COMPASS IS WORKING");
			}
			compassIsWorking = true;
			break;
		}
		if(Debug.isDebugBuild) {	
			Debug.Log("COMPASS TEST FINISHED: "+compassIsWorking);
		}
		state = States.startFadeOut;
		blackout.TriggerFadeOut();
		yield break;
	}

	/// <summary>
	/// Sizes come from truncating nSamples, so (10, 30, 10) gives buffers of 10, 30 and 10. Each
	/// size must be at least 1, because UpdateCompass writes index 0.
	/// </summary>
	void ResetSamples() {
		samplesX = new float[(int)nSamples.x];
		sampleIndexX = 0;
		samplesY = new float[(int)nSamples.y];
		sampleIndexY = 0;
		samplesZ = new float[(int)nSamples.z];
		sampleIndexZ = 0;		
		nCollectedSamples = 0;
		nTurns = 0;
	}

	/// <summary>
	/// Restores the UI but leaves compassCalibrated false, so the next secondary press starts
	/// calibration again.
	/// </summary>
	private void CompassCalibrationController_CalibrationCancelled() {
		uiManager.ShowHamburgerMenuButton();
		backButtonObj.SetActive (true);
		secondaryButtonObj.SetActive (true);
		backButtonPad.buttonEnabled = secondaryButtonPad.buttonEnabled = true;
	}
	
	private void CompassCalibrationController_CalibrationComplete() {
		uiManager.ShowHamburgerMenuButton();
		backButtonObj.SetActive (true);
		secondaryButtonObj.SetActive (true);
		compassCalibrated = true;
		backButtonPad.buttonEnabled = secondaryButtonPad.buttonEnabled = true;
		compassModeSelected = true;
		UpdateSecondaryButtonTexture();
	}

	/// <summary>
	/// Runs each frame in compass mode. For each axis it writes one ring-buffer sample, averages
	/// the buffer and eases the rotation toward the average. With lowPassThreshold 0.5, the gap
	/// halves every frame.
	/// </summary>
	void UpdateCompass() {
		nCollectedSamples++;
		float frameRotationVelY = 0;
		float x = 0;
		samplesX[sampleIndexX] = x;
		
		sampleIndexX++;
		if(sampleIndexX >= samplesX.Length) {
			sampleIndexX = 0;
		}

		// Maps an average in [−1, 1] to a pitch target: −1 gives 45, 0 gives 0 and 1 gives −45
		// with the default limits.
		float angle = Mathf.Clamp((Utils.ArrayAverage(samplesX)+1)/2,0,1);
		float toA = ((1-angle)*(upLimit-downLimit))+downLimit;
		
		xRotate = Mathf.Lerp(xRotate, toA, lowPassThreshold);

		float y = frameRotationVelY;
		// Unwraps heading: going from 350 to 10 differs by more than 180 with y below the previous
		// value, so nTurns rises. The stored sample becomes 370, which keeps the average
		// continuous.
		if(nCollectedSamples > 0 && Mathf.Abs(y - previousSampleY) > 180) {
			if(y > previousSampleY) {
				nTurns--;
			}
			else
			{
				nTurns++;
			}
		}
		previousSampleY = y;
		y += nTurns*360;

		samplesY[sampleIndexY] = y;
		
		sampleIndexY++;
		if(sampleIndexY >= samplesY.Length) {
			sampleIndexY = 0;
		}
		float targetY = Utils.ArrayAverage(samplesY);
		yRotate = Mathf.Lerp(yRotate, targetY, lowPassThreshold);
			
		float z = 0;
		samplesZ[sampleIndexZ] = z;
		sampleIndexZ++;
		if(sampleIndexZ >= samplesZ.Length) {
			sampleIndexZ = 0;
		}
				
		angle = Mathf.Clamp((Utils.ArrayAverage(samplesZ)+1)/2,0,1);
		toA = ((1-angle)*(upLimit-downLimit))+downLimit;
		
		zRotate = Mathf.Lerp(zRotate, toA, lowPassThreshold);
	}
	/// <summary>
	/// Toggles between modes. On Android without location permission, the first press shows the
	/// explanation dialog (closing it requests the permission) and later presses request it
	/// directly.
	/// </summary>
	void HandleSecondaryButtonPress() {
		if(!compassModeSelected) 
		{
			//has gyro, but no compass permission
			if (Application.platform == RuntimePlatform.Android && !compassPermissionGranted && !(permissionReceiver.HasPermission(PermissionCallbackReceiver.ACCESS_FINE_LOCATION)))
			{	
				if(!permissionExplanationShown) {
					if(Debug.isDebugBuild) {
						Debug.Log("COMPASS: EXPLAINING PERMISSION...");
					}
					permissionReceiver.ShowDialog(permissionExplanationTitle,permissionExplanationMessage,"Next");
				} else {
					if(Debug.isDebugBuild) {
						Debug.Log("COMPASS: REQUESTING PERMISSION...");
					}
					permissionReceiver.RequestPermission(PermissionCallbackReceiver.ACCESS_FINE_LOCATION);
				}
			}
			else//compass permission or no need for permission
			{
				ChangeToCompassMode();
			}
		}
		else
		{
			ChangeToTouchMode();
		}
	}

	void ChangeToTouchMode() {
		compassModeSelected = false;
		UpdateSecondaryButtonTexture();
	}

	/// <summary>
	/// Compass mode is only selected once calibration is known. Without calibration, the coroutine
	/// is started at most once at a time, and mode selection happens later in
	/// CompassCalibrationController_CalibrationComplete.
	/// </summary>
	void ChangeToCompassMode() {
		if(!compassInitialized)
		{
			InitializeCompass();
		}
		if(!compassCalibrated)
		{
			if(!compassCalibrationCoroutineStarted) {
				compassCalibrationCoroutineStarted = true;
				StartCoroutine(CompassCalibrationCoroutine());
			}
		}
		else
		{
			compassModeSelected = true;
			UpdateSecondaryButtonTexture();
		}
	}

	/// <summary>
	/// Polls each frame for up to 5 seconds waiting for a first sensor sample, then checks
	/// calibration. If uncalibrated, it waits one more frame and hands the UI to the calibration
	/// controller, whose events restore the buttons. Clearing the flag at the end lets a later
	/// press start a new run.
	/// </summary>
	private IEnumerator CompassCalibrationCoroutine() {
		float startTime = Time.time;
		//wait for event response from compassQualityListener
		float maxWaitForFirstSample = 5f;//seconds
		while(!compassQualityListener.CompassGotFirstSensorSample() && Time.time - startTime <= maxWaitForFirstSample) {
			yield return null;
		}
		if(compassQualityListener.CompassCalibrated()) {
			CompassCalibrationController_CalibrationComplete();
		} else {
			if(Debug.isDebugBuild) {
				Debug.Log("COMPASS: REQUIRES CALIBRATION...");
			}
			yield return null;
			
			backButtonPad.buttonEnabled = secondaryButtonPad.buttonEnabled = false;
			compassCalibrationController.Show();	
			uiManager.HideHamburgerMenuButton();
			backButtonObj.SetActive(false);
			secondaryButtonObj.SetActive(false);
		}
		compassCalibrationCoroutineStarted = false;
	}

	/// <summary>
	/// The icon shows the mode a press would switch to: the compass icon while in touch mode, the
	/// touch icon while in compass mode.
	/// </summary>
	void UpdateSecondaryButtonTexture() {
		if(compassModeSelected) {
			secondaryActionIcon.texture = touchTexture;
		} else {
			secondaryActionIcon.texture = compassTexture;
		}
	}
}
