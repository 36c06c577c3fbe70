// Tests of the world's jobs (analytics, animals, sky, water, placement, minimap, menu, intro video) on the
// stand-in loop, in the everest scene with the pieces each job needs composed here.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
    // The boot scene loads "everest" (through "loading"), where the rig stands at the origin.
    static PhysicalCharacterCameraRigController Everest()
    {
        // Seeding Unity's random generator with 7 after the level starts makes each test's random
        // choices the same from run to run.
        PhysicalCharacterCameraRigController rig = GameStart.StartEverest();
        UnityEngine.Random.InitState(7);
        return rig;
    }

    static void Near(Color expected, Color actual)
    {
        // Sums the absolute red, green and blue differences, ignoring alpha, and requires the
        // total to be under 0.01.
        Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) < 0.01f, expected + " != " + actual);
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Step();
    }

    static T Put<T>(string name, Vector3 position, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        // SetParent with false keeps the local values, and the world position is set afterwards,
        // so the object lands at the given world position under any parent.
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        // Reuses a component of type T that the new object already has (Transform always exists)
        // and adds one only otherwise.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static Texture2D Map(int width, int height, Color color)
    {
        Texture2D map = new Texture2D(width, height);
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++) map.SetPixel(x, y, color);
        return map;
    }

    static Animator WithClip(GameObject go, string clip, float length)
    {
        Animator animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
        animator.clips.Add(new AnimationClip(clip, length));
        return animator;
    }

    static void Tap(Component target)
    {
        // Down and up at the same point make a tap with no drag.
        EventSystem.PointerDown(target.gameObject, 0, new Vector2(640, 360));
        EventSystem.PointerUp(target.gameObject, 0, new Vector2(640, 360));
    }

    static float Flat(Vector3 a, Vector3 b)
    {
        // a and b are struct copies, so zeroing their heights leaves the callers' vectors alone.
        // The result is the distance in the ground plane.
        a.y = b.y = 0;
        return Vector3.Distance(a, b);
    }

    [Fact]
    public void AnalyticsReportTheScreenTheMenuEventsAndTheSessionEnd()
    {
        PhysicalCharacterCameraRigController rig = Everest();
        new GameObject("Analytics", typeof(GoogleAnalyticsV4), typeof(LevelTracking), typeof(EventTracker), typeof(PauseTracking));
        // After two frames the only hit is the screen log for everest.
        Frames(2);
        Assert.Equal(new[] { "LogScreen(everest)" }, GoogleAnalyticsV4.Hits);

        EventSystem.Click(rig.uiManager.hamburgerMenuButton.gameObject);
        // The menu-open event is logged at the click itself, before any frame runs.
        Assert.Contains("LogEvent(ui, menu, menu-open, 0)", GoogleAnalyticsV4.Hits);
        // 200 frames let the menu finish opening before its buttons are clicked.
        Frames(200);
        EventSystem.Click(rig.uiManager.hamburgerMenuPanel.transform.Find("Quit Button").gameObject);
        EventSystem.Click(rig.uiManager.quitConfirmationPanel.transform.Find("Quit Yes Button").gameObject);
        // Skipping the screen log and the menu-open event leaves exactly the quit event followed
        // by the session end.
        Assert.Equal(new[] { "LogEvent(ui, menu, menu-quit, 0)", "StopSession()" }, GoogleAnalyticsV4.Hits.Skip(2));
        Assert.True(Engine.quitRequested);
    }

    static T Animal<T>(string name, Vector3 position) where T : FrontBackMoverBase
    {
        // Each animal gets an AudioSource, the mover type and an Animator, all on one object.
        T animal = Put<AudioSource>(name, position).gameObject.AddComponent<T>();
        animal.gameObject.AddComponent<Animator>();
        return animal;
    }

    [Fact]
    public void YakDrinksThenRoamsRoundTheLakeAndArgaliFleesPastItsSettleRadius()
    {
        Transform player = Everest().characterTransform;
        Transform lakes = new GameObject("Lake Bounds").transform;
        // The lake centre is at (30, 0, 0) with radius 4, 12 from the yak's start. The goal at
        // (30, 0, 30) lies straight across the lake.
        LakeBounds lake = Put<LakeBounds>("Lake", new Vector3(30, 0, 0), lakes);
        lake.radius = 4;
        YakController yak = Animal<YakController>("Yak", new Vector3(30, 0, -12));
        yak.drinkSfx = new AudioClip();
        yak.targetDestination = new GameObject("Yak Goal").transform;
        yak.targetDestination.position = new Vector3(30, 0, 30);
        ArgaliController argali = Animal<ArgaliController>("Argali", new Vector3(0, 0, 5));

        // For the first 5 s the yak stays exactly at its start with the drink clip on its
        // AudioSource. Meanwhile the argali, placed 5 from the player, ends up more than 5.5 away.
        Engine.RunFor(5);
        Assert.Equal(new Vector3(30, 0, -12), yak.transform.position);
        Assert.Same(yak.drinkSfx, yak.GetComponent<AudioSource>().clip);
        Assert.True(Vector3.Distance(argali.transform.position, player.position) > 5.5f);

        float nearestToLake = float.MaxValue, farthestFromStart = 0;
        // Over 2400 frames the yak must roam more than 5 from its start and never come within 0.8
        // × 4 = 3.2 of the lake centre. It must also stay within 0.01 of the ground height
        // throughout.
        for (int i = 0; i < 40 * 60; i++)
        {
            Engine.Step();
            nearestToLake = Mathf.Min(nearestToLake, Flat(yak.transform.position, lake.transform.position));
            farthestFromStart = Mathf.Max(farthestFromStart, Flat(yak.transform.position, new Vector3(30, 0, -12)));
            Assert.InRange(yak.transform.position.y, -0.01f, 0.01f);
        }
        Assert.True(farthestFromStart > 5, "the yak roamed " + farthestFromStart);
        Assert.True(nearestToLake > lake.radius * 0.8f, "the yak came " + nearestToLake + " from the lake centre");
        // The argali must end beyond its scare radius scaled by scareSettleRadiusPercent, still on
        // the ground.
        Assert.True(Vector3.Distance(argali.transform.position, player.position) > argali.scareRadius * argali.scareSettleRadiusPercent);
        Assert.InRange(argali.transform.position.y, -0.01f, 0.01f);
    }

    [Fact]
    public void MenuPauseHoldsWhileAnArgaliTurns()
    {
        PhysicalCharacterCameraRigController rig = Everest();
        ArgaliController argali = Animal<ArgaliController>("Argali", new Vector3(0, 0, -50));
        argali.avoidLakes = false;
        // Lake avoidance is off and the animation-controller turning path is on for this argali.
        argali.mover.animControllerTurning = true;
        EventSystem.Click(rig.uiManager.hamburgerMenuButton.gameObject);
        Frames(200);
        // The argali is moved to 5 from the player only after the menu has had 200 frames to open.
        // Ten frames later the time scale must still be near zero.
        argali.transform.position = new Vector3(0, 0, -5);
        Frames(10);
        Assert.True(Time.timeScale < 0.001f, "timeScale " + Time.timeScale);
    }

    [Fact]
    public void MenuOpensByButtonPausesClosesByBackgroundAndQuitsOnConfirmation()
    {
        PhysicalCharacterCameraRigController rig = Everest();
        UIControlsManager ui = rig.uiManager;
        EventSystem.Click(ui.hamburgerMenuButton.gameObject);
        // After 200 frames the menu is fully shown, time is stopped, audio is paused and both pads
        // are disabled.
        Frames(200);
        Assert.Equal(1f, ui.HamburgerMenuVisibility);
        Assert.True(Time.timeScale < 0.001f && AudioListener.pause);
        Assert.False(rig.actionButtonPad.enabled || rig.dpadJoystick.enabled);
        Vector3 at = rig.characterTransform.position;
        // Holding Up for 60 frames while paused must move the character less than 0.01.
        Input.Press(KeyCode.UpArrow);
        Frames(60);
        Input.Release(KeyCode.UpArrow);
        Assert.True(Vector3.Distance(at, rig.characterTransform.position) < 0.01f);

        // Tapping the background closes the menu within 60 frames. It restores the time scale,
        // audio and both pads, and deactivates the background object.
        Tap(ui.hamburgerMenuBackground.transform);
        Frames(60);
        Assert.Equal(0f, ui.HamburgerMenuVisibility);
        Assert.True(Time.timeScale == 1f && !AudioListener.pause && rig.actionButtonPad.enabled && rig.dpadJoystick.enabled);
        Assert.False(ui.hamburgerMenuBackground.activeSelf);

        EventSystem.Click(ui.hamburgerMenuButton.gameObject);
        Frames(200);
        // The quit button only opens the confirmation panel, and quitting is requested by its yes
        // button.
        EventSystem.Click(ui.hamburgerMenuPanel.transform.Find("Quit Button").gameObject);
        Assert.True(ui.quitConfirmationPanel.activeSelf);
        EventSystem.Click(ui.quitConfirmationPanel.transform.Find("Quit Yes Button").gameObject);
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void IntroVideoHidesTheHudPlaysSkipsOnATapAndHandsBackTheHud()
    {
        // The intro is a piece of the level, starting with it.
        IntroVideoManager intro = null;
        Vector2 menuButtonAt = Vector2.zero;
        // The delegate runs inside StartEverest, so the intro is built from the level's own action
        // pad, dpad and menu button as the level starts.
        PhysicalCharacterCameraRigController rig = GameStart.StartEverest(delegate
        {
            PhysicalCharacterCameraRigController level = PhysicalCharacterCameraRigController.Instance;
            intro = new GameObject("Intro").AddComponent<IntroVideoManager>();
            intro.sourceMedia = new GameObject("Intro Video").AddComponent<MediaPlayerCtrl>();
            intro.actionButton = (RectTransform)level.actionButtonPad.transform;
            intro.dPad = (RectTransform)level.dpadJoystick.transform;
            intro.minimap = Scenes.UiObject<RectTransform>("Minimap", level.uiManager.transform, new Vector2(1180, 620), new Vector2(200, 200));
            intro.hamburgerMenuButton = (RectTransform)level.uiManager.hamburgerMenuButton.transform;
            intro.blackout = Object.FindObjectOfType<Blackout>();
            intro.pointerManager = Scenes.UiObject<IntroVideoPointerManager>("Intro Tap", level.uiManager.transform, new Vector2(640, 360), new Vector2(1280, 720));
            intro.pointerManager.manager = intro;
            // The menu button's position is recorded before the intro moves it, so the test can
            // check later that it is put back.
            menuButtonAt = intro.hamburgerMenuButton.anchoredPosition;
        });
        UIControlsManager ui = rig.uiManager;
        int ended = 0;
        // Counts the IntroVideoEnded raises; the handler stays subscribed for the rest of the
        // test.
        CustomEvents.IntroVideoEnded += delegate { ended++; };

        Engine.RunFor(1.5f);
        Assert.True(intro.sourceMedia.IsPlaying);
        // While the video plays, the menu button sits at a negative x, both pad icons are off and
        // the listener volume is 0.
        Assert.True(intro.hamburgerMenuButton.anchoredPosition.x < 0 && !ui.dpadIcon.enabled && !ui.actionIcon.enabled);
        Assert.Equal(0f, AudioListener.volume);
        // An Escape press during the video must leave the menu closed even after 200 frames.
        Input.Press(KeyCode.Escape);
        Frames(1);
        Input.Release(KeyCode.Escape);
        Frames(200);
        Assert.Equal(0f, ui.HamburgerMenuVisibility);

        // The tap stops the video at once, but IntroVideoEnded is raised only later, within the
        // following 3 s.
        Tap(intro.pointerManager);
        Assert.False(intro.sourceMedia.IsPlaying);
        Assert.Equal(0, ended);
        Engine.RunFor(3);
        Assert.Equal(1, ended);
        Assert.True(IntroVideoManager.HasIntroMovieFinished && !intro.gameObject.activeSelf);
        // Afterwards the button is back where it was recorded and the icons and volume are
        // restored. The same Escape press now opens the menu fully.
        Assert.Equal(menuButtonAt, intro.hamburgerMenuButton.anchoredPosition);
        Assert.True(ui.dpadIcon.enabled && ui.actionIcon.enabled && AudioListener.volume == 1f);

        Input.Press(KeyCode.Escape);
        Frames(1);
        Input.Release(KeyCode.Escape);
        Frames(200);
        Assert.Equal(1f, ui.HamburgerMenuVisibility);
    }

    [Fact]
    public void CreaturesCircleFleeAndFlockAroundThePlayer()
    {
        Transform player = Everest().characterTransform;
        // This vulture starts 25 from its mountain, and its distance from the mountain must stay
        // within 2 of its orbit radius while it circles.
        VultureController vulture = Put<VultureController>("Vulture", new Vector3(225, 10, 0));
        vulture.mountain = new GameObject("Mountain").transform;
        vulture.mountain.position = new Vector3(200, 0, 0);
        vulture.angularSpeed = 15;
        // The second vulture's mountain is 30 from the player at the origin, and this vulture must
        // never come within 30 of the player.
        VultureController shy = Put<VultureController>("Shy Vulture", new Vector3(55, 10, 0));
        shy.mountain = new GameObject("Near Mountain").transform;
        shy.mountain.position = new Vector3(30, 0, 0);
        shy.angularSpeed = 15;
        MammothScript mammoth = Put<AudioSource>("Mammoth", new Vector3(-10, 0, 0)).gameObject.AddComponent<MammothScript>();
        mammoth.gameObject.AddComponent<CharacterController>().center = Vector3.up;
        mammoth.animator = mammoth.gameObject.AddComponent<Animator>();
        mammoth.playerTarget = player.gameObject;
        // The mammoth starts 10 from the player, inside its scare radius of 20, and must flee
        // beyond x = −30.
        mammoth.scareRadius = 20; mammoth.settleRadius = 30; mammoth.acceleration = 100; mammoth.maxSpeed = 5;
        RaycastMover hare = Put<Animator>("Hare", new Vector3(0, 0, -190)).gameObject.AddComponent<RaycastMover>();
        hare.playerTarget = player.gameObject;
        // The hare starts 190 away, inside its 250 scare radius. It must end 200 away along −z, on
        // the ground.
        hare.scareRadius = 250; hare.settleRadius = 300; hare.acceleration = 100; hare.maxSpeed = 5;
        FrontBackMover fox = Put<Animator>("Fox", new Vector3(0, 0, 5)).gameObject.AddComponent<FrontBackMover>();
        // The fox starts 5 in front of the player and must end beyond z = 6 with its Moving flag
        // set.
        fox.speedLimiter = new LimitedVelocityNoReverse(5, 10, 2);
        fox.runSpeed = 1;
        Flock flock = Put<SphereCollider>("Flock", new Vector3(0, 20, 60)).gameObject.AddComponent<Flock>();
        ((SphereCollider)flock.GetComponent<Collider>()).isTrigger = true;
        flock.GetComponent<SphereCollider>().radius = 10;
        flock.animalPrefabs = new[] { new GameObject("Bird", typeof(Animator)) };
        flock.nAnimals = 4;
        // The flock's trigger is a sphere of radius 10 at (0, 20, 60), which does not reach the
        // player at the origin.
        flock.animalSettings.minHeight = 0; flock.animalSettings.maxHeight = 1000; flock.animalSettings.maxSpeed = 10;

        float vultureOffOrbit = 0, shyNearest = float.MaxValue;
        Vector3[] birds = null;
        for (int i = 0; i < 6 * 60; i++)
        {
            Engine.Step();
            // Bird positions are sampled at frame 60, and with the player outside the trigger they
            // must be unchanged at the end.
            if (i == 60) birds = flock.GetComponentsInChildren<Animator>().Select(a => a.transform.position).ToArray();
            // The orbit error is measured only after frame 60, giving the vulture those first
            // frames to settle onto its radius.
            if (i > 60) vultureOffOrbit = Mathf.Max(vultureOffOrbit, Mathf.Abs(Flat(vulture.transform.position, vulture.mountain.position) - vulture.radius));
            shyNearest = Mathf.Min(shyNearest, Vector3.Distance(shy.transform.position, player.position));
        }
        Assert.True(vultureOffOrbit < 2, "the vulture left its orbit by " + vultureOffOrbit);
        // More than 45 degrees between the start offset (25, 0, 0) and the final offset shows the
        // vulture actually went round the mountain.
        Assert.True(Vector3.Angle(new Vector3(25, 0, 0), vulture.transform.position - vulture.mountain.position) > 45);
        Assert.True(shyNearest > 30, "the vulture came within " + shyNearest + " of the player");
        Assert.True(mammoth.transform.position.x < -30, "the mammoth fled to " + mammoth.transform.position);
        Assert.Equal(200, -hare.transform.position.z, 0);
        Assert.Equal(0, hare.transform.position.y, 2);
        Assert.True(fox.transform.position.z > 6 && fox.moveAnimator.GetBool("Moving"), "the fox fled to " + fox.transform.position);
        Assert.Equal(birds, flock.GetComponentsInChildren<Animator>().Select(a => a.transform.position).ToArray());

        // Widening the trigger to 100 takes in the player, and within 60 frames every bird must
        // move more than 1 from its sampled position.
        flock.GetComponent<SphereCollider>().radius = 100;
        Frames(60);
        Assert.True(flock.GetComponentsInChildren<Animator>().Select(a => a.transform.position).Zip(birds, Vector3.Distance).Min() > 1);
    }

    [Fact]
    public void VultureTurnsByTheAngleLeftNotByItsHeading()
    {
        Everest();
        VultureController vulture = Put<VultureController>("Vulture", new Vector3(0, 100, 0));
        vulture.mountain = new GameObject("Mountain").transform;
        // The mountain is 100 ahead along a heading of 190 degrees, so a vulture facing 190 points
        // straight at it.
        vulture.mountain.position = new Vector3(0, 100, 0) + Quaternion.Euler(0, 190, 0) * Vector3.forward * 100;
        vulture.radius = 1;
        // It faces the mountain and must turn away from it, to a heading of 10 degrees.
        vulture.transform.rotation = Quaternion.Euler(0, 190, 0);
        Quaternion before = vulture.transform.rotation;
        Frames(1);
        // One frame's turn must be at least 1 degree and at most angularSpeed plus 1.
        Assert.InRange(Quaternion.Angle(before, vulture.transform.rotation), 1f, vulture.angularSpeed + 1);
    }

    [Fact]
    public void TumbleweedRollsOnTheGlobeAndRespawnsAtEverySpawnPoint()
    {
        PhysicalCharacterCameraRigController rig = Everest();
        int globeLayer = LayerMask.NameToLayer("Globe");
        // The character stands at the origin, inside the globe sphere, so collisions between its
        // layer and the Globe layer are turned off.
        Physics.IgnoreLayerCollision(globeLayer, rig.characterTransform.gameObject.layer);
        GameObject globe = Put<SphereCollider>("Globe", Vector3.zero).gameObject;
        globe.layer = globeLayer;
        globe.GetComponent<SphereCollider>().radius = 50;
        Put<GlobeWindManager>("Globe Wind", Vector3.zero);
        MultiFixedUpdater updater = Put<MultiFixedUpdater>("Tumbleweeds", Vector3.zero);
        // The rolling tumbleweed starts 10 above the radius-50 globe with gravity off. It must end
        // on the surface, at radius 50 to 51.5, and more than 1 from the vertical axis, so it
        // moved.
        TumbleweedController rolling = Put<SphereCollider>("Rolling", new Vector3(0, 60, 0), updater.transform).gameObject.AddComponent<TumbleweedController>();
        rolling.gameObject.AddComponent<Rigidbody>().useGravity = false;
        // The fading one is kinematic and has an all-black desert map.
        TumbleweedController fading = Put<Rigidbody>("Fading", new Vector3(0, -80, 0), updater.transform).gameObject.AddComponent<TumbleweedController>();
        fading.GetComponent<Rigidbody>().isKinematic = true;
        fading.desertMap = Map(4, 4, Color.black);
        foreach (Vector3 at in new[] { new Vector3(80, 0, 0), new Vector3(-80, 0, 0) })
            Put<Transform>("Spawn Point", at).gameObject.tag = "Tumbleweed Spawn Point";

        // In each frame where the fading tumbleweed's scale is zero, its Rigidbody position is
        // recorded. Within 180 frames both tagged spawn points must be among these positions.
        HashSet<Vector3> spawns = new HashSet<Vector3>();
        for (int i = 0; i < 3 * 60; i++)
        {
            Engine.Step();
            if (fading.transform.localScale == Vector3.zero) spawns.Add(fading.GetComponent<Rigidbody>().position);
        }
        Assert.Contains(new Vector3(80, 0, 0), spawns);
        Assert.Contains(new Vector3(-80, 0, 0), spawns);
        Assert.InRange(rolling.transform.position.magnitude, 50, 51.5f);
        Assert.True(Flat(rolling.transform.position, Vector3.zero) > 1, "the tumbleweed stayed at " + rolling.transform.position);
    }

    [Fact]
    public void AmbientAnimationsPlaceSinkRepeatAndRock()
    {
        Everest();
        SharedProperties globe = new GameObject("Shared Properties").AddComponent<SharedProperties>();
        // With EarthSize 1000, the seal must first be placed at distance 1000 with its collider
        // on, and later be found at 950 with the collider off.
        globe.EarthSize = 1000;
        RandomPositionAndAnimation viewer = Put<RandomPositionAndAnimation>("Viewer", new Vector3(0, 1000, 0));
        viewer.sharedProperties = globe;
        viewer.map = Map(2, 2, Color.white);
        GameObject seal = new GameObject("Seal", typeof(BoxCollider));
        WithClip(seal, "Jump", 1);
        viewer.objects = new[] { seal };
        viewer.triggerName = new[] { "Jump" };
        viewer.minDistance = new[] { 100f };
        Animator bird = WithClip(new GameObject("Bird"), "Wave", 0.5f);
        RandomAnimation waving = bird.gameObject.AddComponent<RandomAnimation>();
        // The 0.5 s wave repeats after 0.2 to 0.4 s. A wave is counted in each frame where the
        // Wave state starts, and at least 4 are needed in 480 frames.
        waving.triggerName = "Wave"; waving.minRepeatTime = 0.2f; waving.maxRepeatTime = 0.4f;
        RockingAnimation boat = Put<RockingAnimation>("Boat", Vector3.zero, Put<MultiFixedUpdater>("Harbour", Vector3.zero).transform);

        bool placed = false, sunk = false;
        int waves = 0;
        bool waveWas = false;
        float rockMin = 0, rockMax = 0;
        for (int i = 0; i < 8 * 60; i++)
        {
            Engine.Step();
            placed |= Mathf.Abs(seal.transform.position.magnitude - 1000) < 0.01f && seal.GetComponent<Collider>().enabled;
            sunk |= placed && Mathf.Abs(seal.transform.position.magnitude - 950) < 0.01f && !seal.GetComponent<Collider>().enabled;
            bool wave = bird.GetCurrentAnimatorStateInfo(0).IsName("Wave");
            if (wave && !waveWas) waves++;
            waveWas = wave;
            // DeltaAngle maps the Euler x from 0..360 to −180..180, so a tilt of 359 counts as −1.
            // The rocking must reach between 1 and 1.6 degrees each way.
            float x = Mathf.DeltaAngle(0, boat.transform.localEulerAngles.x);
            rockMin = Mathf.Min(rockMin, x); rockMax = Mathf.Max(rockMax, x);
        }
        Assert.True(placed && sunk);
        Assert.True(waves >= 4, waves + " waves");
        Assert.InRange(rockMin, -1.6f, -1f);
        Assert.InRange(rockMax, 1f, 1.6f);
    }

    [Fact]
    public void DayNightCycleLightsTheSkyAdvancesToATimeAndCancels()
    {
        PhysicalCharacterCameraRigController rig = Everest();
        DayNightManager sky = new GameObject("Day Night").AddComponent<DayNightManager>();
        sky.sun = GameObject.Find("Sun").GetComponent<Light>();
        Material skyMaterial = new Material(Shader.Find("Sky"));
        // The factor is set to −1 first, so reading 1 later shows the manager wrote it.
        skyMaterial.SetFloat("_DayNightFactor", -1);
        sky.materials = new[] { skyMaterial };
        sky.materialMaps = new[] {
            new MaterialMap { name = "_DayGradient", texture = Map(1, 4, Color.cyan) },
            new MaterialMap { name = "_SunsetGradient", texture = Map(1, 4, Color.red) },
            new MaterialMap { name = "_NightGradient", texture = Map(1, 4, Color.black) } };
        sky.daySunColor = Color.white; sky.sunsetSunColor = Color.yellow; sky.nightSunColor = Color.blue;
        sky.daysPerSecond = 0.05f;
        Material stars = new Material(Shader.Find("Stars"));
        CubemapRotateByTransform starDome = Put<CubemapRotateByTransform>("Stars", Vector3.zero);
        starDome.material = stars; starDome.rotationSpeed = 3600;
        Material cloudMaterial = new Material(Shader.Find("Cloud")), edgeMaterial = new Material(Shader.Find("Edge Cloud"));
        CloudController cloud = Put<MeshRenderer>("Cloud", new Vector3(250, 50, 0)).gameObject.AddComponent<CloudController>();
        cloud.cloudMaterial = cloudMaterial; cloud.fadeByDistance = true;
        EdgeCloudController edge = Put<EdgeCloudController>("Edge Clouds", new Vector3(0, 0, 250));
        edge.edgeCloudMaterials = new[] { edgeMaterial };
        Put<CloudSkyTint>("Cloud Tint", Vector3.zero).cloudMaterials = new[] { edgeMaterial };
        CloudSystem clouds = Put<CloudSystem>("Clouds", Vector3.zero);
        clouds.sharedProperties = new GameObject("Shared Properties").AddComponent<SharedProperties>();
        clouds.cloudTemplate = new GameObject("Cloud Template");
        clouds.count = 3;

        // After one frame the sky is at night, with a blue sun and black fog from the night
        // gradient. The three clouds are placed 275 from the origin.
        Frames(1);
        Near(Color.blue, sky.sun.color);
        Near(Color.black, RenderSettings.fogColor);
        Assert.Equal(3, clouds.transform.childCount);
        Assert.All(clouds.clouds, c => Assert.Equal(275, c.transform.position.magnitude, 2));
        // At 0.05 days per second, 10 s adds 0.5 days and brings day to 0.5 with daytime values.
        // That means a white sun at intensity 1, cyan fog and edge tint, and a day-night factor of
        // 1.
        Engine.RunFor(10);
        Assert.Equal(0.5f, sky.day, 2);
        Near(Color.white, sky.sun.color);
        Assert.Equal(1f, sky.sun.intensity, 3);
        Assert.Equal(1f, skyMaterial.GetFloat("_DayNightFactor"), 3);
        Near(Color.cyan, RenderSettings.fogColor);
        Near(Color.cyan, edgeMaterial.GetColor("_Tint"));
        Assert.Equal(rig.cameraObject.backgroundColor, RenderSettings.ambientSkyColor);
        // Both cloud alphas must be 0.5, and the stars' matrix must equal the dome transform's,
        // which has turned away from identity.
        Assert.Equal(0.5f, cloud.GetComponent<Renderer>().material.GetFloat("_Alpha"), 2);
        Assert.Equal(0.5f, edgeMaterial.GetFloat("_Alpha"), 2);
        Assert.Equal(starDome.transform.localToWorldMatrix, stars.GetMatrix("_RotationMatrix"));
        Assert.NotEqual(Quaternion.identity, starDome.transform.rotation);

        // The last argument is the rate left in daysPerSecond afterwards, as the final check
        // shows. With 0, the day stays at 0.25 after the 2 s advance and the star dome stops
        // turning.
        sky.AdvanceToTime(0.25f, 2, 0);
        Engine.RunFor(2.1f);
        Assert.Equal(0.25f, sky.day);
        Quaternion still = starDome.transform.rotation;
        Frames(10);
        Assert.Equal(still, starDome.transform.rotation);
        // A 4 s advance from 0.25 to 0.75, canceled after 1 s, leaves day between 0.3 and 0.5 and
        // the rate at 0.01.
        ICancelable advance = sky.AdvanceToTime(0.75f, 4, 0.01f);
        Engine.RunFor(1);
        advance.Canceled = true;
        Frames(2);
        Assert.InRange(sky.day, 0.3f, 0.5f);
        Assert.Equal(0.01f, sky.daysPerSecond);
    }

    [Fact]
    public void WaterPlanesFollowThePlayersWaterDepth()
    {
        PhysicalCharacterCameraRigController rig = Everest();
        Transform player = rig.characterTransform;
        Put<Terrain>("Terrain", new Vector3(-500, 0, -500)).terrainData = new TerrainData();
        EverestFloorCollider floor = Put<BoxCollider>("Water Floor", Vector3.zero).gameObject.AddComponent<EverestFloorCollider>();
        floor.GetComponent<BoxCollider>().size = new Vector3(20, 0.1f, 20);
        // Red 0.5 in the terrain map gives a depth of 0.5 × 30 = 15 once it has been smoothed over
        // 2 s.
        floor.terrainMap = Map(4, 4, new Color(0.5f, 0, 0));
        WaterPlanesProjectorManager ripples = Put<Projector>("Ripples", Vector3.zero).gameObject.AddComponent<WaterPlanesProjectorManager>();
        ripples.GetComponent<Projector>().material = new Material(Shader.Find("Ripples"));
        ripples.floorCollider = floor;
        Transform surface = Put<Transform>("Water Surface", Vector3.zero);
        surface.rotation = Quaternion.Euler(180, 0, 0);
        LocalWaterPlanes local = Put<WaterPlane>("Local Water Plane", Vector3.zero, player).gameObject.AddComponent<LocalWaterPlanes>();
        local.surfaceTransform = surface;
        local.surfaceOffset = 0.1f;
        local.drawRadius = 20;
        MeshRenderer localMesh = Put<MeshRenderer>("Mesh", Vector3.zero, local.transform);
        MultiLocalWaterPlanes multi = Put<MultiLocalWaterPlanes>("Multi Water Planes", Vector3.zero);
        multi.surfaceTransform = surface;
        Transform wave = Put<Transform>("Wave", Vector3.zero, Put<Transform>("Waves", Vector3.zero));
        MeshRenderer waveMesh = Put<MeshRenderer>("Mesh", Vector3.zero, wave);
        multi.waterPlanes = new[] { new WaterPlaneInfo { transform = wave, attachTo = player, drawRadius = 20, exitPercent = 1.1f, updateScalingTime = 0.2f, scaleStart = 1, scaleEnd = 2, speed = 1, surfaceOffset = 0.1f } };

        Engine.RunFor(2);
        float depth = floor.SmoothedCurrentDepth;
        Assert.Equal(floor.terrainMap.GetPixel(0, 0).r * 30, depth, 3);
        Assert.True(ripples.GetComponent<Projector>().enabled);
        // The ripple radius is depth / 30 × 1.25, here 0.625.
        Assert.Equal(depth / 30 * 1.25f, ripples.GetComponent<Projector>().material.GetFloat("circleRadius"), 3);
        // Both planes sit at −depth − 0.1 = −15.1, the depth plus the 0.1 surface offset.
        Assert.Equal(-depth - 0.1f, local.transform.position.y, 2);
        Assert.Equal(-depth - 0.1f, wave.position.y, 2);
        Assert.True(local.draw && localMesh.enabled && local.GetComponent<WaterPlane>().enabled);
        Assert.True(multi.waterPlanes[0].draw && waveMesh.enabled && wave.localScale.x > 0);

        // A black map gives zero depth, and within 1 s the ripple projector is off.
        floor.terrainMap = Map(4, 4, Color.black);
        Engine.RunFor(1);
        Assert.False(ripples.GetComponent<Projector>().enabled);
    }

    [Fact]
    public void ArmWaterPlaneShowsNearTheGlobeSurfaceAndHidesAway()
    {
        Everest();
        Transform hand = Put<Transform>("Hand", new Vector3(0, 52, 0));
        ArmWaterPlane arm = Put<WaterPlane>("Arm Water Plane", Vector3.zero, hand).gameObject.AddComponent<ArmWaterPlane>();
        arm.sharedProperties = new GameObject("Shared Properties").AddComponent<SharedProperties>();
        MeshRenderer mesh = Put<MeshRenderer>("Mesh", Vector3.zero, arm.transform);
        // With the hand 52 up, the plane is shown and placed at (0, 50, 0). Raising the hand to 60
        // hides the mesh and the plane and scales the object to zero.
        Engine.RunFor(0.5f);
        Assert.Equal(new Vector3(0, 50, 0), arm.transform.position);
        Assert.True(mesh.enabled && arm.GetComponent<WaterPlane>().enabled);
        hand.position = new Vector3(0, 60, 0);
        Engine.RunFor(0.5f);
        Assert.False(mesh.enabled || arm.GetComponent<WaterPlane>().enabled);
        Assert.Equal(Vector3.zero, arm.transform.localScale);
    }

    [Fact]
    public void MultiTransformWaterPlaneSnapsUnderTheNearestBone()
    {
        Everest();
        MultiTransformWaterPlane plane = Put<MultiTransformWaterPlane>("Plane", Vector3.zero, new GameObject("Body").transform);
        plane.sharedProperties = new GameObject("Shared Properties").AddComponent<SharedProperties>();
        // The far bone is 80 from the origin and the near one 51. The plane is placed at (0, 50,
        // 0), beneath the near bone.
        plane.bones.Add(Put<Transform>("Far Bone", new Vector3(80, 0, 0)));
        plane.bones.Add(Put<Transform>("Near Bone", new Vector3(0, 51, 0)));
        Frames(3);
        Assert.Equal(new Vector3(0, 50, 0), plane.transform.position);
    }

    [Fact]
    public void RandomObjectsGrowWhereTheMapIsBrightOnTheGlobeAndClear()
    {
        Everest();
        RandomObjectGenerator generator = new GameObject("Globe").AddComponent<RandomObjectGenerator>();
        // The 8 × 4 map is black apart from one white and one gray pixel. With two objects, one
        // tree lands near the white pixel's direction (0, −1, −1) and one near the gray pixel's
        // (0, 1, 1), both 1000 from the origin.
        generator.probabilityMap = Map(8, 4, Color.black);
        generator.probabilityMap.SetPixel(2, 1, Color.white);
        generator.probabilityMap.SetPixel(6, 3, Color.gray);
        generator.objectPrefabs = new[] { new GameObject("Tree") };
        generator.sharedProperties = new GameObject("Shared Properties").AddComponent<SharedProperties>();
        generator.sharedProperties.EarthSize = 1000;
        generator.nObjects = 2;
        generator.GenerateObjects();
        Vector3 bright = new Vector3(0, -1, -1), gray = new Vector3(0, 1, 1);
        Transform[] trees = generator.transform.Cast<Transform>().ToArray();
        Assert.Equal(2, trees.Length);
        Assert.All(trees, t => Assert.Equal(1000, t.position.magnitude, 1));
        Assert.True(trees.Count(t => Vector3.Angle(t.position, bright) < 3) == 1 && trees.Count(t => Vector3.Angle(t.position, gray) < 3) == 1);
        // ClearObjects leaves the generator with no children.
        generator.ClearObjects();
        Assert.Equal(0, generator.transform.childCount);
    }

    [Fact]
    public async Task RandomObjectsRetryOffWaterOverTheWholeMap()
    {
        Everest();
        Texture2D map = Map(8, 4, Color.black), water = Map(8, 4, Color.black);
        map.SetPixel(2, 1, Color.white);
        map.SetPixel(6, 1, Color.white);
        // The water map marks pixel (2, 1) as water, so of the two white pixels only (6, 1),
        // direction (0, −1, 1), is dry.
        water.SetPixel(2, 1, Color.white);
        Transform parent = new GameObject("Globe").transform;
        Vector3 dry = new Vector3(0, -1, 1);
        for (int seed = 1; seed <= 8; seed++)
        {
            UnityEngine.Random.InitState(seed);
            RandomObjectGeneratorBase.GenerateObjects(1, new object[] { new GameObject("Bush") }, parent, 1000, map, 1, 1, water);
            // For eight different seeds the single bush must land on the dry pixel every time.
            Assert.True(Vector3.Angle(parent.GetChild(0).position, dry) < 3, "seed " + seed + " placed a bush on water");
        }

        // A spot too near an object to avoid is given up, and the draw ends when no spot is left.
        Put<Transform>("Camp", parent.GetChild(0).position);
        // With water null both white pixels are open, but a camp now stands at the first one. Two
        // objects are asked for, and the draw must end with a single bush away from the camp's
        // spot.
        Task draw = Task.Run(() => RandomObjectGeneratorBase.GenerateObjects(2, new object[] { new GameObject("Bush") }, parent, 1000, map, 1, 1, null, 100));
        // Task.WhenAny returns the draw only if it finishes before the 10 s delay, so endless
        // retrying fails the assertion instead of hanging the test.
        Assert.True(await Task.WhenAny(draw, Task.Delay(10000)) == draw, "the draw kept retrying");
        await draw;
        Assert.Equal(1, parent.childCount);
        Assert.True(Vector3.Angle(parent.GetChild(0).position, dry) > 3);
    }

    [Fact]
    public void MinimapMovesOppositeThePlayerAndZoomsOutWithTheDPad()
    {
        PhysicalCharacterCameraRigController rig = Everest();
        Transform player = rig.characterTransform;
        TerrainMinimapController minimap = Scenes.UiObject<TerrainMinimapController>("Minimap", rig.uiManager.transform, new Vector2(1180, 620), new Vector2(200, 200));
        minimap.overlayImage = Scenes.UiObject<RawImage>("Overlay", minimap.transform, new Vector2(1180, 620), new Vector2(200, 200));
        minimap.objectsRoot = Put<Transform>("Objects", Vector3.zero, minimap.transform).gameObject;
        minimap.player = player;
        minimap.dPadJoystick = rig.dpadJoystick;
        minimap.zoomCurrentValue.minValue = 1; minimap.zoomCurrentValue.maxValue = 2;
        // Zoom runs between 1 and 2, with speed capped at 4, acceleration 8 and deceleration −8.
        minimap.zoomCurrentValue.maxVelocity = 4; minimap.zoomCurrentValue.acceleration = 8; minimap.zoomCurrentValue.deceleration = -8;
        TerrainMinimapFollowObject flag = Put<TerrainMinimapFollowObject>("Flag Icon", Vector3.zero, minimap.objectsRoot.transform);
        flag.toFollow = Put<Transform>("Flag", new Vector3(50, 0, 100));
        flag.player = player;
        TerrainMinimapPlayer icon = Put<TerrainMinimapPlayer>("Player Icon", Vector3.zero, minimap.transform);
        icon.player = player;

        Frames(2);
        // The flag at (50, 0, 100) appears at (0.1, 0, 0.2), its world offset divided by 500,
        // under a root scaled to the full zoom of 2.
        Assert.Equal(new Vector3(0.1f, 0, 0.2f), flag.transform.localPosition);
        Assert.Equal(2, minimap.objectsRoot.transform.localScale.x, 3);
        Vector3 start = player.position;
        Input.Press(KeyCode.UpArrow);
        Engine.RunFor(2);
        Vector3 moved = player.position - start;
        Assert.True(moved.z > 1, "the player moved " + moved);
        // While the dpad is held, the root's scale falls into 1 to 1.5.
        Assert.InRange(minimap.objectsRoot.transform.localScale.x, 1, 1.5f);
        // The root shifts opposite to the player, by the z movement times the current zoom divided
        // by 500.
        Assert.Equal(-moved.z * minimap.zoomCurrentValue.currentValue / 500, minimap.objectsRoot.transform.localPosition.z, 4);
        // The player icon points along the player's forward flattened onto the ground, within 1
        // degree.
        Assert.True(Vector3.Angle(icon.transform.localRotation * Vector3.forward, Vector3.ProjectOnPlane(player.forward, Vector3.up)) < 1);
        Input.Release(KeyCode.UpArrow);
        Engine.RunFor(2);
        // Two seconds after release, the scale is back between 1.8 and 2.
        Assert.InRange(minimap.objectsRoot.transform.localScale.x, 1.8f, 2);
    }
}
