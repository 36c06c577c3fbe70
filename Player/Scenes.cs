// The host's part of scene loading: the scenes the game needs, composed in code (Unity would load them from scene
// files), and a fresh player for each run. Shared by the Player and the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public const string Boot = "start";

    // Starts a fresh player, as a new run of the game does: no objects, clock at zero, the game's statics as loaded,
    // PlayerPrefs in a new folder, and the scenes registered.
    public static void FreshPlayer()
    {
        Engine.Reset();
        ResetStatics(typeof(GameState).Assembly);
        ResetStatics(typeof(SimpleJSON.JSON).Assembly);
        string dir = Path.Combine(Path.GetTempPath(), "game-player-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = Path.Combine(dir, "persistent");
        Application.dataPath = Path.Combine(dir, "data");
        Engine.RegisterScene(Boot, BuildBoot);
        Engine.RegisterScene(GameState.LoadingLevel, BuildLoading);
        Engine.RegisterScene(GameState.EverestLevel, BuildEverest);
    }

    // Unity reloads the scripts' statics when play starts: set them back to their initial values.
    static void ResetStatics(Assembly assembly)
    {
        foreach (Type t in assembly.GetTypes())
        {
            if (t.ContainsGenericParameters) continue;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            if (t.TypeInitializer != null) RunTypeInitializer(t.TypeInitializer);
        }
    }

    // The runtime runs a type initializer once: TypeInitializer.Invoke does nothing afterwards, a call from IL runs it again.
    static void RunTypeInitializer(ConstructorInfo initializer)
    {
        System.Reflection.Emit.DynamicMethod call = new System.Reflection.Emit.DynamicMethod("Rerun", null, Type.EmptyTypes, initializer.Module, true);
        System.Reflection.Emit.ILGenerator il = call.GetILGenerator();
        il.Emit(System.Reflection.Emit.OpCodes.Call, initializer);
        il.Emit(System.Reflection.Emit.OpCodes.Ret);
        call.Invoke(null, null);
    }

    // The boot scene: the loading screen that starts the game, and the persistent game state.
    static void BuildBoot()
    {
        new GameObject("Game State").AddComponent<GameState>();
        GameObject start = new GameObject("Start Scene Controller");
        StartSceneController controller = start.AddComponent<StartSceneController>();
        controller.progressText = UiObject<UnityEngine.UI.Text>("Progress Text", null, new Vector2(640, 40), new Vector2(300, 40));
    }

    // The light scene every level change passes through.
    static void BuildLoading()
    {
        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        LoaderController loader = canvas.AddComponent<LoaderController>();
        loader.image = UiObject<UnityEngine.UI.Image>("Loading Image", canvas.transform, new Vector2(640, 360), new Vector2(1280, 720));
        loader.textures = new Texture2D[] { new Texture2D(2, 2) };
        new GameObject("Sun").AddComponent<Light>();
    }

    static void BuildEverest()
    {
        new GameObject("Sun").AddComponent<Light>();
        Ground("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        ComposeRig(new Vector3(0, 0, 0));
    }

    // A static box collider on the World layer for the player to stand on.
    public static GameObject Ground(string name, Vector3 center, Vector3 size)
    {
        GameObject ground = new GameObject(name);
        ground.layer = LayerMask.NameToLayer("World");
        ground.transform.position = center;
        ground.AddComponent<BoxCollider>().size = size;
        return ground;
    }

    public static T UiObject<T>(string name, Transform parent, Vector2 screenCenter, Vector2 size) where T : Component
    {
        GameObject go = new GameObject(name);
        RectTransform rect = go.AddComponent<RectTransform>();
        if (parent != null) rect.SetParent(parent, false);
        rect.position = new Vector3(screenCenter.x, screenCenter.y, 0);
        rect.sizeDelta = size;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        Transform t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        return t;
    }

    static ButtonPad Pad(string name, Transform canvas, Vector2 screenCenter, KeyCode key)
    {
        ButtonPad pad = UiObject<ButtonPad>(name, canvas, screenCenter, new Vector2(120, 120));
        pad.boundsRectTransform = (RectTransform)pad.transform;
        pad.key = key;
        return pad;
    }

    static AnimationCurve Linear()
    {
        return AnimationCurve.Linear(0, 0, 1, 1);
    }

    // The player rig as the everest scene holds it: the rig controller with its transforms, the character's
    // rigidbody, capsule and animator, the follow camera, the surface type providers, the default move handler,
    // the on-screen controls (which also read the keyboard: arrows/WASD, Space for action, LeftShift for the
    // secondary action, Backspace for back), the look-around and tap background, the global interfaces and the blackout.
    public static PhysicalCharacterCameraRigController ComposeRig(Vector3 position)
    {
        GameObject globals = new GameObject("Global Interfaces");
        globals.AddComponent<GlobalInterfaces>();

        GameObject rigObject = new GameObject("Player Rig");
        rigObject.SetActive(false);
        PhysicalCharacterCameraRigController rig = rigObject.AddComponent<PhysicalCharacterCameraRigController>();
        Transform root = rigObject.transform;

        Transform target = Child("Target", root, position);
        target.gameObject.AddComponent<TerrainSurfaceTypeProvider>();
        rig.targetTransform = target;

        GameObject body = new GameObject("Character");
        body.tag = "Player";
        body.layer = LayerMask.NameToLayer("Player");
        body.transform.SetParent(root, false);
        body.transform.position = position;
        Rigidbody rigidbody = body.AddComponent<Rigidbody>();
        rigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        // The mass that the impulse handlers' values are sized for (the ice skate's jump impulse 320 gives its maxJumpSpeed 9).
        rigidbody.mass = 35;
        CapsuleCollider capsule = body.AddComponent<CapsuleCollider>();
        capsule.radius = 0.5f;
        capsule.height = 2f;
        capsule.center = Vector3.up;
        body.AddComponent<MeshRenderer>();
        rig.characterRigidBody = rigidbody;
        rig.characterCapsuleCollider = capsule;
        rig.characterTransform = body.transform;

        Transform collisionOffset = Child("Collision Offset", body.transform, Vector3.zero);
        Transform height = Child("Height", collisionOffset, Vector3.zero);
        GameObject model = new GameObject("Yeti");
        model.transform.SetParent(height, false);
        rig.characterAnimator = model.AddComponent<Animator>();
        model.AddComponent<YetiAnimationEventsHandler>();
        rig.characterObject = model;
        rig.characterCollisionOffset = collisionOffset;
        rig.characterHeightTransform = height;
        rig.characterVisibleTargetTransform = Child("Visible Target", model.transform, new Vector3(0, 1, 0));
        // The blob shadow under the character, which a sled ride hands to the sled.
        Child("Shadow", model.transform, new Vector3(0, 2, 0)).gameObject.AddComponent<Projector>();

        Transform surface = Child("Surface", root, position);
        surface.gameObject.AddComponent<TerrainSurfaceTypeProvider>();
        rig.characterSurfaceTransform = surface;
        rig.characterSurfaceOffsetTransform = Child("Surface Offset", surface, Vector3.zero);

        rig.defaultLookAtTransform = Child("Default Look At", target, Vector3.up * 9f);
        rig.lookAtTransform = Child("Look At", rig.defaultLookAtTransform, Vector3.zero);
        rig.cameraDefaultTransform = Child("Camera Default", target, new Vector3(0, 10, -10));
        rig.cameraOffsetTransform = Child("Camera Offset", rig.cameraDefaultTransform, Vector3.zero);
        MySmoothLookAt smoothLookAt = rig.cameraOffsetTransform.gameObject.AddComponent<MySmoothLookAt>();
        smoothLookAt.target = rig.lookAtTransform;
        smoothLookAt.updateMode = UpdateMode.Manual;
        rig.cameraGoalTransform = Child("Camera Goal", target, new Vector3(0, 10, -10));

        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = position + new Vector3(0, 10, -10);
        rig.cameraObject = cameraObject.AddComponent<Camera>();

        CharacterDefaultMoveHandler move = body.AddComponent<CharacterDefaultMoveHandler>();
        move.raycastLayerMask = Utils.worldRayCastMask | Utils.envObjectsRayCastMask;
        move.xFalloff = Linear();
        move.yFalloff = AnimationCurve.Linear(0, 1, 1, 1);
        move.xPostPowerRamp = Linear();
        move.yPostPowerRamp = Linear();
        move.jumpAudioSource = body.AddComponent<AudioSource>();
        rig.characterDefaultMoveHandler = move;
        root.gameObject.AddComponent<CameraMoveHandler>();
        // A targeted jump (into a photosphere tube): the jump handler lifts the character through the height stack
        // over the jump's air time, while the targeted jump handler holds the input until it lands.
        root.gameObject.AddComponent<JumpActionHandler>();
        root.gameObject.AddComponent<TargetedJumpHandler>();

        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        new GameObject("Event System").AddComponent<UnityEngine.EventSystems.EventSystem>();
        PointerManager pointers = UiObject<PointerManager>("Pointer Background", canvas.transform, new Vector2(640, 360), new Vector2(1280, 720));
        LookAroundInputHandler look = pointers.gameObject.AddComponent<LookAroundInputHandler>();
        UiObject<TapManager>("Tap Manager", pointers.transform, new Vector2(640, 360), new Vector2(1280, 720)).layerMask = Utils.tapableRayCastMask;
        rig.lookAroundDragHandler = look;

        DPadJoystick dpad = UiObject<DPadJoystick>("DPad", canvas.transform, new Vector2(120, 120), new Vector2(200, 200));
        rig.dpadJoystick = dpad;
        rig.actionButtonPad = Pad("Action Button", canvas.transform, new Vector2(1180, 100), KeyCode.Space);
        rig.secondaryActionButtonPad = Pad("Secondary Action Button", canvas.transform, new Vector2(1180, 260), KeyCode.LeftShift);
        rig.backButtonPad = Pad("Back Button", canvas.transform, new Vector2(100, 640), KeyCode.Backspace);

        UIControlsManager ui = canvas.AddComponent<UIControlsManager>();
        ui.dpadBackground = UiObject<UnityEngine.UI.RawImage>("DPad Background", dpad.transform, new Vector2(120, 120), new Vector2(200, 200));
        ui.dpadIcon = UiObject<UnityEngine.UI.RawImage>("DPad Icon", dpad.transform, new Vector2(120, 120), new Vector2(80, 80));
        dpad.iconRectTransform = (RectTransform)ui.dpadIcon.transform;
        ui.actionBackground = UiObject<UnityEngine.UI.RawImage>("Action Background", rig.actionButtonPad.transform, new Vector2(1180, 100), new Vector2(120, 120));
        ui.actionIcon = UiObject<UnityEngine.UI.RawImage>("Action Icon", rig.actionButtonPad.transform, new Vector2(1180, 100), new Vector2(80, 80));
        ui.actionIcon.gameObject.AddComponent<Animator>();
        ui.secondaryActionBackground = UiObject<UnityEngine.UI.RawImage>("Secondary Background", rig.secondaryActionButtonPad.transform, new Vector2(1180, 260), new Vector2(120, 120));
        ui.secondaryActionIcon = UiObject<UnityEngine.UI.RawImage>("Secondary Icon", rig.secondaryActionButtonPad.transform, new Vector2(1180, 260), new Vector2(80, 80));
        ui.backBackground = UiObject<UnityEngine.UI.RawImage>("Back Background", rig.backButtonPad.transform, new Vector2(100, 640), new Vector2(120, 120));
        ui.backIcon = UiObject<UnityEngine.UI.RawImage>("Back Icon", rig.backButtonPad.transform, new Vector2(100, 640), new Vector2(80, 80));
        ui.defaultActionTexture = new Texture2D(2, 2);
        ui.jumpTexture = new Texture2D(2, 2);
        ui.actionButtonPad = rig.actionButtonPad;
        // The pads show and hide through their animators.
        ui.dpadButtonEnableDisableAnimator = dpad.gameObject.AddComponent<Animator>();
        ui.actionButtonEnableDisableAnimator = rig.actionButtonPad.gameObject.AddComponent<Animator>();
        ui.secondaryActionEnableDisableAnimator = rig.secondaryActionButtonPad.gameObject.AddComponent<Animator>();
        ui.dPadJoystick = dpad;

        GameObject menu = UiObject<RectTransform>("Hamburger Menu Panel", canvas.transform, new Vector2(200, 360), new Vector2(400, 720)).gameObject;
        // The menu's drag handler scrolls the panel's list and slides the panel; the buttons' onClick calls are
        // scene data (the quit button opens the confirmation, whose yes button quits and no button resumes).
        ui.hamburgerMenuPointerHandler = menu.AddComponent<HamburgerMenuPointerHandler>();
        ui.hamburgerMenuPointerHandler.scrollbar = UiObject<UnityEngine.UI.Scrollbar>("Scrollbar", menu.transform, new Vector2(390, 360), new Vector2(20, 720));
        ui.hamburgerMenuPointerHandler.scrollRect = menu.AddComponent<UnityEngine.UI.ScrollRect>();
        ui.hamburgerMenuPointerHandler.uiControlsManager = ui;
        UiObject<UnityEngine.UI.Button>("Quit Button", menu.transform, new Vector2(200, 100), new Vector2(300, 60)).onClick.AddListener(delegate { ui.SendMessage("ShowQuitConfirmationPanel"); });
        ui.hamburgerMenuPanel = menu;
        ui.hamburgerMenuBackground = UiObject<UnityEngine.UI.Image>("Hamburger Menu Background", canvas.transform, new Vector2(640, 360), new Vector2(1280, 720)).gameObject;
        ui.hamburgerMenuBackground.AddComponent<HamburgerMenuBackgroundHandler>().uiControlsManager = ui;
        ui.hamburgerMenuButton = UiObject<UnityEngine.UI.Button>("Hamburger Menu Button", canvas.transform, new Vector2(40, 680), new Vector2(60, 60));
        ui.hamburgerMenuButton.onClick.AddListener(ui.ShowHamburgerMenu);
        ui.quitConfirmationPanel = UiObject<RectTransform>("Quit Confirmation Panel", canvas.transform, new Vector2(640, 360), new Vector2(400, 200)).gameObject;
        ui.quitConfirmationPanel.AddComponent<HideConfirmationBackgroundHandler>().uiControlsManager = ui;
        UiObject<UnityEngine.UI.Button>("Quit Yes Button", ui.quitConfirmationPanel.transform, new Vector2(560, 320), new Vector2(120, 60)).onClick.AddListener(ui.QuitApp);
        UiObject<UnityEngine.UI.Button>("Quit No Button", ui.quitConfirmationPanel.transform, new Vector2(720, 320), new Vector2(120, 60)).onClick.AddListener(ui.HideQuitConfirmationPanel);
        ui.screenshotObj = new GameObject("Screenshot");
        ui.dpadButtonTutorialArrow = UiObject<UnityEngine.UI.RawImage>("DPad Tutorial Arrow", canvas.transform, new Vector2(120, 260), new Vector2(60, 60)).gameObject.AddComponent<TutorialArrow>();
        ui.actionButtonTutorialArrow = UiObject<UnityEngine.UI.RawImage>("Action Tutorial Arrow", canvas.transform, new Vector2(1180, 200), new Vector2(60, 60)).gameObject.AddComponent<TutorialArrow>();
        ui.dpadButtonTutorialArrow.gameObject.SetActive(false);
        ui.actionButtonTutorialArrow.gameObject.SetActive(false);
        rig.uiManager = ui;

        UiObject<Blackout>("Blackout", canvas.transform, new Vector2(640, 360), new Vector2(1280, 720));

        // Walk to a target: the listener hands each lock-on to the nav handler (its own object, which it hides
        // between lock-ons), planning round the obstacles the navigation world finds at its start.
        CharacterLockonListener lockon = root.gameObject.AddComponent<CharacterLockonListener>();
        lockon.navHandler = Child("Lock On Nav Handler", root, Vector3.zero).gameObject.AddComponent<CharacterLockOnNavHandler>();
        lockon.navHandler.navWorld = new GameObject("Navigation World").AddComponent<NavigationWorld>();
        lockon.navHandler.raycastLayerMask = move.raycastLayerMask;

        rigObject.SetActive(true);
        return rig;
    }
}
