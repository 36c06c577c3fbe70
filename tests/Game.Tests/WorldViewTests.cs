// Jobs 16, 17, 24, 25 and 26: photospheres, compass calibration, the globe, borders data and PC2 vertex animation,
// each run on the everest scene started from the boot scene, with the pieces the job needs composed here.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class WorldViewTests
{
    static PhysicalCharacterCameraRigController StartEverest()
    {
        Scenes.FreshPlayer();
        Engine.ThrowScriptExceptions = true;
        SceneManager.Load(Scenes.Boot);
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != GameState.EverestLevel; i++) Engine.Step();
        Assert.Equal(GameState.EverestLevel, SceneManager.GetActiveScene().name);
        Engine.RunFor(0.5f);
        return PhysicalCharacterCameraRigController.Instance;
    }

    static void RunUntil(System.Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) Engine.Step();
        Assert.True(done(), "timed out");
    }

    // An action area round the player whose receivers the action button triggers.
    static GameObject Area(string name, Vector3 position)
    {
        GameObject area = new GameObject(name);
        area.transform.position = position;
        BoxCollider box = area.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4, 4, 4);
        area.AddComponent<ActionAreaTrigger>();
        return area;
    }

    static List<Vector3> LockOns()
    {
        List<Vector3> targets = new List<Vector3>();
        CustomEvents.LockOn += (source, target) => targets.Add(target.Position);
        return targets;
    }

    static CompassCalibrationController ComposeCalibration(Transform canvas)
    {
        new GameObject("Compass Quality Listener").AddComponent<CompassQualityListener>();
        GameObject holder = new GameObject("Compass Calibration");
        holder.SetActive(false);
        CompassCalibrationController calibration = holder.AddComponent<CompassCalibrationController>();
        GameObject dialog = Scenes.UiObject<RectTransform>("Compass Dialog", canvas, new Vector2(640, 360), new Vector2(600, 600)).gameObject;
        calibration.calibrationDialogGameObject = dialog;
        calibration.numberImage = Scenes.UiObject<RawImage>("Numbers", dialog.transform, new Vector2(640, 500), new Vector2(200, 100));
        calibration.deviceIntroImage = Scenes.UiObject<RawImage>("Device Intro", dialog.transform, new Vector2(640, 360), new Vector2(300, 300));
        calibration.deviceLoopImage = Scenes.UiObject<RawImage>("Device Loop", dialog.transform, new Vector2(640, 360), new Vector2(300, 300));
        calibration.backgroundImage = Scenes.UiObject<Image>("Background", dialog.transform, new Vector2(640, 360), new Vector2(600, 600));
        calibration.text = Scenes.UiObject<Text>("Text", dialog.transform, new Vector2(640, 160), new Vector2(400, 60));
        calibration.debugText = Scenes.UiObject<Text>("Debug Text", dialog.transform, new Vector2(640, 100), new Vector2(400, 60));
        calibration.cancelImage = Scenes.UiObject<Image>("Cancel", dialog.transform, new Vector2(900, 600), new Vector2(60, 60));
        dialog.SetActive(false);
        holder.SetActive(true);
        return calibration;
    }

    // The photosphere rig of the everest scene: a sphere with its camera and light under the controller, which
    // borrows the rig's buttons, camera, blackout and UI.
    static PhotosphereController ComposePhotosphere(PhysicalCharacterCameraRigController rig)
    {
        Transform canvas = rig.uiManager.transform;
        GameObject root = new GameObject("Photosphere");
        root.SetActive(false);
        PhotosphereController photosphere = root.AddComponent<PhotosphereController>();
        photosphere.photosphereCamera = new GameObject("Photosphere Camera").AddComponent<Camera>();
        photosphere.photosphereCamera.transform.SetParent(root.transform, false);
        photosphere.photosphereCamera.gameObject.SetActive(false);
        GameObject sphere = new GameObject("Sphere");
        sphere.transform.SetParent(root.transform, false);
        photosphere.photosphereRenderer = sphere.AddComponent<MeshRenderer>();
        photosphere.photosphereRenderer.sharedMaterial = new Material((Shader)null);
        photosphere.photosphereLight = new GameObject("Photosphere Light").AddComponent<Light>();
        photosphere.photosphereLight.enabled = false;
        photosphere.sceneLight = GameObject.Find("Sun").GetComponent<Light>();
        photosphere.sceneCamera = rig.cameraObject;
        photosphere.audioSource = root.AddComponent<AudioSource>();
        photosphere.attributionText = Scenes.UiObject<Text>("Attribution Text", canvas, new Vector2(640, 20), new Vector2(600, 30));
        photosphere.pointerManager = new GameObject("Pointer Manager");
        photosphere.blackout = Object.FindObjectOfType<Blackout>();
        photosphere.actionButton = (RectTransform)rig.actionButtonPad.transform;
        photosphere.dPad = (RectTransform)rig.dpadJoystick.transform;
        photosphere.minimap = Scenes.UiObject<RectTransform>("Minimap", canvas, new Vector2(1180, 620), new Vector2(200, 200));
        photosphere.backButtonObj = rig.backButtonPad.gameObject;
        photosphere.secondaryButtonObj = rig.secondaryActionButtonPad.gameObject;
        photosphere.uiManager = rig.uiManager;
        photosphere.secondaryActionIcon = rig.uiManager.secondaryActionIcon;
        photosphere.compassTexture = new Texture2D(2, 2);
        photosphere.touchTexture = new Texture2D(2, 2);
        photosphere.player = rig.characterObject;
        photosphere.playerRigidbody = rig.characterRigidBody;
        photosphere.compassCalibrationController = ComposeCalibration(canvas);
        root.SetActive(true);
        return photosphere;
    }

    // The "photosphere" level: a sphere that shows the photosphere GameState names, with its credit line.
    static PhotosphereSelector RegisterPhotosphereLevel()
    {
        PhotosphereSelector[] selector = new PhotosphereSelector[1];
        Engine.RegisterScene(GameState.PhotosphereLevel, () =>
        {
            Scenes.UiObject<Text>("Attribution Text", null, new Vector2(640, 20), new Vector2(600, 30));
            GameObject sphere = new GameObject("Sphere");
            sphere.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            selector[0] = sphere.AddComponent<PhotosphereSelector>();
        });
        return selector[0] = null;
    }

    static PhotosphereSelector LoadedSelector()
    {
        RunUntil(() => SceneManager.GetActiveScene().name == GameState.PhotosphereLevel, 5f);
        Engine.Step();
        return Object.FindObjectOfType<PhotosphereSelector>();
    }

    // A one-point mesh whose PC2 and vertex map ship in Resources/PC2 (the point's x is the frame number).
    static T PC2Object<T>(string pc2Name, Vector3 position) where T : Component
    {
        GameObject go = new GameObject(pc2Name);
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<MeshFilter>().mesh = new Mesh { name = pc2Name, vertices = new Vector3[1] };
        go.AddComponent<MeshRenderer>();
        T component = go.AddComponent<T>();
        return component;
    }

    static float Frame(Component pc2)
    {
        return pc2.GetComponent<MeshFilter>().mesh.vertices[0].x;
    }

    static void Drag(Vector2 from, Vector2 to, int frames)
    {
        Input.mousePosition = from;
        Input.Press(KeyCode.Mouse0);
        Engine.Step();
        for (int i = 1; i <= frames; i++)
        {
            Input.mousePosition = Vector2.Lerp(from, to, i / (float)frames);
            Engine.Step();
        }
        Input.Release(KeyCode.Mouse0);
        Engine.Step();
    }

    static void Tap(KeyCode key)
    {
        Input.Press(key);
        Engine.RunFor(0.1f);
        Input.Release(key);
    }

    [Fact]
    public void ALevelLoadTriggerEntersThePhotosphereWhereDragLooksAroundAndBackRestoresTheScene()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        PhotosphereController photosphere = ComposePhotosphere(rig);
        Transform playerParent = rig.characterObject.transform.parent;
        Vector3 position = rig.characterRigidBody.position;
        SimpleLevelLoadTrigger trigger = Area("Viewpoint", position).AddComponent<SimpleLevelLoadTrigger>();
        trigger.levelOrPhotosphere = "summit";
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);

        RunUntil(() => photosphere.InPhotosphere, 3f);
        Assert.Equal("summit", photosphere.photosphereRenderer.material.mainTexture.name);
        Assert.Equal("Summit panorama, by a climber", photosphere.attributionText.text);
        Assert.True(photosphere.photosphereCamera.gameObject.activeSelf && !rig.cameraObject.gameObject.activeSelf);
        Assert.Same(photosphere.photosphereCamera.transform, rig.characterObject.transform.parent);

        Drag(new Vector2(600, 300), new Vector2(700, 300), 10);
        Assert.True(Mathf.Abs(photosphere.yRotate) > 5f, "turned " + photosphere.yRotate);
        Drag(new Vector2(600, 100), new Vector2(600, 700), 10);
        Assert.Equal(45f, photosphere.xRotate, 3);

        Tap(KeyCode.Backspace);
        RunUntil(() => !photosphere.Transitioning, 3f);
        Assert.False(photosphere.InPhotosphere);
        Assert.True(rig.cameraObject.gameObject.activeSelf && !photosphere.photosphereCamera.gameObject.activeSelf);
        Assert.Same(playerParent, rig.characterObject.transform.parent);
        Assert.True(Vector3.Distance(position, rig.characterRigidBody.position) < 0.1f);
        Assert.Null(photosphere.photosphereRenderer.material.mainTexture);
        Assert.Equal("", photosphere.attributionText.text);
    }

    [Fact]
    public void BinocularsAndABuildingEntryAlsoEnterThePhotosphere()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        PhotosphereController photosphere = ComposePhotosphere(rig);
        Binoculars binoculars = Area("Binoculars", rig.characterRigidBody.position).AddComponent<Binoculars>();
        binoculars.photosphere = "summit";
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);
        RunUntil(() => photosphere.InPhotosphere, 3f);
        Assert.Equal("summit", photosphere.photosphereRenderer.material.mainTexture.name);
        Assert.True(GameState.Instance.loadRequestWasFromBinoculars);
        Tap(KeyCode.Backspace);
        RunUntil(() => !photosphere.Transitioning, 3f);

        BuildingEnterHandler building = Area("Hut", rig.characterRigidBody.position).AddComponent<BuildingEnterHandler>();
        building.photosphereToLoad = "summit";
        building.endTransform = new GameObject("Hut Door").transform;
        building.endTransform.position = rig.characterRigidBody.position + new Vector3(0, 0, 3);
        building.lockOnTransform = building.transform;
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);
        RunUntil(() => photosphere.InPhotosphere, 3f);
        Assert.Equal("Summit panorama, by a climber", photosphere.attributionText.text);
        Assert.True(rig.characterTransform.localScale.x < 0.5f, "shrunk to " + rig.characterTransform.localScale.x);
        Tap(KeyCode.Backspace);
        RunUntil(() => !photosphere.Transitioning, 3f);
        Assert.Equal(Vector3.one, rig.characterTransform.localScale);
        Assert.True(rig.characterRigidBody.useGravity);
    }

    [Fact]
    public void APhotosphereTriggerLocksOnJumpsIntoTheTubeAndLoadsThePhotosphereLevel()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        RegisterPhotosphereLevel();
        rig.gameObject.AddComponent<TargetedJumpHandler>();
        List<Vector3> lockOns = LockOns();
        // The physical rig drives no jump of its own for a targeted jump: its air time runs here.
        List<JumpTarget> jumps = new List<JumpTarget>();
        CustomEvents.TargetedJumpBegin += (source, target) => { jumps.Add(target); rig.StartCoroutine(TargetedJump(source, target)); };
        PhotosphereTrigger trigger = PC2Object<PhotosphereTrigger>("tube", rig.characterRigidBody.position + new Vector3(0, 0, 2));
        trigger.photosphereToLoad = "summit";
        trigger.jumpStart = new GameObject("Jump Start").transform;
        trigger.jumpStart.SetParent(trigger.transform, false);
        trigger.jumpStart.localPosition = new Vector3(0, 0, -1);
        trigger.jumpTarget = new GameObject("Jump Target").transform;
        trigger.jumpTarget.SetParent(trigger.transform, false);
        trigger.gameObject.SetActive(true);
        trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        trigger.gameObject.AddComponent<ActionAreaTrigger>();
        trigger.transform.localScale = new Vector3(4, 4, 4);
        Engine.RunFor(0.1f);
        Tap(KeyCode.Space);

        Assert.True(Vector3.Distance(trigger.jumpStart.position, lockOns[0]) < 0.01f);
        RunUntil(() => jumps.Count > 0, 10f);
        Assert.True(Vector3.Distance(trigger.jumpStart.position, rig.characterRigidBody.position) < 0.5f);
        Engine.RunFor(0.1f);
        Assert.False(rig.InputState.DPadInput.Enabled);
        RunUntil(() => Frame(trigger) > 1, 2f);
        PhotosphereSelector selector = LoadedSelector();
        Assert.Equal("summit", selector.GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal("Summit panorama, by a climber", selector.attributionText.text);
        Assert.Equal(GameState.PhotosphereLevel, GameState.Instance.levelStack.Peek());
    }

    static System.Collections.IEnumerator TargetedJump(GameObject source, JumpTarget target)
    {
        JumpDetails jump = new JumpDetails(target.targetPosition);
        jump.source = source;
        while (!jump.Update(Time.time)) yield return null;
        CustomEvents.FireJumpEnd(source, jump);
    }

    [Fact]
    public void TheTubeAnimationLoadsThePhotosphereLevelOnceItsClipHasPlayed()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        RegisterPhotosphereLevel();
        GameState.Instance.photosphereToLoad = "summit";
        int requests = 0;
        CustomEvents.LevelLoadRequest += (level, push, skipFade, start) => requests++;
        TubeAnimation tube = PC2Object<TubeAnimation>("tube", Vector3.zero);
        tube.gameObject.SetActive(true);
        Engine.RunFor(1f);
        Assert.InRange(Frame(tube), 22, 25);
        Assert.Equal(0, requests);
        PhotosphereSelector selector = LoadedSelector();
        Assert.Equal(1, requests);
        Assert.Equal("summit", selector.GetComponent<Renderer>().material.mainTexture.name);
        Assert.Equal(2, GameState.Instance.levelStack.Count);
    }
}
