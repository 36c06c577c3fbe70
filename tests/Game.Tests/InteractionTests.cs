// Walking to a target (lock-on) and the interactions that start with it,
// each on the stand-in loop with the everest player rig and the scene pieces it needs.
using System;
using System.Collections.Generic;
using Networking.Data.Structures;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static GameStart;

/// <summary>
/// Each fact builds a level through StartEverest with a setup delegate and then drives it with held
/// keys, taps, pointer events and engine steps. It then checks positions, facing, animator states,
/// audio sources and mixer values. The static helpers below build the scene pieces, such as areas,
/// flags, sky, sound and instruments, the way a level holds them.
/// </summary>
public class InteractionTests
{
    /// <summary>
    /// Makes a new GameObject with no parent, at a world position and turned only about the
    /// vertical axis by yaw degrees. When a lock-on keeps the target's rotation, the character's
    /// final forward is checked against this yaw.
    /// </summary>
    static Transform Place(string name, Vector3 position, float yaw)
    {
        Transform t = new GameObject(name).transform;
        t.position = position;
        t.rotation = Quaternion.Euler(0, yaw, 0);
        return t;
    }

    /// <summary>
    /// Distance on the ground plane that ignores height, so a character's position can be compared
    /// with points set at other heights. For example, (3, 5, 4) and (0, 0, 0) give 5.
    /// </summary>
    static float FlatDistance(Vector3 a, Vector3 b)
    {
        return new Vector2(a.x - b.x, a.z - b.z).magnitude;
    }

    [Fact]
    public void LockOnWalksRoundAnObstacleToTheTargetAndCompletesOnce()
    {
        // The rock's circle has radius 1.5 and is centred at x -0.3, z 5, just left of x 0, while
        // the target stands at x 0, z 10. A walk that goes round by the shorter way passes on the
        // +x side.
        CircleObstacleBounds rock = null;
        Transform target = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            rock = Place("Rock", new Vector3(-0.3f, 0, 5), 0).gameObject.AddComponent<CircleObstacleBounds>();
            rock.localRadius = 1.5f;
            // The target's 10 degree yaw lets the final check tell the target's own facing apart
            // from the facing of a walk along +z.
            target = Place("Target", new Vector3(0, 0, 10), 10);
        });
        GameObject source = new GameObject("Source");
        List<GameObject> completed = new List<GameObject>();
        // The handler stays subscribed to the static event for the rest of the fact. Each
        // completion adds the source it was fired for, so the list shows both how many lock-ons
        // completed and in what order.
        CustomEvents.LockOnComplete += (s, t) => completed.Add(s);

        // The last argument asks for the target's rotation; the second walk below passes false and
        // checks facing along the walk instead.
        CustomEvents.FireLockOn(source, new LockTarget(target, true, true));
        // closest starts at float.MaxValue, so the first step always sets it. leftmost starts at
        // 0, so it records only moves to negative x.
        float closest = float.MaxValue, leftmost = 0;
        // Stops at the first completion, or after 1200 steps if none comes, and then the list
        // check fails.
        for (int i = 0; i < 1200 && completed.Count == 0; i++)
        {
            Engine.Step();
            closest = Mathf.Min(closest, FlatDistance(rig.characterTransform.position, rock.transform.position));
            leftmost = Mathf.Min(leftmost, rig.characterTransform.position.x);
        }
        // Running on for a second after the completion gives a duplicate completion time to
        // appear, which the one-element comparison below would reject.
        Engine.RunFor(1f);
        Assert.Equal(new[] { source }, completed);
        // Round the rock's near side (it stands a little left of the line), never through it.
        Assert.True(closest >= 1.5f + 0.5f - 0.01f && leftmost > -0.05f, "closest " + closest + ", leftmost " + leftmost);
        Assert.True(Vector3.Distance(rig.characterTransform.position, target.position) < 0.05f, "at " + rig.characterTransform.position);
        // Within 1 degree of the target's forward, so the body took the target's 10 degree yaw and
        // not the direction of its walk.
        Assert.True(Vector3.Angle(rig.characterTransform.forward, target.forward) < 1f);

        // Without the target's rotation, the body turns along its walk and keeps that facing.
        Transform side = Place("Side", new Vector3(6, 0, 10), 180);
        CustomEvents.FireLockOn(source, new LockTarget(side, true, false));
        Engine.RunFor(1f);
        // Already facing +x one second into the walk.
        Assert.True(Vector3.Angle(rig.characterTransform.forward, Vector3.right) < 5f, "faces " + rig.characterTransform.forward);
        // Steps until a second completion arrives, with the same 1200-step limit.
        for (int i = 0; i < 1200 && completed.Count == 1; i++) Engine.Step();
        Engine.RunFor(0.5f);
        Assert.Equal(2, completed.Count);
        Assert.True(Vector3.Distance(rig.characterTransform.position, side.position) < 0.05f, "at " + rig.characterTransform.position);
        Assert.True(Vector3.Angle(rig.characterTransform.forward, Vector3.right) < 5f, "faces " + rig.characterTransform.forward);
    }

    // The A* walk as a level using it holds it: the handler takes the world origin for the centre of the globe below
    // (so the ground lies far above it) and its own transform for the player's (so it sits on the character); an
    // AstarPath grid graph (obstacles on EnvObjects, ground on World) that the pathfinder moves over the walk; and the
    // listener handing the lock-on to the move handler, which is given the pathfinder, instead of the nav handler.
    [Fact]
    public void AStarLockOnWalksRoundABoxToTheTargetAndAvoidAStarGoesStraight()
    {
        // The same height is passed to StartEverest and used for every placed object, so the box,
        // the target and the grid all sit at the level's ground.
        const float h = 1000;
        Transform target = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            // The box's centre is one unit up, so its 2-unit-high collider rests on the ground at
            // h.
            Transform box = Place("Box", new Vector3(0, h + 1, 5), 0);
            // On the EnvObjects layer, the grid's collision mask below treats the box as an
            // obstacle.
            box.gameObject.layer = LayerMask.NameToLayer("EnvObjects");
            box.gameObject.AddComponent<BoxCollider>().size = new Vector3(2.6f, 2, 1);
            target = Place("Target", new Vector3(0, h, 10), 30);
            // The grid is centred 20 units behind the origin, at z -20, while the walk runs from
            // the start to z 10.
            Pathfinding.GridGraph grid = new GameObject("A*").AddComponent<AstarPath>().astarData.gridGraph;
            grid.center = new Vector3(0, h, -20);
            grid.collision.mask = Utils.envObjectsRayCastMask;
            grid.collision.heightMask = Utils.worldRayCastMask;
            CharacterLockonListener listener = PhysicalCharacterCameraRigController.Instance.GetComponent<CharacterLockonListener>();
            listener.navHandler = null;
            listener.moveHandler = Under<CharacterLockonMoveHandler>("Lock On Move Handler", PhysicalCharacterCameraRigController.Instance.characterTransform, Vector3.zero);
            // The move handler raycasts against World, the same layer the grid uses as its height
            // mask.
            listener.moveHandler.raycastLayerMask = Utils.worldRayCastMask;
            listener.moveHandler.pathfinder = new GameObject("Pathfinder").AddComponent<AStarPathfinder>();
        }, h);
        GameObject source = new GameObject("Source"), straightSource = new GameObject("Straight Source");
        List<GameObject> completed = new List<GameObject>();
        CustomEvents.LockOnComplete += (s, t) => completed.Add(s);

        CustomEvents.FireLockOn(source, new LockTarget(target, true, true));
        // last starts at the character's position, so the first step's length is measured from
        // where the walk began.
        Vector3 last = rig.characterTransform.position;
        float closest = float.MaxValue, longestStep = 0;
        for (int i = 0; i < 1200 && completed.Count == 0; i++)
        {
            Engine.Step();
            Vector3 at = rig.characterTransform.position;
            // Distance on the ground from the box's footprint (x -1.3..1.3, z 4.5..5.5).
            closest = Mathf.Min(closest, new Vector2(Mathf.Max(Mathf.Abs(at.x) - 1.3f, 0), Mathf.Max(Mathf.Abs(at.z - 5) - 0.5f, 0)).magnitude);
            // longestStep catches any jump in a single step, which a snap to the target would show
            // as one long step.
            longestStep = Mathf.Max(longestStep, Vector3.Distance(last, at));
            last = at;
        }
        Engine.RunFor(1f);
        Assert.Equal(new[] { source }, completed);
        // Walked (at most 0.45 a 0.04 s physics step; no snap of a failed path or a timeout), round the box and never
        // into it (capsule radius 0.5).
        Assert.True(closest >= 0.5f && longestStep < 0.5f, "closest " + closest + ", longest step " + longestStep);
        Assert.True(Vector3.Distance(rig.characterTransform.position, target.position) < 0.05f, "at " + rig.characterTransform.position);
        Assert.True(Vector3.Angle(rig.characterTransform.forward, target.forward) < 1f);

        // AvoidAStar: straight along the line to the target's offset point, where the grid's path would step diagonally and across.
        Transform far = Place("Far Target", new Vector3(3, h, 18), 0);
        // Built with an offset of (0, 0, -2) from the far target, the walk ends at
        // straight.TargetPosition, the point the final check uses, and not at the far target's own
        // position.
        LockTarget straight = new LockTarget(far, new Vector3(0, 0, -2));
        straight.AvoidAStar = true;
        Vector3 from = rig.characterTransform.position;
        float off = 0;
        CustomEvents.FireLockOn(straightSource, straight);
        for (int i = 0; i < 1200 && completed.Count == 1; i++)
        {
            Engine.Step();
            // from stays fixed, so line is the same unit direction every step. at is the
            // displacement walked so far.
            Vector3 at = rig.characterTransform.position - from, line = (straight.TargetPosition - from).normalized;
            // The cross product of a unit line and a displacement has the displacement's distance
            // from the line as its length. For example, line (0, 0, 1) and at (1, 0, 1) give 1.
            // off keeps the largest such distance over the walk.
            off = Mathf.Max(off, Vector3.Cross(line, at).magnitude);
        }
        // The straight source comes second, so the AvoidAStar walk completed after the first and
        // only once.
        Assert.Equal(new[] { source, straightSource }, completed);
        Assert.True(off < 0.05f && Vector3.Distance(rig.characterTransform.position, straight.TargetPosition) < 0.05f, "off " + off + ", at " + rig.characterTransform.position);

        // Without the target's rotation, the body turns along its walk and keeps that facing.
        LockTarget landmark = new LockTarget(Place("Landmark", rig.characterTransform.position + new Vector3(6, 0, 0), 0), true, false);
        landmark.AvoidAStar = true;
        CustomEvents.FireLockOn(source, landmark);
        Engine.RunFor(1f);
        Assert.True(Vector3.Angle(rig.characterTransform.forward, Vector3.right) < 10f, "faces " + rig.characterTransform.forward);
        // Steps until a third completion arrives.
        for (int i = 0; i < 1200 && completed.Count == 2; i++) Engine.Step();
        Assert.Equal(3, completed.Count);
        Assert.True(Vector3.Angle(rig.characterTransform.forward, Vector3.right) < 10f, "faces " + rig.characterTransform.forward);
    }

    /// <summary>
    /// A silent mono clip at 44100 Hz. Its sample count is the length in seconds times 44100,
    /// truncated; for example, 0.5 s gives 22050. Handlers that play it get a source that stays
    /// playing for that long.
    /// </summary>
    static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    /// <summary>
    /// Reuses the object's AudioSource if it has one, otherwise adds one. Turning off playOnAwake
    /// leaves the source silent until the code under test plays it.
    /// </summary>
    static AudioSource Source(GameObject go, AudioClip clip)
    {
        AudioSource source = go.GetComponent<AudioSource>() ?? go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        return source;
    }

    /// <summary>
    /// Creates a child at a local position. SetParent with false keeps the local values as given.
    /// Because of GetComponent ?? AddComponent, asking for Transform returns the child's own
    /// transform instead of adding a second one.
    /// </summary>
    static T Under<T>(string name, Transform parent, Vector3 localPosition) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    // An action area round a point: a trigger box holding the ActionAreaTrigger that calls the receivers beside it.
    static ActionAreaTrigger Area(GameObject go, float size)
    {
        // The box is size by 2 by size, and its centre is raised by one unit. It therefore spans
        // from the object's base up to height 2, which reaches a character standing on the ground
        // there.
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(size, 2, size);
        box.center = Vector3.up;
        return go.AddComponent<ActionAreaTrigger>();
    }

    /// <summary>
    /// Presses the key and steps the engine, counting 60 steps per second, until the condition
    /// holds or time runs out. It then releases the key either way, so nothing stays pressed into
    /// the next step of a fact.
    /// </summary>
    static void Hold(KeyCode key, Func<bool> until, float seconds)
    {
        Input.Press(key);
        for (int i = 0; i < seconds * 60 && !until(); i++) Engine.Step();
        Input.Release(key);
    }

    /// <summary>
    /// Steps until the condition holds, counting 60 steps per second. The final assert makes a
    /// timeout fail the fact instead of letting it carry on.
    /// </summary>
    static void Until(Func<bool> done, float seconds)
    {
        for (int i = 0; i < seconds * 60 && !done(); i++) Engine.Step();
        Assert.True(done());
    }

    // A flag on its spawn point, as the level holds it: spawn point (reset area) > flag root (where the player stands
    // to take it) > pickup area with the handler, and the flag model and its bounds a step in front.
    static FlagPickupHandler Flag(Vector3 spawn)
    {
        Transform spawnPoint = Place("Flag Spawn Point", spawn, 0);
        // The flag root is what gets reparented: to the hand while carried, and back under the
        // spawn point when planted or reset.
        Transform root = Under<Transform>("Flag Root", spawnPoint, Vector3.zero);
        FlagPickupHandler flag = Under<FlagPickupHandler>("Flag Pickup", root, Vector3.zero);
        Area(flag.gameObject, 3);
        flag.flagName = "summit";
        // The flag model and its bounds stand 1.2 in front of the root, inside the 3-wide pickup
        // area.
        flag.flagAnimator = Under<Animator>("Flag", root, new Vector3(0, 0, 1.2f));
        flag.bounds = Under<Transform>("Flag Bounds", root, new Vector3(0, 0, 1.2f)).gameObject;
        // The capsule collider and the circle obstacle share the bounds object. The fact checks
        // that both are off while the flag is carried and on again once it is planted.
        flag.capsuleCollider = flag.bounds.AddComponent<CapsuleCollider>();
        flag.capsuleCollider.radius = 0.1f;
        flag.navBounds = flag.bounds.AddComponent<CircleObstacleBounds>();
        flag.navBounds.localRadius = 0.1f;
        // The hand is a child of the character object, at 0.5 to the side and 1 up.
        flag.playerAttachPoint = Under<Transform>("Hand", PhysicalCharacterCameraRigController.Instance.characterObject.transform, new Vector3(0.5f, 1, 0));
        FlagSpawnPoint reset = spawnPoint.gameObject.AddComponent<FlagSpawnPoint>();
        reset.flagRoot = root;
        reset.flagAnimator = flag.flagAnimator;
        // Only 1 wide, and with triggerOnEnter set, this area on the spawn point acts on the
        // player walking in without an action press.
        Area(spawnPoint.gameObject, 1).triggerOnEnter = true;
        new GameObject("Flag Persistance").AddComponent<FlagPersistance>();
        return flag;
    }

    [Fact]
    public void AFlagIsCarriedPlantedElsewhereKeptThereAcrossLevelsResetAtItsSpawnAndPokedByATap()
    {
        FlagPickupHandler flag = null;
        EverestFlag summitFlag = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            flag = Flag(new Vector3(0, 0, 4));
            summitFlag = Place("Everest Flag", new Vector3(-6, 1, 8), 0).gameObject.AddComponent<EverestFlag>();
            summitFlag.gameObject.layer = LayerMask.NameToLayer("Tappable");
            summitFlag.gameObject.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            Source(summitFlag.gameObject, Clip("flap", 1));
            Animator cloth = Under<Animator>("Cloth", summitFlag.transform, Vector3.zero);
            cloth.clips.Add(new AnimationClip("Poke", 1));
            PointerManager pointers = Scenes.UiObject<PointerManager>("Tap Background", null, new Vector2(640, 360), new Vector2(1280, 720));
            Under<TapManager>("Taps", pointers.transform, Vector3.zero).layerMask = 1 << LayerMask.NameToLayer("Tappable");
        });
        Transform root = flag.transform.parent, spawnPoint = root.parent;
        ActionAreaTrigger area = flag.GetComponent<ActionAreaTrigger>();
        // The pickup area is 4 units ahead, so holding up walks into it.
        Hold(KeyCode.UpArrow, () => area.playerInArea, 3);
        Tap(KeyCode.Space);
        // The flag is carried once its root hangs from the hand and the rig reports an item.
        Until(() => root.parent == flag.playerAttachPoint && rig.IsCarryingItem, 10);
        Assert.True(!flag.capsuleCollider.enabled && !flag.navBounds.enabled);

        Engine.RunFor(3f);
        // Walks back for a second, carrying the flag away from its spawn point before LeftShift
        // plants it.
        Hold(KeyCode.DownArrow, () => false, 1);
        Engine.RunFor(0.5f);
        Tap(KeyCode.LeftShift);
        Vector3 planted = root.position;
        // A planted flag returns under its spawn point but stays where it was put, more than 1
        // unit away.
        Assert.Equal(spawnPoint, root.parent);
        Assert.True(Vector3.Distance(planted, spawnPoint.position) > 1f, "planted at " + planted);
        Engine.RunFor(3f);
        Assert.True(!rig.IsCarryingItem && flag.capsuleCollider.enabled && area.enabled);

        // The valley scene holds only a Blackout UI object. It gives the level request somewhere
        // to go, so the flag's state has to be saved on leaving Everest.
        Engine.RegisterScene("valley", delegate { Scenes.UiObject<Blackout>("Blackout", null, new Vector2(640, 360), new Vector2(1280, 720)); });
        CustomEvents.FireLevelLoadRequest("valley", true, true);
        Until(() => SceneManager.GetActiveScene().name == "valley", 5);
        // The saved value is a JSON array under a key made from "plantable_flags::" and the level
        // name. Index 0 is the only flag in this level. The entry's fields are the ones written
        // out in full in the next fact.
        SimpleJSON.JSONNode saved = SimpleJSON.JSON.Parse(PlayerPrefs.GetString("plantable_flags::" + GameState.EverestLevel))[0];
        Assert.Equal("summit", (string)saved["name"]);
        // Compared to 3 decimal places, the saved x and z match the planted position.
        Assert.Equal(planted.x, saved["px"].AsFloat, 3);
        Assert.Equal(planted.z, saved["pz"].AsFloat, 3);
        CustomEvents.FireLevelLoadRequest(GameState.EverestLevel, true, true);
        Until(() => SceneManager.GetActiveScene().name == GameState.EverestLevel, 5);
        Engine.RunFor(0.5f);
        // After the reload the old references belong to the unloaded scene, so the flag is found
        // again.
        flag = UnityEngine.Object.FindObjectOfType<FlagPickupHandler>();
        root = flag.transform.parent;
        Assert.True(Vector3.Distance(planted, root.position) < 0.001f, "back at " + root.position);

        // Walking forward reaches the spawn point's small trigger area, which puts the root back
        // at local zero.
        Hold(KeyCode.UpArrow, () => root.localPosition == Vector3.zero, 3);
        Assert.Equal(Vector3.zero, root.localPosition);

        summitFlag = UnityEngine.Object.FindObjectOfType<EverestFlag>();
        // The tap is aimed at the screen point of the summit flag's centre, which is inside its 1
        // by 2 by 1 box on the Tappable layer.
        Vector3 screen = Camera.main.WorldToScreenPoint(summitFlag.transform.position);
        GameObject background = GameObject.Find("Tap Background");
        // Down and up go to the full-screen tap background, with an engine step after each so they
        // are handled as two separate frames.
        UnityEngine.EventSystems.EventSystem.PointerDown(background, 0, new Vector2(screen.x, screen.y));
        Engine.Step();
        UnityEngine.EventSystems.EventSystem.PointerUp(background, 0, new Vector2(screen.x, screen.y));
        Engine.Step();
        // A tap on the flag both plays its AudioSource and sends its child Cloth animator to Poke.
        Assert.True(summitFlag.audioSource.isPlaying);
        Assert.True(summitFlag.transform.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Poke"));
    }

    [Fact]
    public void AFlagSavedInHandComesBackInHandWhenItsPersistenceStartsFirst()
    {
        FlagPickupHandler flag = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            // Saved state with attachedToPlayer true, for the flag named summit, written before
            // any persistence object exists.
            PlayerPrefs.SetString("plantable_flags::" + GameState.EverestLevel, "[{\"name\":\"summit\",\"discovered\":true,\"px\":0,\"py\":0,\"pz\":4,\"rx\":0,\"ry\":0,\"rz\":0,\"rw\":1,\"attachedToPlayer\":true}]");
            // This persistence object is added before the flag is built. The one that Flag adds is
            // destroyed at once, so only this early one restores the flag.
            new GameObject("Early Flag Persistance").AddComponent<FlagPersistance>();
            flag = Flag(new Vector3(0, 0, 4));
            UnityEngine.Object.DestroyImmediate(GameObject.Find("Flag Persistance"));
        });
        Transform root = flag.transform.parent, spawnPoint = GameObject.Find("Flag Spawn Point").transform;
        // The restored flag starts in the hand, with the rig already carrying it.
        Assert.Equal(flag.playerAttachPoint, root.parent);
        Assert.True(rig.IsCarryingItem);
        Engine.RunFor(1f);
        // LeftShift puts it down, as in the previous fact, and after three seconds it sits under
        // its spawn point again.
        Tap(KeyCode.LeftShift);
        Engine.RunFor(3f);
        Assert.Equal(spawnPoint, root.parent);
        Assert.False(rig.IsCarryingItem);
    }

    /// <summary>
    /// Reads the mixer's exposed BackgroundVOVolume. The facts compare it with the sound manager's
    /// silence level while voice plays, and with 0 once it ends.
    /// </summary>
    static float Background(UnityEngine.Audio.AudioMixer mixer)
    {
        float volume;
        mixer.GetFloat("BackgroundVOVolume", out volume);
        return volume;
    }

    static SoundManagerBase Sound()
    {
        SoundManagerBase sound = new GameObject("Sound Manager").AddComponent<SoundManagerBase>();
        // The sound manager gets its own main mixer, which Background reads.
        sound.mainMixer = new UnityEngine.Audio.AudioMixer("Main");
        return sound;
    }

    // The sky: the scene's sun, one sky material and the three gradients, at noon with the clock stopped.
    static DayNightManager DayNight()
    {
        DayNightManager sky = new GameObject("Day Night").AddComponent<DayNightManager>();
        sky.sun = GameObject.Find("Sun").GetComponent<Light>();
        sky.materials = new[] { new Material(Shader.Find("Sky")) };
        sky.materialMaps = new MaterialMap[3];
        string[] names = { "_DayGradient", "_SunsetGradient", "_NightGradient" };
        // Every map gets a 2 by 2 texture, under the gradient names _DayGradient, _SunsetGradient
        // and _NightGradient.
        for (int i = 0; i < 3; i++) sky.materialMaps[i] = new MaterialMap { name = names[i], texture = new Texture2D(2, 2) };
        sky.day = 0.5f;
        return sky;
    }

    /// <summary>
    /// Holds up for half a second and reports whether the character moved more than 0.5. A false
    /// result means an interaction still holds the player's input.
    /// </summary>
    static bool Walks(PhysicalCharacterCameraRigController rig)
    {
        Vector3 before = rig.characterTransform.position;
        Hold(KeyCode.UpArrow, () => false, 0.5f);
        return Vector3.Distance(before, rig.characterTransform.position) > 0.5f;
    }

    [Fact]
    public void APhotoIsPickedUpViewedWithNarrationOverDuckedBackgroundAndPutDownAgain()
    {
        PhotoPickupHandler photo = null;
        SoundManagerBase sound = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            sound = Sound();
            Transform at = Place("Photo", new Vector3(0, 0, 4), 0);
            Area(at.gameObject, 3);
            // The photo's own sphere collider is raised to height 3.
            SphereCollider body = at.gameObject.AddComponent<SphereCollider>();
            body.radius = 0.2f;
            body.center = new Vector3(0, 3, 0);
            Transform bounce = Under<Transform>("Bounce", at, new Vector3(0, 1, 0));
            Under<MeshRenderer>("Display", bounce, Vector3.zero).sharedMaterial = new Material(Shader.Find("Photo"));
            photo = at.gameObject.AddComponent<PhotoPickupHandler>();
            Source(photo.gameObject, Clip("narration", 3));
            photo.photoAnimator = Under<Animator>("Photo Model", bounce, Vector3.zero);
            // The viewing camera point is 2 up and 2 in front of the photo. The fact waits for the
            // main camera to reach it to within 0.01.
            photo.cameraTarget = Place("Photo Camera", new Vector3(0, 2, 2), 0);
            photo.photo = new Texture2D(2, 2);
        });
        Hold(KeyCode.UpArrow, () => photo.GetComponent<ActionAreaTrigger>().playerInArea, 3);
        Tap(KeyCode.Space);
        Until(() => Vector3.Distance(Camera.main.transform.position, photo.cameraTarget.position) < 0.01f, 10);
        // The character was walked onto the photo's spot, within 0.05 on the ground.
        Assert.True(FlatDistance(rig.characterTransform.position, photo.transform.position) < 0.05f);
        Assert.False(photo.photoCollider.enabled);
        Until(() => photo.audioSource.isPlaying, 3);
        Engine.RunFor(1.2f);
        // 1.2 s after narration starts, the background voice volume has been brought down to the
        // manager's silence level.
        Assert.Equal(sound.silence, Background(sound.mainMixer));
        Assert.False(Walks(rig));

        // A second action press puts the photo down; three seconds later narration has stopped,
        // the background is back at 0 and walking works again.
        Tap(KeyCode.Space);
        Engine.RunFor(3f);
        Assert.False(photo.audioSource.isPlaying);
        Assert.Equal(0f, Background(sound.mainMixer));
        Assert.True(photo.photoCollider.enabled);
        Assert.True(Walks(rig));
    }

    [Fact]
    public void TheCampfireStorySitsThePlayerIntoTheNightLightsTheFireAndTheActionButtonStandsUpIntoMorning()
    {
        CampFireStoryHandler story = null;
        Camera shot = null;
        FireStarter fire = null;
        DayNightManager sky = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            sky = DayNight();
            Animator yeti = PhysicalCharacterCameraRigController.Instance.characterAnimator;
            // Sit Down lasts 1.7 s and Stand Up 2.4 s. The fact checks these state names on the
            // character's animator.
            yeti.clips.Add(new AnimationClip("Sit Down", 1.7f));
            yeti.clips.Add(new AnimationClip("Stand Up", 2.4f));
            Transform campfire = Place("Campfire", new Vector3(0, 0, 6), 0);
            story = Under<CampFireStoryHandler>("Story", campfire, Vector3.zero);
            Area(story.gameObject, 5);
            story.animationCueTransform = Under<Transform>("Seat", campfire, new Vector3(0, 0, -2));
            story.audioSourceVO = story.gameObject.AddComponent<AudioSource>();
            story.audioSourceAmbient = Under<AudioSource>("Ambience", campfire, Vector3.zero);
            // The two story clips play in turn, one per visit. The second visit waits for the clip
            // named "story 2".
            story.storyClips = new[] { Clip("story", 30), Clip("story 2", 30) };
            story.ambientClips = new[] { Clip("crackle", 30), Clip("crackle", 30) };
            // The first story has two shots, the second one none.
            shot = Under<Camera>("Shot 2", campfire, new Vector3(3, 2, 0));
            shot.fieldOfView = 35;
            // The second shot starts at frame 24 and snaps to its camera. Its 35 degree field of
            // view is what the main camera should hold.
            story.sequence1 = new[] { new CameraTrigger { camera = Under<Camera>("Shot 1", campfire, new Vector3(0, 3, 4)) }, new CameraTrigger { camera = shot, startFrame = 24, snapToCamera = true } };
            story.sequence1Animator = Under<Animator>("Sequence 1", campfire, Vector3.zero);
            story.sequence2Animator = Under<Animator>("Sequence 2", campfire, Vector3.zero);
            fire = Under<FireStarter>("Fire", campfire, Vector3.zero);
            // The prefab is placed 50 units below the ground. The destroyer's durations of 1e8
            // seconds keep the lit flames from ending during the fact.
            GameObject flames = Place("Flames Prefab", new Vector3(0, -50, 0), 0).gameObject;
            flames.AddComponent<ParticleSystem>();
            UnityStandardAssets.Utility.ParticleSystemDestroyer destroyer = flames.AddComponent<UnityStandardAssets.Utility.ParticleSystemDestroyer>();
            destroyer.minDuration = destroyer.maxDuration = 1e8f;
            fire.firePrefab = flames;
        });
        Hold(KeyCode.UpArrow, () => story.GetComponent<ActionAreaTrigger>().playerInArea, 3);
        Tap(KeyCode.Space);
        Until(() => rig.characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Sit Down"), 10);
        Assert.True(FlatDistance(rig.characterTransform.position, story.animationCueTransform.position) < 0.05f);
        // The one child under the fire is the flames it lit.
        Assert.Equal(1, fire.transform.childCount);
        Assert.True(story.audioSourceVO.isPlaying && story.audioSourceAmbient.isPlaying);
        Engine.RunFor(2f);
        // Daytime 0 with DayNightFactor under 0.1 is the night the story runs in.
        Assert.Equal(0f, sky.Daytime, 2);
        Assert.True(sky.DayNightFactor < 0.1f);
        Assert.False(Walks(rig));
        // The last shot holds, at its own FOV, until the story ends.
        Assert.Equal(35f, Camera.main.fieldOfView);
        Assert.True(Vector3.Distance(Camera.main.transform.position, shot.transform.position) < 0.01f);

        Tap(KeyCode.Space);
        // Stand Up starts on the same frame as the tap, with no engine step in between.
        Assert.True(rig.characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Stand Up"));
        Engine.RunFor(3f);
        Assert.Equal(0f, fire.transform.childCount);
        // Three seconds after standing up, the flames are gone and Daytime is 0.4 to 2 places.
        Assert.Equal(0.4f, sky.Daytime, 2);
        Assert.False(story.audioSourceVO.isPlaying);
        Assert.True(Walks(rig));
        Assert.Equal(60f, Camera.main.fieldOfView);

        // The next story has no shots and keeps the default camera.
        Hold(KeyCode.DownArrow, () => story.GetComponent<ActionAreaTrigger>().playerInArea, 5);
        Tap(KeyCode.Space);
        // Turning round to face the fire again takes the lock-on about 18 seconds.
        Until(() => story.audioSourceVO.clip.name == "story 2", 20);
        Engine.RunFor(2f);
        Assert.Equal(60f, Camera.main.fieldOfView);
        // Still more than a unit from Shot 2, so the camera did not cut to the first story's
        // shots.
        Assert.True(Vector3.Distance(Camera.main.transform.position, shot.transform.position) > 1f);
    }

    [Fact]
    public void TheTentTakesThePlayerInThroughNightIntoMorningWhileTheCameraOrbitsThenLetsThemOut()
    {
        TentHandler tent = null;
        DayNightManager sky = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            sky = DayNight();
            Animator yeti = PhysicalCharacterCameraRigController.Instance.characterAnimator;
            AnimationClip enter = new AnimationClip("Enter Tent", 2.3f);
            // EnterTent fires 0.5 s into the 2.3 s enter clip, and ExitTent 4 s into the 4.4 s
            // exit clip.
            enter.AddEvent(new AnimationEvent("EnterTent", 0.5f));
            AnimationClip exit = new AnimationClip("Exit Tent", 4.4f);
            exit.AddEvent(new AnimationEvent("ExitTent", 4f));
            yeti.clips.Add(enter);
            yeti.clips.Add(exit);
            Transform at = Place("Tent", new Vector3(0, 0, 5), 0);
            Area(at.gameObject, 4);
            at.gameObject.AddComponent<Animator>();
            at.gameObject.AddComponent<AudioSource>();
            tent = at.gameObject.AddComponent<TentHandler>();
            tent.openClip = Clip("open", 0.5f);
            tent.closeClip = Clip("close", 0.5f);
            tent.lookAtPoint = Under<Transform>("Look At", at, Vector3.up);
        });
        Hold(KeyCode.UpArrow, () => tent.GetComponent<ActionAreaTrigger>().playerInArea, 3);
        Tap(KeyCode.Space);
        // Waits for the tent's own AudioSource to be playing the open clip.
        Until(() => tent.tentAudioSource.clip == tent.openClip && tent.tentAudioSource.isPlaying, 10);
        Assert.True(FlatDistance(rig.characterTransform.position, tent.transform.position) < 0.05f);
        // from is the camera's starting offset from the look-at point, one unit above the tent.
        Vector3 from = Camera.main.transform.position - tent.lookAtPoint.position;
        // night starts at 1 and drops to 0 only if, on some step, Daytime comes within 0.01 of
        // 0.8. The first assert after the loop therefore shows the sky passed through 0.8.
        float night = 1, swept = 0;
        // Ends when the tent switches its AudioSource to the close clip, or after 9 seconds of
        // steps.
        for (int i = 0; i < 9 * 60 && tent.tentAudioSource.clip != tent.closeClip; i++)
        {
            Engine.Step();
            if (Mathf.Abs(sky.Daytime - 0.8f) < 0.01f) night = 0;
            Vector3 to = Camera.main.transform.position - tent.lookAtPoint.position;
            // Each step compares the camera's current offset with its starting one, flattened to
            // the ground, and keeps the largest angle. Over 170 degrees means the camera went
            // round to nearly the far side.
            swept = Mathf.Max(swept, Vector3.Angle(new Vector3(from.x, 0, from.z), new Vector3(to.x, 0, to.z)));
        }
        Assert.Equal(0f, night);
        Assert.True(swept > 170f, "camera swept " + swept);
        Assert.Equal(tent.closeClip, tent.tentAudioSource.clip);
        Assert.False(Walks(rig));
        Engine.RunFor(1f);
        // A second after the close clip, Daytime is 0.2 and the player walks again.
        Assert.Equal(0.2f, sky.Daytime, 2);
        Assert.True(Walks(rig));
    }

    [Fact]
    public void TurningTheValveFreezesThePondAndTheSinkingIceOpensTheGateWhichAlsoOpensFromBehind()
    {
        WaterValveHandler valve = null;
        IcePlane ice = null;
        GateHandler gate = null;
        ActionAreaTrigger backside = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            Transform gateAt = Place("Gate", new Vector3(10, 0, 10), 0);
            gate = gateAt.gameObject.AddComponent<GateHandler>();
            // The gate starts closed, so only the ice or the backside area opens it.
            gate.openOnStart = false;
            gate.gateAnimator = gateAt.gameObject.AddComponent<Animator>();
            AnimationClip open = new AnimationClip("Open", 1f), close = new AnimationClip("Close", 0.5f);
            // Each clip ends with a GateEvent carrying OpenComplete or CloseComplete. These are
            // the points where the state goes from OPENING to OPEN and from closing to CLOSED.
            open.AddEvent(new AnimationEvent("GateEvent", 1f) { stringParameter = "OpenComplete" });
            close.AddEvent(new AnimationEvent("GateEvent", 0.5f) { stringParameter = "CloseComplete" });
            gate.gateAnimator.clips.AddRange(new[] { open, close });
            gate.gateAudioSource = gateAt.gameObject.AddComponent<AudioSource>();
            gate.gateClosedBounds = new[] { Under<Transform>("Closed Bounds", gateAt, Vector3.zero).gameObject };
            gate.gateOpenBounds = new[] { Under<Transform>("Open Bounds", gateAt, Vector3.zero).gameObject };
            backside = Area(Place("Gate Backside", new Vector3(0, 0, 8), 0).gameObject, 3);
            backside.gameObject.AddComponent<GateBacksideTriggerHandler>();

            // The pond starts at y -2, the same as outY.
            ice = Place("Pond", new Vector3(-10, -2, 0), 0).gameObject.AddComponent<IcePlane>();
            ice.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Water"));
            // The ice rises to inY 0, freezes over 0.5 s, and then sinks over 2 s towards outY -2.
            // It opens the gate once it reaches openDoorY -1.
            ice.inY = 0;
            ice.outY = -2;
            ice.openDoorY = -1;
            ice.length = 1;
            ice.iceOverTime = 0.5f;
            ice.lowerTime = 2;
            ice.gateHandler = gate;

            Transform valveAt = Place("Valve", new Vector3(0, 0, 4), 0);
            Area(valveAt.gameObject, 3);
            valveAt.gameObject.AddComponent<Animator>();
            valve = valveAt.gameObject.AddComponent<WaterValveHandler>();
            // The animation target stands 1 in front of the valve. The character is walked onto
            // it, within 0.05, before the valve turns.
            valve.animationTargets = new[] { Under<Transform>("Valve Front", valveAt, new Vector3(0, 0, -1)) };
            valve.backUpTargets = new[] { Under<Transform>("Valve Back Up", valveAt, new Vector3(0, 0, -1.5f)) };
            valve.heroCameraTransform = Under<Transform>("Valve Camera", valveAt, new Vector3(3, 3, -3));
            valve.waterValveAudioSource = valveAt.gameObject.AddComponent<AudioSource>();
            valve.gateHandler = gate;
        });
        List<bool> changes = new List<bool>();
        // Records each valve state change in order. Exactly one true after the turn means it fired
        // once and switched the water on.
        CustomEvents.WaterValveStateChange += on => changes.Add(on);
        Hold(KeyCode.UpArrow, () => valve.GetComponent<ActionAreaTrigger>().playerInArea, 3);
        Tap(KeyCode.Space);
        Until(() => changes.Count > 0, 10);
        Assert.Equal(new[] { true }, changes);
        Assert.True(FlatDistance(rig.characterTransform.position, valve.animationTargets[0].position) < 0.05f);
        // The gate is still closed when the valve turns. Only the ice opens it.
        Assert.Equal(GateState.CLOSED, gate.CurrentState);
        Until(() => ice.isIce, 2);
        // Frozen with its local height at inY 0, to 3 places.
        Assert.Equal(0f, ice.transform.localPosition.y, 3);
        Until(() => gate.CurrentState == GateState.OPENING, 3);
        // The gate starts opening only once the ice is at or below openDoorY -1.
        Assert.True(ice.transform.localPosition.y <= -1f);
        Until(() => gate.CurrentState == GateState.OPEN, 2);
        // While open, only the open bounds are active.
        Assert.True(gate.gateOpenBounds[0].activeSelf && !gate.gateClosedBounds[0].activeSelf);
        Engine.RunFor(2f);
        // Two seconds later the ice has reached outY -2.
        Assert.Equal(-2f, ice.transform.localPosition.y, 3);

        // Closed from code. Then walking to the backside area and pressing action opens it from
        // behind, going to OPENING on the same frame as the tap.
        gate.Close();
        Until(() => gate.CurrentState == GateState.CLOSED, 2);
        Hold(KeyCode.UpArrow, () => backside.playerInArea, 3);
        Tap(KeyCode.Space);
        Assert.Equal(GateState.OPENING, gate.CurrentState);
        Until(() => gate.CurrentState == GateState.OPEN, 2);
    }

    // An instrument as the levels hold them: an action area that locks the player on, the player's "Play <name>"
    // animation with its noise and done events, and the instrument's own animator and sound.
    static InstrumentHandler Drum(InstrumentHandler.AudioPlayTrigger mode)
    {
        // The 3 s Play Drum clip sends InstrumentAnimators at 0.1 s, InstrumentNoiseBegin at 0.6 s
        // and InstrumentDone at 2.5 s.
        AnimationClip play = new AnimationClip("Play Drum", 3f);
        play.AddEvent(new AnimationEvent("InstrumentNoiseBegin", 0.6f));
        play.AddEvent(new AnimationEvent("InstrumentDone", 2.5f));
        play.AddEvent(new AnimationEvent("InstrumentAnimators", 0.1f));
        PhysicalCharacterCameraRigController.Instance.characterAnimator.clips.Add(play);
        InstrumentHandler drum = Place("Drum", new Vector3(0, 0, 4), 0).gameObject.AddComponent<InstrumentHandler>();
        Area(drum.gameObject, 3);
        drum.instrumentName = "Drum";
        drum.cameraMoveEnabled = false;
        Source(drum.gameObject, Clip("drum", 10));
        drum.instrumentAnimators = new[] { Under<Animator>("Drum Skin", drum.transform, Vector3.zero) };
        drum.audioPlayTrigger = mode;
        drum.audioTimeDelay = 0.3f;
        // Only the AfterLockOnComplete mode waits for a second action press to stop. Only the
        // AnimationEvent mode starts playing on the animation event.
        drum.manualStop = mode == InstrumentHandler.AudioPlayTrigger.AfterLockOnComplete;
        drum.playInstrumentsOnAnimationEvent = mode == InstrumentHandler.AudioPlayTrigger.AnimationEvent;
        return drum;
    }

    [Fact]
    public void AnInstrumentPlaysInEachAudioModeAndGivesBackInputAndBackgroundWhenDone()
    {
        foreach (InstrumentHandler.AudioPlayTrigger mode in new[] { InstrumentHandler.AudioPlayTrigger.AfterLockOnComplete, InstrumentHandler.AudioPlayTrigger.TimeDelay, InstrumentHandler.AudioPlayTrigger.AnimationEvent })
        {
            InstrumentHandler drum = null, gong = null;
            SoundManagerBase sound = null;
            // Each mode gets a fresh level, so none of the three runs shares a drum, a gong or a
            // mixer with another.
            PhysicalCharacterCameraRigController rig = StartEverest(delegate
            {
                sound = Sound();
                drum = Drum(mode);
                // An idle instrument that also waits for the animation event: only the one played answers it.
                gong = Place("Gong", new Vector3(6, 0, 4), 0).gameObject.AddComponent<InstrumentHandler>();
                gong.instrumentName = "Gong";
                gong.instrumentAnimators = new[] { Under<Animator>("Gong Disc", gong.transform, Vector3.zero) };
                gong.playInstrumentsOnAnimationEvent = true;
            });
            Hold(KeyCode.UpArrow, () => drum.GetComponent<ActionAreaTrigger>().playerInArea, 3);
            Tap(KeyCode.Space);
            Until(() => rig.characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Play Drum"), 10);
            // Time runs from when the character enters Play Drum to when the drum's AudioSource
            // starts.
            float started = Time.time;
            Until(() => drum.audioSource.isPlaying, 1);
            // Expected delays, compared to one decimal place: 0 for AfterLockOnComplete, 0.3 for
            // TimeDelay (audioTimeDelay) and 0.6 for AnimationEvent (the InstrumentNoiseBegin
            // event).
            Assert.Equal(mode == InstrumentHandler.AudioPlayTrigger.AfterLockOnComplete ? 0f : mode == InstrumentHandler.AudioPlayTrigger.TimeDelay ? 0.3f : 0.6f, Time.time - started, 1);
            Assert.False(Walks(rig));
            Assert.True(drum.instrumentAnimators[0].GetBool("Play"));
            // The gong also waits for the animation event, but its Play flag stays false because
            // only the instrument being played reacts to it.
            Assert.False(gong.instrumentAnimators[0].GetBool("Play"), mode + " leaves the idle gong alone");
            // In the manual mode, a second press stops the sound at once. In the other modes, the
            // background stays ducked to silence 1.1 s later.
            if (drum.manualStop)
            {
                Tap(KeyCode.Space);
                Assert.False(drum.audioSource.isPlaying);
            }
            else
            {
                Engine.RunFor(1.1f);
                Assert.Equal(sound.silence, Background(sound.mainMixer));
            }
            // After another 2.5 s, for every mode, the background is back at 0 and the player has
            // control again.
            Engine.RunFor(2.5f);
            Assert.Equal(0f, Background(sound.mainMixer));
            Assert.True(Walks(rig), mode + " gives back input");
        }
    }

    [Fact]
    public void LoudspeakersAndSoundAreasPlayWhenThePlayerEnters()
    {
        SoundAreaHandler area = null;
        LoudspeakerHandler speaker = null;
        StartEverest(delegate
        {
            area = Place("Sound Area", new Vector3(0, 0, 3), 0).gameObject.AddComponent<SoundAreaHandler>();
            area.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            area.audioClips = new[] { Clip("wind", 1) };
            Transform at = Place("Loudspeaker", new Vector3(0, 0, 6), 0);
            at.gameObject.AddComponent<Animator>().clips.Add(new AnimationClip("Play", 1));
            Area(at.gameObject, 3);
            speaker = at.gameObject.AddComponent<LoudspeakerHandler>();
            speaker.audioClips = new[] { Clip("announcement", 1) };
        });
        // The sound area's trigger sphere is 3 units ahead. Walking into it plays its single clip.
        Hold(KeyCode.UpArrow, () => area.audioSource.isPlaying, 3);
        Assert.Equal(area.audioClips[0], area.audioSource.clip);
        Hold(KeyCode.UpArrow, () => speaker.audioSource.isPlaying, 3);
        Assert.True(speaker.speakerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Play"));
        // While the announcement plays, the loudspeaker's area trigger is off. It is back on
        // within 2 s of the 1 s clip and by then the sound has stopped.
        Assert.False(speaker.areaTrigger.enabled);
        Until(() => speaker.areaTrigger.enabled, 2);
        Assert.False(speaker.audioSource.isPlaying);
    }

    [Fact]
    public void ATranslateBubblePopsBurstsShowsItsTextAndComesBack()
    {
        TranslateBubble bubble = null;
        StartEverest(delegate
        {
            Transform at = Place("Bubble", new Vector3(0, 0, 4), 0);
            Area(at.gameObject, 3);
            at.gameObject.AddComponent<SphereCollider>().radius = 0.3f;
            at.gameObject.AddComponent<AudioSource>();
            bubble = at.gameObject.AddComponent<TranslateBubble>();
            bubble.bubbleAnimator = Under<Animator>("Bubble Model", at, Vector3.up * 3);
            bubble.spriteAnimator = Under<Animator>("Burst", at, Vector3.up * 3);
            // The burst and the text start hidden. The fact checks that the bubble shows them and
            // hides them again.
            bubble.spriteAnimator.gameObject.SetActive(false);
            bubble.textAnimator = Under<Animator>("Text", at, Vector3.up * 3);
            bubble.textAnimator.gameObject.SetActive(false);
            AnimationClip textIn = new AnimationClip("Pop", 1);
            // The text's Pop clip fires Face with EyesOpen 0.1 s in. The face tile is read shortly
            // after the talk sound starts.
            textIn.AddEvent(new AnimationEvent("Face", 0.1f) { stringParameter = "EyesOpen" });
            bubble.textAnimator.clips.Add(textIn);
            TranslateBubbleFaceAnimation face = bubble.textAnimator.gameObject.AddComponent<TranslateBubbleFaceAnimation>();
            face.materialMesh = bubble.textAnimator.gameObject.AddComponent<SkinnedMeshRenderer>();
            face.materialMesh.sharedMaterial = new Material(Shader.Find("Bubble Face"));
            bubble.talkSource = Source(Under<Transform>("Talk", at, Vector3.zero).gameObject, Clip("talk", 1));
            Source(at.gameObject, Clip("pop", 0.5f));
        });
        ActionAreaTrigger area = bubble.GetComponent<ActionAreaTrigger>();
        Hold(KeyCode.UpArrow, () => area.playerInArea, 3);
        Tap(KeyCode.Space);
        Until(() => bubble.popSource.isPlaying, 1);
        // Right after the pop, the bubble model is hidden, the burst shows and the area no longer
        // reacts.
        Assert.True(!bubble.bubbleAnimator.gameObject.activeSelf && bubble.spriteAnimator.gameObject.activeSelf && !area.TriggerActive);
        Until(() => bubble.talkSource.isPlaying, 1);
        Engine.RunFor(0.2f);
        Material face = bubble.textAnimator.GetComponent<SkinnedMeshRenderer>().material;
        // Tile row 1, column 0 is what EyesOpen sets on the text's face material.
        Assert.Equal(1, face.GetInt("_TileRow"));
        Assert.Equal(0, face.GetInt("_TileCol"));
        // Once the text hides, the burst and the sphere collider are off as well. Then the bubble
        // model and its collider come back, and finally the area becomes active again.
        Until(() => !bubble.textAnimator.gameObject.activeSelf, 2);
        Assert.False(bubble.spriteAnimator.gameObject.activeSelf || bubble.sphereCollider.enabled);
        Until(() => bubble.bubbleAnimator.gameObject.activeSelf && bubble.sphereCollider.enabled, 4);
        Until(() => area.TriggerActive, 1);
    }

    [Fact]
    public void AFacePoseAnimationEventSetsTheYetiFaceTile()
    {
        FacePoseHandler face = null;
        PhysicalCharacterCameraRigController rig = StartEverest(delegate
        {
            Animator yeti = PhysicalCharacterCameraRigController.Instance.characterAnimator;
            AnimationClip worry = new AnimationClip("Worry", 1);
            worry.AddEvent(new AnimationEvent("FacePose", 0.2f) { stringParameter = "Worried" });
            yeti.clips.Add(worry);
            face = yeti.gameObject.AddComponent<FacePoseHandler>();
            face.yetiMesh = Under<SkinnedMeshRenderer>("Yeti Mesh", yeti.transform, Vector3.zero);
            face.yetiMesh.sharedMaterial = new Material(Shader.Find("Yeti Face"));
        });
        // The trigger shares the Worry clip's name. Its FacePose event with "Worried" fires 0.2 s
        // in, before the half second that follows.
        rig.characterAnimator.SetTrigger("Worry");
        Engine.RunFor(0.5f);
        Assert.Equal(YetiFacePose.Worried, face.pose);
        // Worried puts the yeti face material on tile row 1, column 1.
        Assert.Equal(1f, face.faceMaterial.GetFloat("_TileRow"));
        Assert.Equal(1f, face.faceMaterial.GetFloat("_TileCol"));
    }
}
