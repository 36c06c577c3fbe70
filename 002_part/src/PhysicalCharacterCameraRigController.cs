/*
 * Drives a physics-driven character and its follow camera from on-screen touch controls. Each step
 * reads the controls into a SimpleInputState and passes this component, as a set of context
 * interfaces, to a StackInputHandler, which decides orientation, move mode, scale, height offsets
 * and the camera goal. The work is split into input, pre-physics, physics-dependent and camera
 * stages. Each stage's UpdateMode field picks whether it runs in Update, LateUpdate or
 * FixedUpdate, and within one callback they run in that order. Level store and apply events save
 * and restore the target pose and snap the camera.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// The interfaces let the handlers read and write this rig's state through the `this` argument
/// passed to every StackInputHandler call.
/// </summary>
public class PhysicalCharacterCameraRigController : MonoBehaviour, ICharacterUpdateContext, IInputStateContext, IRigidBodyCharacterUpdateContext, ITargetTransformContext, ITimeDeltaContext, IMoveParameters {
    public ButtonPad backButtonPad = null;
    public ButtonPad actionButtonPad = null;
    public ButtonPad secondaryActionButtonPad = null;
    public DPadJoystick dpadJoystick = null;
    public LookAroundInputHandler lookAroundDragHandler = null;
    public GameObject characterObject = null;
    public Animator characterAnimator = null;
    public Animator iceSkateAnimator = null;
    public CharacterBaseMoveHandler characterDefaultMoveHandler = null;
    public Transform characterSurfaceTransform = null;
    public Transform characterSurfaceOffsetTransform = null;
    public Transform characterHeightTransform = null;
    public Transform characterCollisionOffset = null;
    public Transform characterTransform = null;
    public Transform targetTransform = null;
    public Transform defaultLookAtTransform = null;
    public Transform lookAtTransform = null;
    public Transform cameraDefaultTransform = null;
    public Transform cameraOffsetTransform = null;
    public Transform cameraGoalTransform = null;
    public Camera cameraObject = null;
    public Transform groundTransform = null;
    public UIControlsManager uiManager = null;
    public Transform characterVisibleTargetTransform = null;
    public Rigidbody characterRigidBody = null;
    public CapsuleCollider characterCapsuleCollider = null;
    public NavigationWorld navigationWorld = null;
    public bool debugDrawCollisionCapsule = false;
    /// <summary>
    /// When set, the up vector is the normalized world position, so "up" points away from the world
    /// origin instead of along world Y.
    /// </summary>
    public bool upVectorFromPosition = false;
    public float runBlend = 0;
    public bool onGround = false;
    public JumpParameters jumpParameters = new JumpParameters();

    private SimpleInputState inputState = new SimpleInputState();
    /// <summary>
    /// Stays Vector3.up unless upVectorFromPosition is on. It sets the down direction for the
    /// surface raycast and the up axis for camera orientation.
    /// </summary>
    private Vector3 characterUpVector = Vector3.up;
    private Transform currentCameraGoal = null;

    /// <summary>
    /// Set by SeekCameraGoal each camera stage, and forced true when there is no goal or a level
    /// state is applied.
    /// </summary>
    private bool cameraGoalReached = false;

    public CameraParameters cameraParams = new CameraParameters();
    public float targetTurnDegreesPerSecond = 90;
    public LimitedVelocity targetMoveVelocity = new LimitedVelocity(30, 100, 300);
    public WalkAnimationSpeeds walkAnimationSpeeds = new WalkAnimationSpeeds();
    public WaterParameters waterParameters = new WaterParameters();

    DefaultMoveHandler defaultMoveHandler = null;
    JumpActionHandler jumpActionHandler = null;

    public PlanarVelocityTracker characterPositionTracker = new PlanarVelocityTracker();
    public RotationTracker characterRotationTracker = new RotationTracker();
    
    /// <summary>
    /// These fields hold the camera and goal poses from the previous camera stage, and the deltas
    /// between those poses and the current ones. The Last... properties expose the deltas.
    /// </summary>
    Transform previousGoal = null;
    Vector3 previousCamPosition = Vector2.zero;
    Vector3 previousGoalPostion = Vector3.zero;
    Vector3 cameraPositionDiff = Vector3.zero;
    Vector3 goalPositionDiff = Vector3.zero;
    Quaternion previousCamRotation = Quaternion.identity;
    Quaternion previousGoalRotation = Quaternion.identity;
    Quaternion cameraRotationDiff = Quaternion.identity;
    Quaternion goalRotationDiff = Quaternion.identity;
    float lastTimeDelta = 0.0f;

    bool isCarryingItem = false;
    bool isJumping = false;
    MoveMode moveMode = MoveMode.Walk;

    IAreaSurfaceTypeProvider targetAreaSurfaceTypeProvider = null;
    IAreaSurfaceTypeProvider characterAreaSurfaceTypeProvider = null;
    
    AreaSurfaceType targetAreaSurfaceType = new AreaSurfaceType();
    AreaSurfaceType characterAreaSurfaceType = new AreaSurfaceType();
    /// <summary>
    /// Fallback returned by the surface type properties when no IAreaSurfaceTypeProvider was found
    /// in Start.
    /// </summary>
    AreaSurfaceType alwaysLand = new AreaSurfaceType();
    
    ActionButtonIcon actionButtonIcon = ActionButtonIcon.Hand;

    public float levelLoadBackupAmount = 20;
    public float playerCollisionRadius = 1;

    bool actionDown, backDown, dpadDown, secondaryActionDown;

    public UpdateMode inputUpdateMode = UpdateMode.OnFixedUpdate;
    public UpdateMode prePhysicsUpdateMode = UpdateMode.OnFixedUpdate;
    public UpdateMode physicsDependentUpdateMode = UpdateMode.OnFixedUpdate;
    public UpdateMode cameraUpdateMode = UpdateMode.OnFixedUpdate;

    public StackInputHandler stackInputHandler = new StackInputHandler();
    MySmoothLookAt cameraOffsetTransformSmoothLookAt = null;

    Vector3 axis;
    float angle;
    /// <summary>
    /// Set at the top of each Unity callback, so TimeDelta gives handlers the step of whichever
    /// callback ran them. FixedUpdate sets it to Time.fixedDeltaTime.
    /// </summary>
    float currentTimeDelta = 0.0f;

    /// <summary>
    /// Collects raw control state into inputState. A missing control reads as zero or not pressed.
    /// The dpad vector passes through the stack handler before it is stored.
    /// </summary>
    void UpdateInputState() {        
        Vector2 touchDelta = Vector2.zero;
        dpadDown = false;
        if (dpadJoystick != null) {
            touchDelta = dpadJoystick.Value;
            touchDelta = stackInputHandler.UpdateDpadInput(touchDelta);
            dpadDown = dpadJoystick.IsTracking;
        }
        actionDown = (actionButtonPad != null) ? actionButtonPad.IsDown : false;
        backDown = (backButtonPad != null) ? backButtonPad.IsDown : false;
        secondaryActionDown = (secondaryActionButtonPad != null) ? secondaryActionButtonPad.IsDown : false;

        Vector2 lookAround = Vector2.zero;
        bool lookPointerDown = false;
        if (lookAroundDragHandler != null) {
            lookPointerDown = lookAroundDragHandler.pointerDown;
            lookAround = lookAroundDragHandler.delta;
        }

        // Input.acceleration is the device accelerometer reading, passed along with the button and
        // drag state.
        inputState.NextFrame(Time.deltaTime, actionDown, backDown, secondaryActionDown, dpadDown, touchDelta, lookPointerDown, lookAround, Input.acceleration, 0.001f);
    }

    /// <summary>
    /// Shared instance. The getter falls back to a scene search when Awake has not yet registered
    /// one.
    /// </summary>
    private static volatile PhysicalCharacterCameraRigController instance = null;
    public static PhysicalCharacterCameraRigController Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType(typeof(PhysicalCharacterCameraRigController)) as PhysicalCharacterCameraRigController;
            }
            return instance;
        }
    }

    void Awake() {
        // The first instance to wake keeps the slot, and later ones do not replace it.
        if (instance == null) {
            instance = this;
        }
        // Converts the collider radius to world units, e.g. a radius of 0.5 with a scale factor of
        // 2 gives 1.
        playerCollisionRadius = characterCapsuleCollider.radius * Utils.GetLocalToWorldScale(characterCapsuleCollider.transform);
    }

    void OnEnable() {
        CustomEvents.ApplyLevelState += CustomEvents_ApplyLevelState;
        CustomEvents.StoreLevelState += CustomEvents_StoreLevelState;
    }
    void OnDisable() {
        CustomEvents.ApplyLevelState -= CustomEvents_ApplyLevelState;
        CustomEvents.StoreLevelState -= CustomEvents_StoreLevelState;
    }
    /// <summary>
    /// Saves only the target pose. The rigidbody, camera and character object are rebuilt from it
    /// in CustomEvents_ApplyLevelState.
    /// </summary>
    void CustomEvents_StoreLevelState(LevelState level) {
        level.targetPosition = targetTransform.position;
        level.targetOrientation = targetTransform.rotation;
    }
    /// <summary>
    /// The binoculars trigger is set one frame after the level state is applied, not inside the
    /// apply call.
    /// </summary>
    IEnumerator PostLevelLoad(LevelState state) {
        yield return null;
        if (state.onBinoculars) {
            characterAnimator.SetTrigger("Release Binoculars");
        }
    }
    /// <summary>
    /// Teleports the target and the rigidbody to the saved pose and clears the character object's
    /// local offset. It syncs the rotation tracker and snaps the camera straight to the offset
    /// transform. Stopping the velocity and marking the goal as reached keeps the camera from
    /// gliding in from its old place and the character from keeping its old speed.
    /// </summary>
    void CustomEvents_ApplyLevelState(LevelState level) {
        targetTransform.position = level.targetPosition;
        targetTransform.rotation = level.targetOrientation;
        characterRigidBody.transform.position = level.targetPosition;
        characterRigidBody.transform.rotation = level.targetOrientation;
        characterObject.transform.localPosition = Vector3.zero;
        characterObject.transform.localRotation = Quaternion.identity;
        characterRotationTracker.current = level.targetOrientation;
        cameraObject.transform.position = this.CameraOffsetTransform.position;
        cameraObject.transform.rotation = this.CameraOffsetTransform.rotation;
        targetMoveVelocity.Stop();
        currentCameraGoal = CameraOffsetTransform;
        cameraGoalReached = true;
        StartCoroutine(PostLevelLoad(level));
    }

    void Start () {
        // Both lookups are by interface. A missing provider is logged here, and the surface type
        // properties then return alwaysLand.
        characterAreaSurfaceTypeProvider = characterSurfaceTransform.gameObject.GetComponent(typeof(IAreaSurfaceTypeProvider)) as IAreaSurfaceTypeProvider;
        targetAreaSurfaceTypeProvider = targetTransform.gameObject.GetComponent(typeof(IAreaSurfaceTypeProvider)) as IAreaSurfaceTypeProvider;
        if (characterAreaSurfaceTypeProvider == null) {
            Debug.LogError("Character Surface Transform does not contain a behavior that implements IAreaSurfaceTypeProvider, defaulting to always land!");
        }
        if (targetAreaSurfaceTypeProvider == null) {
            Debug.LogError("Target Transform does not contain a behavior that implements IAreaSurfaceTypeProvider, defaulting to always land!");
        }

        characterDefaultMoveHandler.StartHandling();
        
        inputState.Reset(Time.deltaTime);

        cameraOffsetTransformSmoothLookAt = cameraOffsetTransform.GetComponent<MySmoothLookAt>();

        // track camera
        previousCamPosition = cameraObject.transform.position;
        previousCamRotation = cameraObject.transform.rotation;
    }

    void Update() {
        currentTimeDelta = Time.deltaTime;
        // Keeps the collision capsule's renderer hidden every frame.
        characterCapsuleCollider.GetComponent<Renderer>().enabled = false;
        // Each stage runs here only when its mode is OnUpdate. LateUpdate and FixedUpdate check
        // their own modes, so each stage runs in exactly one callback.
        if (inputUpdateMode == UpdateMode.OnUpdate) {
            UpdateInput();
        }
        if (prePhysicsUpdateMode == UpdateMode.OnUpdate) {
            UpdatePrePhysics();
        }
        if (physicsDependentUpdateMode == UpdateMode.OnUpdate) {
            UpdatePhysicsDependent();
        }
        if (cameraUpdateMode == UpdateMode.OnUpdate) {
            UpdateCamera();
        }
    }

    void LateUpdate() {
        currentTimeDelta = Time.deltaTime;
        if (inputUpdateMode == UpdateMode.OnLateUpdate) {
            UpdateInput();
        }
        if (prePhysicsUpdateMode == UpdateMode.OnLateUpdate) {
            UpdatePrePhysics();
        }
        if (physicsDependentUpdateMode == UpdateMode.OnLateUpdate) {
            UpdatePhysicsDependent();
        }
        if (cameraUpdateMode == UpdateMode.OnLateUpdate) {
            UpdateCamera();
        }
    }

    void FixedUpdate() {
        currentTimeDelta = Time.fixedDeltaTime;
        if (inputUpdateMode == UpdateMode.OnFixedUpdate) {
            UpdateInput();
        }
        if (prePhysicsUpdateMode == UpdateMode.OnFixedUpdate) {
            UpdatePrePhysics();
        }
        // Always runs in FixedUpdate. It comes after pre-physics, so it sees that step's move mode
        // and target orientation, and before the physics-dependent stage reads the body's new
        // position.
        stackInputHandler.UpdateRigidBody(this);
        if (physicsDependentUpdateMode == UpdateMode.OnFixedUpdate) {
            UpdatePhysicsDependent();
        }
        if (cameraUpdateMode == UpdateMode.OnFixedUpdate) {
            UpdateCamera();
        }
    }            

    /// <summary>
    /// Queries the handler for carrying, jumping and move mode, then applies its orientation change
    /// to the target.
    /// </summary>
    void UpdatePrePhysics() {
        isCarryingItem = stackInputHandler.UpdateCarryingState(this);
        isJumping = stackInputHandler.UpdateJumpingState(this);
        moveMode = stackInputHandler.UpdateMoveMode(this);
        Quaternion targetOrientation = stackInputHandler.UpdateTargetOrientation(this);
        // NOTE: rotate *targeted* character rigidbody using a quaternion applied on the left side
        targetTransform.rotation = targetOrientation * targetTransform.rotation;

        // test to see how crazy things get when we always get upVector from position
        if (upVectorFromPosition) {
            // The up vector points radially from the origin. The target and character are then
            // re-aimed to keep their forward direction while standing on that radial up.
            characterUpVector = characterRigidBody.transform.position.normalized;
            targetTransform.rotation = Utils.LookRotationUpPriority(targetTransform.forward.normalized, targetTransform.position.normalized);
            characterTransform.rotation = Utils.LookRotationUpPriority(characterRigidBody.transform.forward.normalized, characterTransform.position.normalized);
        }
    }

    void UpdatePhysicsDependent() {
        // The target follows the rigidbody's position, while the rigidbody takes its rotation from
        // the handler.
        targetTransform.position = characterTransform.position;
        Quaternion characterOrientation = stackInputHandler.UpdateCharacterOrientation(this);        
        characterRigidBody.MoveRotation(characterOrientation);

        float characterScale = stackInputHandler.UpdateCharacterScale(this);
        characterObject.transform.localScale = new Vector3(characterScale, characterScale, characterScale);

        // compute surface intersection
        RaycastHit? hit = Utils.RaycastWorld(characterTransform.position, -characterUpVector, 1000f, 1e6f);

        // hack
        if (hit != null) {
            characterSurfaceTransform.position = hit.Value.point;
        }
        // The rotation is copied even when the ray misses.
        characterSurfaceTransform.rotation = characterTransform.rotation;

        float characterHeightOffsetBlend = stackInputHandler.UpdateCharacterHeightOffsetBlend(this);
        float characterSurfaceOffset = stackInputHandler.UpdateCharacterSurfaceOffset(this);
        Vector3 characterRollPitchYaw = stackInputHandler.UpdateCharacterRollPitchYaw(this);

        // Raises the collision offset along local up by surfaceOffset × blend, e.g. 0.4 × 0.5 =
        // 0.2.
        characterCollisionOffset.localPosition = Vector3.up * characterSurfaceOffset * characterHeightOffsetBlend;
        characterHeightTransform.localPosition = stackInputHandler.UpdateCharacterHeight(this);
        characterCollisionOffset.localEulerAngles = characterRollPitchYaw;
    }

    /// <summary>
    /// Order matters. Raw input is read first. Buttons are handled before the action icon is
    /// computed, so the icon reflects any press just handled. The UI is updated last, from the
    /// finished inputState.
    /// </summary>
    void UpdateInput() {
        UpdateInputState();

        stackInputHandler.UpdateInputState(this);
        stackInputHandler.HandleActionButton(this, inputState.ActionButtonInput);
        inputState.ActionButtonIcon = stackInputHandler.UpdateActionButtonIcon(this);
        stackInputHandler.HandleSecondaryActionButton(this, inputState.SecondaryActionButtonInput);
        stackInputHandler.HandleBackButton(this, inputState.BackButtonInput);

        characterAnimator.SetFloat("DPad Y", inputState.DPadInput.Value.y);
        characterAnimator.SetFloat("DPad Y Abs", Mathf.Abs(inputState.DPadInput.Value.y));

        // The ice skate animator gets the same DPad Y values only while its object is active.
        if (iceSkateAnimator != null && iceSkateAnimator.gameObject.activeSelf) {
            iceSkateAnimator.SetFloat("DPad Y", inputState.DPadInput.Value.y);
            iceSkateAnimator.SetFloat("DPad Y Abs", Mathf.Abs(inputState.DPadInput.Value.y));
        }        

        characterAnimator.SetFloat("DPad X", inputState.DPadInput.Value.x);
        stackInputHandler.HandleDPadInput(this, inputState.DPadInput);
        stackInputHandler.UpdateAreaSurfaceType(this);
        uiManager.UpdateFromInputState(inputState);        
    }

    /// <summary>
    /// Works out where the default camera would sit for a given target pose without moving
    /// anything. A TRS matrix built from the pose, with uniform scale equal to
    /// defaultLookAtTransform's world X length, maps the default look-at and camera local
    /// positions. For example, with scale 2 at the origin with no rotation, a camera local position
    /// of (0,3,-8) gives (0,6,-16). The camera then faces the look-at point, with characterUpVector
    /// as up.
    /// </summary>
    public void ComputeExpectedCameraPosition(Vector3 targetPos, Quaternion targetOrientation, out Vector3 cameraPos, out Quaternion cameraOrientation) {
        float defaultScale = defaultLookAtTransform.TransformVector(Vector3.right).magnitude;
        Matrix4x4 baseTransform = Matrix4x4.TRS(targetPos, targetOrientation, Vector3.one * defaultScale);
        Vector3 lookAt = baseTransform.MultiplyPoint(defaultLookAtTransform.localPosition);
        cameraPos = baseTransform.MultiplyPoint(cameraDefaultTransform.localPosition);
        Vector3 cameraDirection = (lookAt - cameraPos).normalized;
        cameraOrientation = Quaternion.LookRotation(cameraDirection, characterUpVector);
    }

    /// <summary>
    /// Updates camera parameters and offsets, then moves the camera toward the handler's goal, then
    /// records the deltas since the last camera stage.
    /// </summary>
    void UpdateCamera() {
        // update parameters

        stackInputHandler.UpdateCameraParameters(this, cameraParams);
        this.defaultLookAtTransform.localPosition = Vector3.up * cameraParams.lookAtHeight;
        this.lookAtTransform.localPosition = stackInputHandler.LookAtOffsetUpdater(this);
        // Places the default camera behind and above the target, e.g. height 2 and followDistance
        // 6 give (0,2,-6).
        this.cameraDefaultTransform.localPosition = new Vector3(0, cameraParams.height, -cameraParams.followDistance);
        Vector3 cameraOffset = stackInputHandler.CameraOffsetUpdater(this);
        Vector3 minCameraHeight = stackInputHandler.UpdateCameraMinHeight(this);
        // Only the Y value is clamped, to the handler's minimum height.
        cameraOffset.y = Mathf.Max(cameraOffset.y, minCameraHeight.y);
        cameraOffsetTransform.localPosition = cameraOffset;

        // The handler returns an FOV change that is added to the default.
        cameraObject.fieldOfView = cameraParams.defaultFieldOfView + stackInputHandler.CameraFOVUpdater(this);

        if (cameraOffsetTransformSmoothLookAt != null) {
            // LookAt runs before the new damping is assigned, so the new damping applies from the
            // next call on.
            cameraOffsetTransformSmoothLookAt.LookAt();
            cameraOffsetTransformSmoothLookAt.damping = cameraParams.lookDampening;
        }

        // update goal

        previousGoal = currentCameraGoal;
        currentCameraGoal = stackInputHandler.UpdateCameraGoal(this);

        // With no goal before or now, the goal deltas are zero, so handlers see no jump. Switching
        // from one goal to another measures against the old goal's stored pose.
        if (previousGoal == null || currentCameraGoal == null) {
            // first time goal is being computed, or current goal is null
            goalPositionDiff = Vector3.zero;
            goalRotationDiff = Quaternion.identity;
        }
        else {
            goalPositionDiff = currentCameraGoal.position - previousGoalPostion;
            // Expressed in the previous goal's local frame, so applying it on the right of the old
            // rotation gives the new one.
            goalRotationDiff = Quaternion.Inverse(previousGoalRotation) * currentCameraGoal.rotation;
        }

        if (currentCameraGoal != null) {
            // The handler moves the camera transform and reports whether it has arrived.
            cameraGoalReached = stackInputHandler.SeekCameraGoal(this, currentCameraGoal, cameraObject.transform);
        }
        else {
            // hold
            cameraGoalReached = true;
            // With no goal, the camera holds fixed to the offset transform.
            cameraObject.transform.position = cameraOffsetTransform.position;
            cameraObject.transform.rotation = cameraOffsetTransform.rotation;
        }
        
        // Measured after the camera moved this stage, so the deltas cover this stage's motion.
        cameraPositionDiff = cameraObject.transform.position - previousCamPosition;
        cameraRotationDiff = Quaternion.Inverse(previousCamRotation) * cameraObject.transform.rotation;
        // Stores Time.fixedDeltaTime as the step for these deltas, whichever callback ran the
        // camera stage.
        lastTimeDelta = Time.fixedDeltaTime;
        previousCamPosition = cameraObject.transform.position;
        previousCamRotation = cameraObject.transform.rotation;

        // The previous goal pose is kept only for a non-null goal, so after a stretch with no goal
        // it still holds the last real goal.
        if (currentCameraGoal != null) {
            previousGoalPostion = currentCameraGoal.position;
            previousGoalRotation = currentCameraGoal.rotation;
        }
    }   

    // debug

    void OnDrawGizmos() {
        Gizmos.color = Color.red;
        // Draws the collision radius at the target's X/Z position on the Y = 0 plane.
        Gizmos.DrawWireSphere(new Vector3(targetTransform.position.x, 0, targetTransform.position.z), playerCollisionRadius);
    }

    // interfaces

    public bool UpVectorFromPosition {
        get { return upVectorFromPosition; }
    }

    public float LocalToGlobalScale {
        // Uses only the X scale. GlobalToLocalScale is its reciprocal, e.g. 2 gives 0.5, and a
        // zero X scale gives infinity.
        get { return this.transform.localScale.x; }
    }
    public float GlobalToLocalScale {
        get { return 1.0f / this.transform.localScale.x; }
    }

    public Transform TargetTransform {
        get { return targetTransform; }
    }

    public IInputState InputState {
        get { return inputState; }
    }

    // ITimeDeltaContext

    public float TimeDelta {
        get { return currentTimeDelta; }
    }

    public Vector3 CharacterUpVector {
        get { return characterUpVector; }
    }
    public Transform CharacterSurfaceTransform {
        get { return characterSurfaceTransform; }
    }
    public Transform CharacterSurfaceOffsetTransform {
        get { return characterSurfaceOffsetTransform; }
    }
    public Transform CharacterHeightTransform {
        get { return characterHeightTransform; }
    }
    public Transform CharacterTransform {
        get { return characterTransform; }
    }
    public IAreaSurfaceType TargetAreaSurfaceType {
        // Falls back to alwaysLand when Start found no provider on the target transform.
        get { return targetAreaSurfaceTypeProvider != null ? targetAreaSurfaceTypeProvider.AreaSurfaceType : alwaysLand; }
    }
    public IAreaSurfaceType CharacterAreaSurfaceType {
        get { return characterAreaSurfaceTypeProvider != null ? characterAreaSurfaceTypeProvider.AreaSurfaceType : alwaysLand; }
    }
    public GameObject CharacterAreaSurfaceGameObject {
        // Null when the character surface transform has no provider.
        get { return characterAreaSurfaceTypeProvider != null ? characterAreaSurfaceTypeProvider.AreaSurfaceGameObject : null; }
    }

    public bool OnGround {
        get { return onGround; }
        set { onGround = value; }
    }

    public Animator CharacterAnimator {
        get { return characterAnimator; }
    }
    
    public float TargetTurnDegreesPerSecond {
        get { return targetTurnDegreesPerSecond; }
    }

    public LimitedVelocity TargetMoveVelocity {
        get { return targetMoveVelocity; }
    }

    public WalkAnimationSpeeds WalkAnimationSpeeds {
        get { return walkAnimationSpeeds; }
    }

    public WaterParameters WaterParameters {
        get { return waterParameters; }
    }

    public PlanarVelocityTracker CharacterPositionTracker {
        get { return characterPositionTracker; }
    }

    public RotationTracker CharacterRotationTracker {
        get { return characterRotationTracker; }
    }

    public JumpParameters JumpParameters {
        get { return jumpParameters; }
    }

    public ActionButtonIcon ActionButtonIcon {
        get { return actionButtonIcon; }
    }

    public Transform CameraDefaultTransform {
        get { return cameraDefaultTransform; }
    }

    public Transform CharacterVisibleTargetTransform {
        get { return characterVisibleTargetTransform; }
    }

    public Transform CameraOffsetTransform {
        get { return cameraOffsetTransform; }
    }

    public Transform CameraLookAtTransform {
        get { return lookAtTransform; }
    }

    public Camera CameraObject {
        get { return cameraObject; }
    }

    public float RunBlend {
        get { return runBlend; }
        set { runBlend = value; }
    }

    public bool CameraReached {
        // The value from the most recent camera stage, or from the last level state applied.
        get { return cameraGoalReached; }
    }
   
    public Transform CurrentCameraGoal {
        get { return currentCameraGoal; }
    }

    public Vector3 LastCameraPositionDiff {
        get { return cameraPositionDiff; }
    }

    public Quaternion LastCameraRotationDiff {
        get { return cameraRotationDiff; }
    }

    public Vector3 LastCameraGoalPositionDiff {
        get { return goalPositionDiff; }
    }

    public Quaternion LastCameraGoalRotationDiff {
        get { return goalRotationDiff; }
    }

    public float LastTimeDiff {
        get { return lastTimeDelta; }                
    }

    public Rigidbody CharacterRigidBody {
        get { return characterRigidBody; }
    }

    public CapsuleCollider CharacterCapsuleCollider {
        get { return characterCapsuleCollider; }
    }

    public Transform CharacterCollisionOffset {
        get { return characterCollisionOffset; }
    }

    public CameraParameters CameraParameters {
        get { return cameraParams; }
    }

    public bool IsCarryingItem {
        get { return isCarryingItem; }
    }

    public bool IsJumping {
        get { return isJumping; }
    }

    public MoveMode MoveMode {
        get { return moveMode; }
    }

    public INavigationScene NavigationScene {
        // Null when no NavigationWorld is assigned.
        get { return navigationWorld != null ? navigationWorld.NavigationScene : null; }
    }

    public float PlayerCollisionRadius {
        get { return playerCollisionRadius; }
    }
}
