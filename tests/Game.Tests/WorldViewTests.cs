// Photospheres, compass calibration, the globe, borders data and PC2 vertex animation,
// each run on the everest scene started from the boot scene, with the pieces the job needs composed here.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static GameStart;

/// <summary>
/// Tests here subscribe to static CustomEvents and the calibration events with lambdas, and they
/// compose every component by hand, often on an inactive GameObject so its fields are set before
/// Unity runs its Awake. Time is driven only through Engine.Step and Engine.RunFor, at 60 steps per
/// simulated second, so every wait in seconds is a bounded count of frames.
/// </summary>
public class WorldViewTests
{
    /// <summary>
    /// Polls the condition once per frame and stops as soon as it holds, for at most seconds × 60
    /// steps (3 s gives at most 180 steps). The condition is checked again after the loop, so a
    /// wait that ends exactly on the last step still passes.
    /// </summary>
    static void RunUntil(System.Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) Engine.Step();
        // A condition that never becomes true fails the test with this message rather than
        // hanging.
        Assert.True(done(), "timed out");
    }

    // An action area round the player whose receivers the action button triggers.
    static GameObject Area(string name, Vector3 position)
    {
        // The area is centred on the given point, usually the player's rigidbody position, so the
        // player starts inside it.
        GameObject area = new GameObject(name);
        area.transform.position = position;
        BoxCollider box = area.AddComponent<BoxCollider>();
        // A 4 × 4 × 4 trigger box overlaps the player without pushing it. Callers wait 0.1 s after
        // building the area so the overlap is registered before the button is tapped.
        box.isTrigger = true;
        box.size = new Vector3(4, 4, 4);
        area.AddComponent<ActionAreaTrigger>();
        return area;
    }

    /// <summary>
    /// Collects the target position of every LockOn event raised from now on, in the order raised.
    /// The caller reads the list later, for example the first entry once the lock-on has begun.
    /// </summary>
    static List<Vector3> LockOns()
    {
        List<Vector3> targets = new List<Vector3>();
        CustomEvents.LockOn += (source, target) => targets.Add(target.Position);
        return targets;
    }

    static CompassCalibrationController ComposeCalibration(Transform canvas)
    {
        // The quality listener is a separate object. The compass test later finds it with
        // FindObjectOfType to change its fakeAccuracy.
        new GameObject("Compass Quality Listener").AddComponent<CompassQualityListener>();
        GameObject holder = new GameObject("Compass Calibration");
        // The holder stays inactive while the controller's fields are filled, because AddComponent
        // on an inactive GameObject defers Awake and OnEnable until activation.
        holder.SetActive(false);
        CompassCalibrationController calibration = holder.AddComponent<CompassCalibrationController>();
        // Every dialog element is a child of the dialog, so hiding the dialog hides them all. The
        // positions are screen pixels on a 1280 × 720 layout.
        GameObject dialog = Scenes.UiObject<RectTransform>("Compass Dialog", canvas, new Vector2(640, 360), new Vector2(600, 600)).gameObject;
        calibration.calibrationDialogGameObject = dialog;
        calibration.numberImage = Scenes.UiObject<RawImage>("Numbers", dialog.transform, new Vector2(640, 500), new Vector2(200, 100));
        calibration.deviceIntroImage = Scenes.UiObject<RawImage>("Device Intro", dialog.transform, new Vector2(640, 360), new Vector2(300, 300));
        calibration.deviceLoopImage = Scenes.UiObject<RawImage>("Device Loop", dialog.transform, new Vector2(640, 360), new Vector2(300, 300));
        calibration.backgroundImage = Scenes.UiObject<Image>("Background", dialog.transform, new Vector2(640, 360), new Vector2(600, 600));
        calibration.text = Scenes.UiObject<Text>("Text", dialog.transform, new Vector2(640, 160), new Vector2(400, 60));
        calibration.debugText = Scenes.UiObject<Text>("Debug Text", dialog.transform, new Vector2(640, 100), new Vector2(400, 60));
        calibration.cancelImage = Scenes.UiObject<Image>("Cancel", dialog.transform, new Vector2(900, 600), new Vector2(60, 60));
        // The dialog starts hidden and is activated only when calibration begins. The test asserts
        // that it is inactive again once calibration completes.
        dialog.SetActive(false);
        // Activating last lets the controller's Awake see a fully wired dialog.
        holder.SetActive(true);
        return calibration;
    }

    // The photosphere rig of the everest scene: a sphere with its camera and light under the controller, which
    // borrows the rig's buttons, camera, blackout and UI.
    static PhotosphereController ComposePhotosphere(PhysicalCharacterCameraRigController rig)
    {
        // UI built here is parented to the rig's UI manager, so it sits on the same canvas as the
        // rig's buttons.
        Transform canvas = rig.uiManager.transform;
        GameObject root = new GameObject("Photosphere");
        // The root is kept inactive until the end so PhotosphereController starts with every
        // reference already assigned.
        root.SetActive(false);
        PhotosphereController photosphere = root.AddComponent<PhotosphereController>();
        photosphere.photosphereCamera = new GameObject("Photosphere Camera").AddComponent<Camera>();
        photosphere.photosphereCamera.transform.SetParent(root.transform, false);
        // The photosphere camera starts off. The first test asserts that it and the rig camera
        // swap active states on entry and swap back on exit.
        photosphere.photosphereCamera.gameObject.SetActive(false);
        GameObject sphere = new GameObject("Sphere");
        sphere.transform.SetParent(root.transform, false);
        photosphere.photosphereRenderer = sphere.AddComponent<MeshRenderer>();
        // A shader-less material serves only as a holder for the mainTexture, which the controller
        // sets on entry and clears on exit.
        photosphere.photosphereRenderer.sharedMaterial = new Material((Shader)null);
        photosphere.photosphereLight = new GameObject("Photosphere Light").AddComponent<Light>();
        photosphere.photosphereLight.enabled = false;
        // This requires an object named "Sun" with a Light in the everest scene, or GetComponent
        // is called on null.
        photosphere.sceneLight = GameObject.Find("Sun").GetComponent<Light>();
        photosphere.sceneCamera = rig.cameraObject;
        photosphere.audioSource = root.AddComponent<AudioSource>();
        photosphere.attributionText = Scenes.UiObject<Text>("Attribution Text", canvas, new Vector2(640, 20), new Vector2(600, 30));
        photosphere.pointerManager = new GameObject("Pointer Manager");
        photosphere.blackout = Object.FindObjectOfType<Blackout>();
        // The rig's action pad and joystick are handed over as RectTransforms, which they must be
        // for these casts to succeed.
        photosphere.actionButton = (RectTransform)rig.actionButtonPad.transform;
        photosphere.dPad = (RectTransform)rig.dpadJoystick.transform;
        photosphere.minimap = Scenes.UiObject<RectTransform>("Minimap", canvas, new Vector2(1180, 620), new Vector2(200, 200));
        photosphere.backButtonObj = rig.backButtonPad.gameObject;
        photosphere.secondaryButtonObj = rig.secondaryActionButtonPad.gameObject;
        photosphere.uiManager = rig.uiManager;
        photosphere.secondaryActionIcon = rig.uiManager.secondaryActionIcon;
        // Two distinct placeholder textures let the compass test tell, by reference, which icon
        // the secondary action shows.
        photosphere.compassTexture = new Texture2D(2, 2);
        photosphere.touchTexture = new Texture2D(2, 2);
        photosphere.player = rig.characterObject;
        photosphere.playerRigidbody = rig.characterRigidBody;
        // Calibration is composed on the same canvas and handed to the controller, which opens it
        // when compass mode is switched on.
        photosphere.compassCalibrationController = ComposeCalibration(canvas);
        root.SetActive(true);
        return photosphere;
    }

    // The "photosphere" level: a sphere that shows the photosphere GameState names, with its credit line.
    static PhotosphereSelector RegisterPhotosphereLevel()
    {
        // A one-element array lets the scene-builder lambda store the selector it creates when the
        // level is loaded, long after this method returns. The tests find the selector with
        // LoadedSelector instead.
        PhotosphereSelector[] selector = new PhotosphereSelector[1];
        Engine.RegisterScene(GameState.PhotosphereLevel, () =>
        {
            // The attribution text is built with no parent, at the root of the loaded scene.
            Scenes.UiObject<Text>("Attribution Text", null, new Vector2(640, 20), new Vector2(600, 30));
            GameObject sphere = new GameObject("Sphere");
            sphere.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            selector[0] = sphere.AddComponent<PhotosphereSelector>();
        });
        return selector[0] = null;
    }

    static PhotosphereSelector LoadedSelector()
    {
        // Waits up to 5 s for the load to make the photosphere level the active scene.
        RunUntil(() => SceneManager.GetActiveScene().name == GameState.PhotosphereLevel, 5f);
        // One extra frame lets the new scene's objects run their first update before the selector
        // is found and its texture and text are read.
        Engine.Step();
        return Object.FindObjectOfType<PhotosphereSelector>();
    }

    // A one-point mesh whose PC2 and vertex map ship in Resources/PC2 (the point's x is the frame number).
    static T PC2Object<T>(string pc2Name, Vector3 position) where T : Component
    {
        // Left inactive so the caller can assign the component's fields first. Every caller
        // activates it afterwards.
        GameObject go = new GameObject(pc2Name);
        go.SetActive(false);
        go.transform.position = position;
        // A single-vertex mesh named after the PC2 resource. Frame reads that vertex back to learn
        // which animation frame was applied.
        go.AddComponent<MeshFilter>().mesh = new Mesh { name = pc2Name, vertices = new Vector3[1] };
        go.AddComponent<MeshRenderer>();
        T component = go.AddComponent<T>();
        return component;
    }

    static float Frame(Component pc2)
    {
        // Reads vertex 0's x from the instance mesh, which is where the PC2 playback writes.
        return pc2.GetComponent<MeshFilter>().mesh.vertices[0].x;
    }

    static void Drag(Vector2 from, Vector2 to, int frames)
    {
        // Presses at the start point and steps once, so the press frame has no movement.
        Input.mousePosition = from;
        Input.Press(KeyCode.Mouse0);
        Engine.Step();
        for (int i = 1; i <= frames; i++)
        {
            // Moves in equal steps. From 600 to 700 over 10 frames, each step moves 10 px and the
            // loop ends exactly at 700.
            Input.mousePosition = Vector2.Lerp(from, to, i / (float)frames);
            Engine.Step();
        }
        // Before release the pointer moves one more step of the same size past the end, to 710 in
        // that example. The release frame therefore still carries the drag's pace instead of a
        // standstill.
        Input.mousePosition = to + (to - from) / frames;
        Input.Release(KeyCode.Mouse0);
        Engine.Step();
    }

    [Fact]
    public void ALevelLoadTriggerEntersThePhotosphereWhereDragLooksAroundAndBackRestoresTheScene()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        PhotosphereController photosphere = ComposePhotosphere(rig);
        // The player's parent and position are saved so that leaving the photosphere can be
        // checked to restore both.
        Transform playerParent = rig.characterObject.transform.parent;
        Vector3 position = rig.characterRigidBody.position;
        // A level-load trigger whose target is a photosphere name rather than a level.
        SimpleLevelLoadTrigger trigger = Area("Viewpoint", position).AddComponent<SimpleLevelLoadTrigger>();
        trigger.levelOrPhotosphere = "summit";
        Engine.RunFor(0.1f);
        // Tapping Space fires the receivers of the area around the player.
        Tap(KeyCode.Space);

        RunUntil(() => photosphere.InPhotosphere, 3f);
        // The texture loaded onto the sphere is named after the requested photosphere.
        Assert.Equal("summit", photosphere.photosphereRenderer.material.mainTexture.name);
        Assert.Equal("Summit panorama, by a climber", photosphere.attributionText.text);
        Assert.True(photosphere.photosphereCamera.gameObject.activeSelf && !rig.cameraObject.gameObject.activeSelf);
        // While inside, the player is re-parented under the photosphere camera.
        Assert.Same(photosphere.photosphereCamera.transform, rig.characterObject.transform.parent);

        // A 100 px horizontal drag must turn yRotate by more than 5 degrees in either direction.
        Drag(new Vector2(600, 300), new Vector2(700, 300), 10);
        Assert.True(Mathf.Abs(photosphere.yRotate) > 5f, "turned " + photosphere.yRotate);
        // A 600 px upward drag, far more than needed, is expected to leave xRotate at exactly 45,
        // to three decimals.
        Drag(new Vector2(600, 100), new Vector2(600, 700), 10);
        Assert.Equal(45f, photosphere.xRotate, 3);

        // Backspace leaves the photosphere. The wait is on Transitioning, not InPhotosphere, so
        // the whole exit has finished before the restore is checked.
        Tap(KeyCode.Backspace);
        RunUntil(() => !photosphere.Transitioning, 3f);
        Assert.False(photosphere.InPhotosphere);
        Assert.True(rig.cameraObject.gameObject.activeSelf && !photosphere.photosphereCamera.gameObject.activeSelf);
        Assert.Same(playerParent, rig.characterObject.transform.parent);
        Assert.True(Vector3.Distance(position, rig.characterRigidBody.position) < 0.1f);
        // On exit the texture is cleared and the credit line is emptied.
        Assert.Null(photosphere.photosphereRenderer.material.mainTexture);
        Assert.Equal("", photosphere.attributionText.text);
    }

    [Fact]
    public void BinocularsAndABuildingEntryAlsoEnterThePhotosphere()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        PhotosphereController photosphere = ComposePhotosphere(rig);
        Binoculars binoculars = Area("Binoculars", rig.characterRigidBody.position).AddComponent<Binoculars>();
        // Binoculars name the photosphere in their own field, and the game state records that the
        // request came from binoculars.
        binoculars.photosphere = "summit";
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);
        RunUntil(() => photosphere.InPhotosphere, 3f);
        Assert.Equal("summit", photosphere.photosphereRenderer.material.mainTexture.name);
        Assert.True(GameState.Instance.loadRequestWasFromBinoculars);
        Tap(KeyCode.Backspace);
        RunUntil(() => !photosphere.Transitioning, 3f);

        // A second area is placed at the same spot after the first exit. Its end transform stands
        // 3 units ahead of the player and it locks on to itself.
        BuildingEnterHandler building = Area("Hut", rig.characterRigidBody.position).AddComponent<BuildingEnterHandler>();
        building.photosphereToLoad = "summit";
        building.endTransform = new GameObject("Hut Door").transform;
        building.endTransform.position = rig.characterRigidBody.position + new Vector3(0, 0, 3);
        building.lockOnTransform = building.transform;
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);
        RunUntil(() => photosphere.InPhotosphere, 3f);
        Assert.Equal("Summit panorama, by a climber", photosphere.attributionText.text);
        // While inside through a building, the player's scale is expected below half.
        Assert.True(rig.characterTransform.localScale.x < 0.5f, "shrunk to " + rig.characterTransform.localScale.x);
        Tap(KeyCode.Backspace);
        RunUntil(() => !photosphere.Transitioning, 3f);
        // Leaving restores full scale and turns gravity back on.
        Assert.Equal(Vector3.one, rig.characterTransform.localScale);
        Assert.True(rig.characterRigidBody.useGravity);

        // A building without a lock-on transform enters straight away.
        UnityEngine.Object.Destroy(building);
        // Destroy takes effect at the end of the frame, so the hut handler is gone before the shed
        // area is tapped. Its end transform stays valid because the door is its own GameObject.
        BuildingEnterHandler shed = Area("Shed", rig.characterRigidBody.position).AddComponent<BuildingEnterHandler>();
        shed.photosphereToLoad = "summit";
        shed.endTransform = building.endTransform;
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);
        RunUntil(() => photosphere.InPhotosphere, 3f);
        // Without a lock-on the entry is immediate, and the player is still shrunk.
        Assert.True(rig.characterTransform.localScale.x < 0.5f, "shrunk to " + rig.characterTransform.localScale.x);
    }

    [Fact]
    public void APhotosphereTriggerLocksOnJumpsIntoTheTubeAndLoadsThePhotosphereLevel()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        RegisterPhotosphereLevel();
        List<Vector3> lockOns = LockOns();
        List<Vector3> lockedAt = new List<Vector3>();
        CustomEvents.LockOnComplete += (source, target) => lockedAt.Add(rig.characterRigidBody.position);
        int jumpEnds = 0;
        CustomEvents.TargetedJumpEnd += (source, target) => jumpEnds++;
        // The tube stands 4 units ahead of the player. It is a PC2 mesh so the test can check that
        // its animation advanced during the jump.
        PhotosphereTrigger trigger = PC2Object<PhotosphereTrigger>("tube", rig.characterRigidBody.position + new Vector3(0, 0, 4));
        trigger.photosphereToLoad = "summit";
        trigger.jumpStart = new GameObject("Jump Start").transform;
        trigger.jumpStart.SetParent(trigger.transform, false);
        // With the tube's scale of 4 applied afterwards, this local offset of -0.5 on z puts the
        // jump start at the tube position plus (0, 0, -2), which is 2 units ahead of the player.
        trigger.jumpStart.localPosition = new Vector3(0, 0, -0.5f);
        trigger.jumpTarget = new GameObject("Jump Target").transform;
        trigger.jumpTarget.SetParent(trigger.transform, false);
        trigger.gameObject.SetActive(true);
        // The trigger box is added only after activation. A size of 3 scaled by 4 makes it 12
        // units wide, enough to cover the player 4 units away.
        BoxCollider area = trigger.gameObject.AddComponent<BoxCollider>();
        area.isTrigger = true;
        area.size = new Vector3(3, 3, 3);
        trigger.gameObject.AddComponent<ActionAreaTrigger>();
        trigger.transform.localScale = new Vector3(4, 4, 4);
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);

        // The first lock-on must target the jump start, compared in world space after scaling.
        Assert.True(Vector3.Distance(trigger.jumpStart.position, lockOns[0]) < 0.01f);
        RunUntil(() => lockedAt.Count > 0, 10f);
        // The player has to arrive within half a unit of the jump start before the jump begins.
        Assert.True(Vector3.Distance(trigger.jumpStart.position, lockedAt[0]) < 0.5f, "locked on at " + lockedAt[0] + " for " + trigger.jumpStart.position);
        Engine.RunFor(0.1f);
        // The d-pad is disabled from shortly after the lock-on until the jump has ended.
        Assert.False(rig.InputState.DPadInput.Enabled);
        float highest = 0;
        // Records the highest local height during the jump. The apex is expected between 2.5 and 3
        // units, and the height must be back to 0 when TargetedJumpEnd fires.
        RunUntil(() => { highest = Mathf.Max(highest, rig.characterHeightTransform.localPosition.y); return jumpEnds > 0; }, 3f);
        Assert.InRange(highest, 2.5f, 3f);
        // A frame above 1 shows that the tube's PC2 animation played during the jump.
        Assert.True(Frame(trigger) > 1);
        Assert.Equal(0f, rig.characterHeightTransform.localPosition.y, 3);
        Engine.RunFor(0.1f);
        Assert.True(rig.InputState.DPadInput.Enabled);
        PhotosphereSelector selector = LoadedSelector();
        Assert.Equal("summit", selector.GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal("Summit panorama, by a climber", selector.attributionText.text);
        // The photosphere level is pushed on the level stack, not swapped in.
        Assert.Equal(GameState.PhotosphereLevel, GameState.Instance.levelStack.Peek());
    }

    [Fact]
    public void TheTubeAnimationLoadsThePhotosphereLevelOnceItsClipHasPlayed()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        RegisterPhotosphereLevel();
        // The tube animation reads the target photosphere from the game state, so it is set before
        // the tube wakes.
        GameState.Instance.photosphereToLoad = "summit";
        int requests = 0;
        CustomEvents.LevelLoadRequest += (level, push, skipFade, start) => requests++;
        TubeAnimation tube = PC2Object<TubeAnimation>("tube", Vector3.zero);
        tube.gameObject.SetActive(true);
        Engine.RunFor(1f);
        // After one second of playback the frame is expected between 22 and 25, with no load
        // requested yet.
        Assert.InRange(Frame(tube), 22, 25);
        Assert.Equal(0, requests);
        PhotosphereSelector selector = LoadedSelector();
        // The load is requested exactly once, when the clip ends. The stack then holds the everest
        // level and the photosphere level.
        Assert.Equal(1, requests);
        Assert.Equal("summit", selector.GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal(2, GameState.Instance.levelStack.Count);
    }

    [Fact]
    public void CompassModeCalibratesOnADesktopPlayerCancelsWhenNeverMetAndAsksPermissionOnAndroid()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        // Gyro support is faked for this test only. The finally block resets it and the platform
        // so later tests see a desktop Linux player.
        SystemInfo.supportsGyroscope = true;
        try
        {
            PhotosphereController photosphere = ComposePhotosphere(rig);
            // Allowing gyro control lets LeftShift, the secondary action, switch the photosphere
            // into compass mode.
            photosphere.allowGyroControl = true;
            CompassCalibrationController calibration = photosphere.compassCalibrationController;
            List<string> results = new List<string>();
            calibration.CalibrationComplete += () => results.Add("complete");
            calibration.CalibrationCancelled += () => results.Add("cancelled");
            Area("Viewpoint", rig.characterRigidBody.position).AddComponent<SimpleLevelLoadTrigger>().levelOrPhotosphere = "summit";
            Engine.RunFor(0.1f);
            Tap(KeyCode.Space);
            RunUntil(() => photosphere.InPhotosphere, 3f);

            Tap(KeyCode.LeftShift);
            Engine.RunFor(0.5f);
            // Opening calibration shows the dialog and hides the back button.
            Assert.True(calibration.calibrationDialogGameObject.activeSelf && !rig.backButtonPad.gameObject.activeSelf);
            Assert.Equal("Numbers_04_00000", calibration.numberImage.texture.name);
            Engine.RunFor(3f);
            // After the intro, the device image switches from the intro clip to the looping clip.
            Assert.True(calibration.deviceLoopImage.enabled && !calibration.deviceIntroImage.enabled);
            Assert.Equal("CompassLoop_512x512_15fps_00000", calibration.deviceLoopImage.texture.name);
            // The listener's accuracy off Android is 2: the threshold of 3 drops to 2 after 30 s and is met.
            RunUntil(() => results.Count > 0, 30f);
            Engine.RunFor(0.5f);
            // Exactly one completion and no cancel are expected, and the dialog closes.
            Assert.Equal(new[] { "complete" }, results);
            Assert.False(calibration.calibrationDialogGameObject.activeSelf);
            Assert.True(rig.backButtonPad.gameObject.activeSelf);
            // After calibration succeeds, the secondary icon shows the touch texture.
            Assert.Same(photosphere.touchTexture, rig.uiManager.secondaryActionIcon.texture);

            // With accuracy forced to 0 the threshold is never met. Within 61 s the reopened
            // dialog must cancel, adding exactly one "cancelled".
            Object.FindObjectOfType<CompassQualityListener>().fakeAccuracy = 0;
            calibration.Show();
            RunUntil(() => results.Count > 1, 61f);
            Assert.Equal(new[] { "complete", "cancelled" }, results);

            Tap(KeyCode.LeftShift);
            // Tapping again swaps the icon to the compass texture.
            Assert.Same(photosphere.compassTexture, rig.uiManager.secondaryActionIcon.texture);
            // On Android without the fine-location permission, the next tap first shows the
            // explanation dialog, then requests the permission, in that order, and hides the
            // secondary button.
            Application.platform = RuntimePlatform.Android;
            PermissionCallbackReceiver.Granted = false;
            Tap(KeyCode.LeftShift);
            Assert.Equal(new[] { "ShowDialog(Permission Explanation)", "RequestPermission(" + PermissionCallbackReceiver.ACCESS_FINE_LOCATION + ")" }, PermissionCallbackReceiver.Requests.GetRange(0, 2));
            Assert.False(rig.secondaryActionButtonPad.gameObject.activeSelf);
        }
        finally
        {
            SystemInfo.supportsGyroscope = false;
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }

    // The globe: a sphere round the origin (off the World layer, which MouseRotateBehavior2d's rays skip) seen by
    // its own camera.
    static GameObject Globe(Vector3 cameraPosition)
    {
        Camera camera = new GameObject("Globe Camera").AddComponent<Camera>();
        // The MainCamera tag lets Camera.main, and so the rotate behaviours and distance checks,
        // find this camera.
        camera.tag = "MainCamera";
        camera.transform.position = cameraPosition;
        // Looking at the origin puts the globe in the centre of the screen.
        camera.transform.LookAt(Vector3.zero);
        GameObject globe = new GameObject("Globe");
        globe.layer = LayerMask.NameToLayer("Globe");
        // A radius of 50 matches the globe radius passed to LLtoXYZ in the tests that place points
        // on it.
        globe.AddComponent<SphereCollider>().radius = 50;
        return globe;
    }

    [Fact]
    public void DraggingSpinsTheGlobe()
    {
        Scenes.FreshPlayer();
        // Script exceptions are rethrown so that an error inside a behaviour fails the test.
        Engine.ThrowScriptExceptions = true;
        new GameObject("Event System").AddComponent<UnityEngine.EventSystems.EventSystem>();
        GameObject globe = Globe(new Vector3(0, 0, -200));
        Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // Both rotate behaviours are checked in turn on the same globe, each starting from the
        // identity rotation.
        foreach (System.Type behaviour in new[] { typeof(MouseRotateBehavior), typeof(MouseRotateBehavior2d) })
        {
            globe.transform.rotation = Quaternion.identity;
            MonoBehaviour rotate = (MonoBehaviour)globe.AddComponent(behaviour);
            Engine.Step();
            // A 40 px drag to the right through the centre of the screen.
            Drag(center, center + new Vector2(40, 0), 10);
            float dragged = Quaternion.Angle(Quaternion.identity, globe.transform.rotation);
            Assert.True(dragged > 1f, behaviour.Name + " turned " + dragged);
            // The forward axis must stay horizontal (its dot with up within 0.01), so the globe
            // has turned about the vertical only.
            Assert.True(Mathf.Abs(Vector3.Dot(globe.transform.forward, Vector3.up)) < 0.01f, behaviour.Name + " turned about the vertical");
            Engine.RunFor(0.5f);
            // Half a second after release the angle must have grown, so the globe keeps spinning
            // after the drag.
            Assert.True(Quaternion.Angle(Quaternion.identity, globe.transform.rotation) > dragged, behaviour.Name + " spins on");
            // Removed, with a frame to let Destroy take effect, so the next behaviour drives the
            // globe alone.
            Object.Destroy(rotate);
            Engine.Step();
        }

        // Held still after a drag, the globe stays where the drag left it.
        globe.AddComponent<MouseRotateBehavior>();
        Engine.Step();
        Input.mousePosition = center;
        Input.Press(KeyCode.Mouse0);
        Engine.Step();
        for (int i = 1; i <= 10; i++)
        {
            // A 40 px drag of 4 px a frame, then the pointer is held at the same spot for half a
            // second before release.
            Input.mousePosition = center + new Vector2(4 * i, 0);
            Engine.Step();
        }
        Quaternion held = globe.transform.rotation;
        Engine.RunFor(0.5f);
        Input.Release(KeyCode.Mouse0);
        // No step runs after the release, so only the held period is measured.
        Assert.True(Quaternion.Angle(held, globe.transform.rotation) < 0.01f, "turned while held still");
    }

    static T Template<T>(Transform prefabs, string name) where T : Component
    {
        GameObject template = new GameObject(name);
        // Templates sit under the inactive Prefabs object, so they never become active in the
        // hierarchy themselves.
        template.transform.SetParent(prefabs, false);
        template.AddComponent<Animator>();
        template.AddComponent<AudioSource>();
        return template.AddComponent<T>();
    }

    [Fact]
    public void PointsOfInterestAndSignpostsShowByDistance()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        // With the rig's camera object inactive, Camera.main can only find an enabled camera,
        // which is the globe camera made next.
        rig.cameraObject.gameObject.SetActive(false);
        Globe(new Vector3(0, 0, -100));
        new GameObject("Globe Wind").AddComponent<GlobeWindManager>();
        Transform labels = new GameObject("Country Labels").transform;
        // A label named after the country. The test expects it to be moved under the flag, leaving
        // this parent empty.
        new GameObject("Nepal").transform.SetParent(labels, false);
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        PinScript pin = Template<PinScript>(prefabs.transform, "Pin");
        pin.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        GlobeFlag flag = Template<GlobeFlag>(prefabs.transform, "Flag");
        Transform pole = new GameObject("Pole").transform;
        pole.SetParent(flag.transform, false);
        for (int i = 0; i < 4; i++) new GameObject("Part " + i).transform.SetParent(pole, false);
        // Only the fourth pole part gets a renderer.
        pole.GetChild(3).gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        GameObject system = new GameObject("Points Of Interest");
        system.SetActive(false);
        PointsOfInterestSystem points = system.AddComponent<PointsOfInterestSystem>();
        // The system is kept inactive while its shared properties and both templates are assigned.
        points.sharedProperties = system.GetComponent<SharedProperties>();
        points.pinTemplate = pin.gameObject;
        points.flagTemplate = flag.gameObject;
        system.SetActive(true);
        Engine.RunFor(1.5f);

        PinScript camp = Object.FindObjectOfType<PinScript>();
        GlobeFlag nepal = Object.FindObjectOfType<GlobeFlag>();
        Assert.Equal("Base Camp", camp.name);
        Assert.Equal("Nepal", nepal.name);
        // The pin and the flag are expected exactly at their latitude and longitude on the
        // radius-50 globe.
        Assert.True(Vector3.Distance(BordersData.LLtoXYZ(28.0f, 86.85f, 50), camp.transform.position) < 0.01f);
        Assert.True(Vector3.Distance(BordersData.LLtoXYZ(28.4f, 84.0f, 50), nepal.transform.position) < 0.01f);
        Assert.Equal("camp", camp.GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal(1, points.successfullFlagCount);
        Assert.True(camp.Show && nepal.Show);
        Assert.Equal(0, labels.childCount);
        // From 100 units away the label under the flag is expected at scale 2.
        Assert.Equal(new Vector3(2, 2, 2), nepal.transform.Find("Nepal").localScale);

        // Moving the camera to 2000 units hides both markers within 1.5 s and shrinks the label to
        // 0.01.
        Camera.main.transform.position = new Vector3(0, 0, -2000);
        Engine.RunFor(1.5f);
        Assert.False(camp.Show || nepal.Show);
        Assert.Equal(new Vector3(0.01f, 0.01f, 0.01f), nepal.transform.Find("Nepal").localScale);

        SignpostBehavior signpost = new GameObject("Signpost").AddComponent<SignpostBehavior>();
        signpost.transform.position = new Vector3(0, 0, 1000);
        // Child 0 is the post and children 1 to 5 are signs. Each sign holds Arm, then Board with
        // a renderer, which is the path the texture assertion follows.
        for (int i = 0; i < 6; i++)
        {
            Transform part = new GameObject(i == 0 ? "Post" : "Sign " + i).transform;
            part.SetParent(signpost.transform, false);
            part.gameObject.AddComponent<Animator>();
            if (i == 0) continue;
            Transform arm = new GameObject("Arm").transform;
            arm.SetParent(part, false);
            GameObject board = new GameObject("Board");
            board.transform.SetParent(arm, false);
            board.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        }
        // The signpost measures against the player's transform.
        signpost.playerTarget = rig.characterTransform;
        Engine.RunFor(0.5f);
        // At 1000 units the signpost stays down. At 500 it raises within 2.5 s and sets "up" on
        // the first sign's Animator.
        Assert.False(signpost.Up);
        signpost.transform.position = new Vector3(0, 0, 500);
        Engine.RunFor(2.5f);
        Assert.True(signpost.Up && signpost.transform.GetChild(1).GetComponent<Animator>().GetBool("up"));
        // The second sign is expected 72 degrees, a fifth of a turn, from identity.
        Assert.Equal(72f, Quaternion.Angle(Quaternion.identity, signpost.transform.GetChild(2).localRotation), 1);
        Assert.Equal("Izu-Peninsula", signpost.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<Renderer>().material.mainTexture.name);
        // Moving it back to 900 drops it within a single frame.
        signpost.transform.position = new Vector3(0, 0, 900);
        Engine.Step();
        Assert.False(signpost.Up || signpost.transform.GetChild(1).GetComponent<Animator>().GetBool("up"));
    }

    [Fact]
    public void TheGlobeMapsTellLandFromWaterAndFadeTheBiomeSounds()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        // 4 x 2 maps: longitude -180..180 across, latitude -90..90 up; the point at longitude 90, latitude 20 reads
        // pixel (3, 1).
        Texture2D water = new Texture2D(4, 2);
        Texture2D desert = new Texture2D(4, 2);
        Texture2D none = new Texture2D(4, 2);
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 2; y++)
            {
                // Only pixel (3, 1) is water (alpha 1). Every pixel's red is 0.5, so red alone
                // does not mark water.
                water.SetPixel(x, y, new Color(0.5f, 0, 0, x == 3 && y == 1 ? 1 : 0));
                // Only pixel (3, 1) is desert (red 1).
                desert.SetPixel(x, y, new Color(x == 3 && y == 1 ? 1 : 0, 0, 0, 1));
                none.SetPixel(x, y, Color.clear);
            }
        // Latitude 20, longitude 90 maps to pixel (3, 1), which is water.
        Vector3 sea = BordersData.LLtoXYZ(20, 90, 100);
        GlobeAreaSurfaceType surface = new GameObject("Surface").AddComponent<GlobeAreaSurfaceType>();
        surface.surfaceTypeMap = water;
        surface.transform.position = sea;
        Engine.Step();
        Assert.True(surface.AreaSurfaceType.Water == 1 && surface.AreaSurfaceType.Land == 0);
        // Latitude -20, longitude -90 gives x = (-90 + 180) / 360 × 4 = 1 and y = (-20 + 90) / 180
        // × 2 ≈ 0.78, so pixel (1, 0), which is land.
        surface.transform.position = BordersData.LLtoXYZ(-20, -90, 100);
        Engine.Step();
        Assert.True(surface.AreaSurfaceType.Land == 1 && surface.AreaSurfaceType.Water == 0);

        GameObject sounds = new GameObject("Globe Sounds");
        GlobeSoundManager manager = sounds.AddComponent<GlobeSoundManager>();
        manager.desertAudioSource = sounds.AddComponent<AudioSource>();
        manager.tropicalAudioSource = sounds.AddComponent<AudioSource>();
        manager.forestAudioSource = sounds.AddComponent<AudioSource>();
        manager.glaciersAudioSource = sounds.AddComponent<AudioSource>();
        // Each loop is 60 s long, so none ends by itself during the test.
        foreach (AudioSource loop in sounds.GetComponents<AudioSource>()) loop.clip = AudioClip.Create("biome", 44100 * 60, 1, 44100, false);
        manager.desertMap = desert;
        manager.tropicalMap = manager.forestMap = manager.glacierMap = none;
        // Kinematic, so physics leaves the player exactly on the placed point.
        rig.characterRigidBody.isKinematic = true;
        rig.characterRigidBody.position = rig.characterTransform.position = sea;
        Engine.RunFor(1f);
        // At the desert pixel the desert loop plays at full volume, and the forest map, which is
        // all clear, plays nothing.
        Assert.True(manager.desertAudioSource.isPlaying && manager.desertAudioSource.volume == 1f);
        Assert.False(manager.forestAudioSource.isPlaying);
        // The opposite point on the globe, latitude -20 and longitude -90, is not desert. A
        // quarter second later the volume is about half, and by three quarters of a second the
        // loop has stopped.
        rig.characterRigidBody.position = rig.characterTransform.position = -sea;
        Engine.RunFor(0.25f);
        Assert.InRange(manager.desertAudioSource.volume, 0.4f, 0.6f);
        Engine.RunFor(0.5f);
        Assert.False(manager.desertAudioSource.isPlaying);
    }

    [Fact]
    public void ALandmarkShrinksThePlayerAndLoadsItsLevel()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        Engine.RegisterScene("landmark", () => new GameObject("Sun").AddComponent<Light>());
        Area("Landmark", rig.characterRigidBody.position).AddComponent<GlobeLandmarkTriggerReciever>().levelToLoad = "landmark";
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);
        // Eased back in over a second: it first swells a little, then shrinks fast.
        Engine.RunFor(0.8f);
        // After 0.8 s the scale is expected between 0.2 and 0.7, before the landmark scene becomes
        // active.
        Assert.InRange(rig.characterTransform.localScale.x, 0.2f, 0.7f);
        RunUntil(() => SceneManager.GetActiveScene().name == "landmark", 5f);
    }

    [Fact]
    public void TheWorldEdgeFadesTowardItsEndAndLoadsTheGlobe()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        Engine.RegisterScene(GameState.GlobeLevel, () => new GameObject("Sun").AddComponent<Light>());
        WorldSpaceCircleTriggerArea edge = new GameObject("World Edge").AddComponent<WorldSpaceCircleTriggerArea>();
        // The fade runs from a radius of 20 to 30. At 25 the player is (25 - 20) / (30 - 20) = 0.5
        // of the way, so the blackout alpha is expected near 0.5.
        edge.beginRadius = 20;
        edge.endRadius = 30;
        Image blackout = Object.FindObjectOfType<Blackout>().GetComponent<Image>();
        // The first second leaves the player inside the begin radius before it is moved.
        Engine.RunFor(1f);
        rig.characterRigidBody.position = new Vector3(0, 0, 25);
        Engine.RunFor(0.1f);
        Assert.True(edge.inTriggerArea && !edge.triggered);
        Assert.InRange(blackout.color.a, 0.4f, 0.6f);
        // At 29 the edge fires within two frames and the globe level is pushed onto the stack.
        rig.characterRigidBody.position = new Vector3(0, 0, 29);
        Engine.Step();
        Engine.Step();
        Assert.True(edge.triggered);
        RunUntil(() => SceneManager.GetActiveScene().name == GameState.GlobeLevel, 5f);
        Assert.Equal(GameState.GlobeLevel, GameState.Instance.levelStack.Peek());
    }

    [Fact]
    public void BordersDataAndLabelPlacementsAreWrittenAndReadBack()
    {
        Scenes.FreshPlayer();
        // One country, with its flag centroid, a farthest point 2 degrees of latitude south of it,
        // and lat and lon bounds.
        string json = "{\"borders\":[{\"name\":\"Nepal\",\"flagName\":\"nepal\",\"flagCentroid\":[28.4,84.0],\"normalizedRadius\":0.25,"
            + "\"radius\":2,\"minLLtoFlag\":[26.4,84.0],\"bound\":[[26.3,30.4],[80.0,88.2]]}]}";
        BordersData data = new BordersData();
        data.FromJSON(SimpleJSON.JSON.Parse(json));
        BordersData.Country nepal = data.countriesByFlagName["nepal"];
        // The first bound pair becomes the latitude range.
        Assert.Equal(new Vector2(26.3f, 30.4f), nepal.boundsLatRange);
        // ToJSON works from flagXYZ, so it is set first on the same radius-50 globe that is passed
        // to ToJSON.
        nepal.flagXYZ = BordersData.LLtoXYZ(nepal.flagLL.x, nepal.flagLL.y, 50);
        Directory.CreateDirectory(Application.dataPath);
        string path = Path.Combine(Application.dataPath, "borders.json");
        // The file is written under Application.dataPath, which is created first, and then parsed
        // back.
        data.ToJSON(path, 50);
        BordersData read = new BordersData();
        read.FromJSON(SimpleJSON.JSON.Parse(File.ReadAllText(path)));
        BordersData.Country back = read.countriesByName["Nepal"];
        Assert.True(Vector2.Distance(new Vector2(28.4f, 84.0f), back.flagLL) < 0.001f);
        Assert.Equal(0.25f, back.normalizedRadius);
        // The far point is moved to the radius (2 world units on a globe of 50) from the flag, toward the old one.
        Assert.Equal(2f, Vector3.Distance(nepal.flagXYZ, BordersData.LLtoXYZ(back.minLLtoFlag.x, back.minLLtoFlag.y, 50)), 2);

        Transform labels = new GameObject("Labels").transform;
        labels.SetParent(new GameObject("Globe Borders").transform, false);
        Transform label = new GameObject("Nepal").transform;
        label.SetParent(labels, false);
        // The label is given a distinct world position, rotation and scale, and the labels sit
        // under Labels under "Globe Borders".
        label.position = new Vector3(1, 2, 3);
        label.rotation = Quaternion.Euler(0, 30, 0);
        label.localScale = new Vector3(2, 2, 2);
        BordersEditor editor = new GameObject("Borders Editor").AddComponent<BordersEditor>();
        // The save directory is created first.
        Directory.CreateDirectory(Application.dataPath + "/Levels/Globe/Borders");
        editor.SaveLabels();
        // The label is reset so that loading must restore all three values.
        label.position = Vector3.zero;
        label.rotation = Quaternion.identity;
        label.localScale = Vector3.one;
        editor.LoadLabels();
        Assert.Equal(new Vector3(1, 2, 3), label.position);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 30, 0), label.rotation) < 0.01f);
        Assert.Equal(new Vector3(2, 2, 2), label.localScale);
    }

    [Fact]
    public void APC2PinPopsUpLoopsGoesDownAndPopsUpAgain()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        rig.cameraObject.gameObject.SetActive(false);
        Globe(new Vector3(0, 0, -100));
        Camera camera = Camera.main;
        // A pin 100 units from the globe camera, and a second one 1000 units away.
        PC2Behavior pin = PC2Object<PC2Behavior>("flag_02", Vector3.zero);
        pin.sharedProperties = new GameObject("Shared").AddComponent<SharedProperties>();
        pin.gameObject.SetActive(true);
        PC2Behavior far = PC2Object<PC2Behavior>("flag_02", new Vector3(0, 0, 1000));
        far.gameObject.SetActive(true);
        Engine.Step();
        // The first frame applies frame 57.
        Assert.Equal(57f, Frame(pin));
        // The popup runs frames 57 to 145 at 24 frames a second times 1.5.
        Engine.RunFor(1f);
        // One second at 24 × 1.5 = 36 frames a second reaches about 57 + 36 = 93.
        Assert.InRange(Frame(pin), 57 + 36 - 1, 57 + 36 + 1);
        Engine.RunFor(2f);
        // Past 145 the pin stays within 145 to 192, both after three seconds and after six.
        Assert.InRange(Frame(pin), 145, 192);
        Engine.RunFor(3f);
        Assert.InRange(Frame(pin), 145, 192);
        // The pin beyond hideDistance from the start has popped up and gone down.
        Assert.Equal(240f, Frame(far));
        Assert.False(far.visible);
        camera.transform.position = new Vector3(0, 0, -2000);
        Engine.RunFor(3f);
        // Moving the camera away sends the near pin to frame 240, hides it and disables its
        // renderer.
        Assert.Equal(240f, Frame(pin));
        Assert.False(pin.visible);
        Assert.False(pin.GetComponent<Renderer>().enabled);
        camera.transform.position = new Vector3(0, 0, -100);
        Engine.Step();
        // Moving the camera back restarts the popup at frame 57 or 58 within one frame and shows
        // the pin again.
        Assert.InRange(Frame(pin), 57, 58);
        Assert.True(pin.visible);
        Assert.True(pin.GetComponent<Renderer>().enabled);
    }
}
