/*
 * Three facts build a rig with Rig, add scene objects and components by hand, drive input, then
 * check animator parameters, audio sources, camera placement and raised events. Sound makes a
 * silent mono clip on a new source that does not play on awake. Steps advances frame by frame and
 * collects the names of the clips its source plays. The sea fact replaces the character's terrain
 * surface provider with a sea map and links a globe collider, the walk handler and the water
 * sounds. The footstep fact adds a looping clip with paired footstep events and an action area,
 * and the camera fact adds an override area.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GameStart;

// In the world: swimming in the globe's sea, footsteps and the action icon, a camera override area.
public class PlayerWorldTests
{
    // The clips a source starts over the given time, in order of name.
    static string[] Steps(AudioSource source, float seconds)
    {
        // A SortedSet keeps each clip name once however many frames it plays, and the result is in
        // sorted order whichever foot came first.
        SortedSet<string> clips = new SortedSet<string>();
        // The step is Time.deltaTime, so the number of frames follows the engine's frame time; the
        // source is sampled after each step.
        for (float t = 0; t < seconds; t += Time.deltaTime)
        {
            Engine.Step();
            if (source.isPlaying) clips.Add(source.clip.name);
        }
        return new List<string>(clips).ToArray();
    }

    static AudioSource Sound(GameObject go, string clip, float seconds)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.playOnAwake = false;
        // Length in samples is seconds times the 44100 Hz rate, e.g. 0.5 s gives 22050 samples,
        // mono and not streamed.
        source.clip = AudioClip.Create(clip, (int)(seconds * 44100), 1, 44100, false);
        return source;
    }

    // On the globe the character's surface type comes from the sea map (GlobeAreaSurfaceType, in place of the
    // mountain's terrain provider) and the globe collider sinks by the sea's depth (PlayerColliderController).
    [Fact]
    public void WalkingIntoTheSeaSwimsWithSplashAndWadingAndWalkingOutWalksAgain()
    {
        PhysicalCharacterCameraRigController rig = Rig(new Vector3(0, 50, 0));
        Object.DestroyImmediate(rig.characterSurfaceTransform.GetComponent<TerrainSurfaceTypeProvider>());
        GlobeAreaSurfaceType sea = rig.characterSurfaceTransform.gameObject.AddComponent<GlobeAreaSurfaceType>();
        // A 1 by 180 map: rows 1 through 175 get red 0.45, and row 0 and rows 176 to 179 are left
        // clear.
        sea.surfaceTypeMap = new Texture2D(1, 180);
        for (int row = 0; row < 180; row++)
            sea.surfaceTypeMap.SetPixel(0, row, row > 0 && row < 176 ? new Color(0.45f, 0, 0, 1) : Color.clear);
        SharedProperties shared = new GameObject("Shared Properties").AddComponent<SharedProperties>();
        SphereCollider globe = new GameObject("Globe").AddComponent<SphereCollider>();
        globe.gameObject.layer = LayerMask.NameToLayer("World");
        globe.radius = 1;
        globe.transform.localScale = Vector3.one * shared.EarthSize;
        PlayerColliderController floor = globe.gameObject.AddComponent<PlayerColliderController>();
        floor.globeAreaSurfaceType = sea;
        floor.sharedProperties = shared;
        // maxWaterDepthOffset is 2 here; the fact expects the character 49.1 from the centre while
        // swimming and 50 again once back on land.
        floor.maxWaterDepthOffset = 2;
        CharacterDefaultMoveHandler walk = (CharacterDefaultMoveHandler)rig.characterDefaultMoveHandler;
        walk.onGlobe = true;
        walk.globeCenter = globe.transform;
        WaterSoundsManager sounds = new GameObject("Water Sounds").AddComponent<WaterSoundsManager>();
        sounds.splashAudioSource = Sound(sounds.gameObject, "splash", 0.5f);
        sounds.movingInWaterAudioSource = Sound(sounds.gameObject, "wading", 2);
        sounds.movingInWaterAudioSource.loop = true;
        List<bool> events = new List<bool>();
        // Each water state change is stored as a bool, so the list also checks order: true on
        // entering and false on leaving.
        CustomEvents.PlayerWaterStateChange += inWater => events.Add(inWater);
        Animator animator = rig.characterAnimator;

        Engine.RunFor(1);
        Assert.False(animator.GetBool("InWater") || sounds.movingInWaterAudioSource.isPlaying);
        Input.Press(KeyCode.UpArrow);
        // Holds forward until the first state change is recorded; the animator's InWater and the
        // splash must then be on together.
        RunUntil(() => events.Count == 1, 1);
        Assert.True(animator.GetBool("InWater") && sounds.splashAudioSource.isPlaying);
        Engine.RunFor(0.1f);
        // A tenth of a second later the wading loop must be playing at full volume 1.
        Assert.True(sounds.movingInWaterAudioSource.isPlaying && sounds.movingInWaterAudioSource.volume == 1);
        Input.Release(KeyCode.UpArrow);
        Engine.RunFor(0.5f);
        // Once released, SwimBlend sits at 0.5 to two decimals and the wading loop is stopped, so
        // wading follows movement and not merely being in water.
        Assert.Equal(0.5f, animator.GetFloat("SwimBlend"), 2);
        Assert.Equal(49.1f, rig.characterTransform.position.magnitude, 1);
        Assert.False(sounds.movingInWaterAudioSource.isPlaying);
        // Walking back out with DownArrow must give the second event, false.
        Input.Press(KeyCode.DownArrow);
        RunUntil(() => events.Count == 2, 2);
        Input.Release(KeyCode.DownArrow);
        Engine.RunFor(0.5f);
        Assert.Equal(new[] { true, false }, events);
        Assert.False(animator.GetBool("InWater"));
        Assert.Equal(50f, rig.characterTransform.position.magnitude, 1);
    }

    // The locomotion blend plays the walk and run clips together: each step sends both footstep events, and the
    // handler keeps the one that matches the d-pad's deflection. The action icon follows the handler on top.
    [Fact]
    public void FootstepsPlayTheWalkOrRunClipByDeflectionAndTheActionIconFollowsTheHandler()
    {
        PhysicalCharacterCameraRigController rig = Rig(Vector3.zero);
        Scenes.Ground("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        GameObject yeti = rig.characterObject;
        FootstepHandler steps = yeti.AddComponent<FootstepHandler>();
        AudioSource feet = yeti.AddComponent<AudioSource>();
        // Four distinct clips of 0.1 s (4410 samples at 44100 Hz), so Steps can tell by name which
        // foot and gait played.
        steps.walkLeftFootSfx = AudioClip.Create("walk left", 4410, 1, 44100, false);
        steps.walkRightFootSfx = AudioClip.Create("walk right", 4410, 1, 44100, false);
        steps.runLeftFootSfx = AudioClip.Create("run left", 4410, 1, 44100, false);
        steps.runRightFootSfx = AudioClip.Create("run right", 4410, 1, 44100, false);
        // A 0.6 s loop fires both left events at 0.1 s and both right events at 0.4 s, so each
        // step offers a walk and a run clip together.
        AnimationClip locomotion = new AnimationClip("Locomotion", 0.6f);
        locomotion.wrapMode = WrapMode.Loop;
        locomotion.AddEvent(new AnimationEvent("Footstep", 0.1f) { stringParameter = "WalkLeft" });
        locomotion.AddEvent(new AnimationEvent("Footstep", 0.1f) { stringParameter = "RunLeft" });
        locomotion.AddEvent(new AnimationEvent("Footstep", 0.4f) { stringParameter = "WalkRight" });
        locomotion.AddEvent(new AnimationEvent("Footstep", 0.4f) { stringParameter = "RunRight" });
        rig.characterAnimator.clips.Add(locomotion);
        ActionAreaTrigger area = new GameObject("Lever").AddComponent<ActionAreaTrigger>();
        area.transform.position = new Vector3(0, 0, 30);
        area.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        area.GetComponent<SphereCollider>().radius = 3;
        area.icon = ActionButtonIcon.Use;
        rig.uiManager.useTexture = new Texture2D(2, 2);

        Engine.RunFor(0.5f);
        // Before any area is entered the action icon shows the jump texture.
        Assert.Same(rig.uiManager.jumpTexture, rig.uiManager.actionIcon.texture);
        rig.characterAnimator.Play("Locomotion");
        // The held mouse at 120,150 gives the smaller deflection: over 1.2 s, two loops of the 0.6
        // s clip, only the walk clips may play.
        Input.mousePosition = new Vector3(120, 150, 0);
        Input.Press(KeyCode.Mouse0);
        Assert.Equal(new[] { "walk left", "walk right" }, Steps(feet, 1.2f));
        Input.Release(KeyCode.Mouse0);
        Engine.Step();
        Input.Press(KeyCode.UpArrow);
        // With the arrow key held, 0.6 s is one loop, and it must give the run clips only.
        Assert.Equal(new[] { "run left", "run right" }, Steps(feet, 0.6f));
        // Keeps walking from z 0 toward the lever at z 30, whose trigger radius is 3, until the
        // area reports the player inside.
        RunUntil(() => area.playerInArea, 3);
        Input.Release(KeyCode.UpArrow);
        Engine.RunFor(0.1f);
        // Inside the area the icon shows the use texture and stays enabled.
        Assert.Same(rig.uiManager.useTexture, rig.uiManager.actionIcon.texture);
        Assert.True(rig.uiManager.actionIcon.enabled);
    }

    // The area's trigger puts its camera goal on top of the stack; the move handler's seeker takes the camera there.
    [Fact]
    public void EnteringACameraOverrideAreaMovesTheCameraToItAndLeavingGivesItBack()
    {
        PhysicalCharacterCameraRigController rig = Rig(Vector3.zero);
        Scenes.Ground("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        CameraOverrideArea area = new GameObject("Bridge View").AddComponent<CameraOverrideArea>();
        // The 10 by 4 by 6 box centred at z 12 covers z 9 to 15; the override camera sits at (20,
        // 6, 12) and looks at the area's own centre.
        area.transform.position = new Vector3(0, 1, 12);
        area.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        area.GetComponent<BoxCollider>().size = new Vector3(10, 4, 6);
        area.cameraPosition = new GameObject("Override Camera").transform;
        area.cameraPosition.position = new Vector3(20, 6, 12);
        area.cameraLookAt = area.transform;
        Transform camera = rig.cameraObject.transform;

        Engine.RunFor(0.5f);
        // The default camera offset, kept to compare against once the player has left the area.
        Vector3 behind = camera.position - rig.characterTransform.position;
        Input.Press(KeyCode.UpArrow);
        // Stops just past z 10, inside the box.
        RunUntil(() => rig.characterTransform.position.z > 10, 2);
        Input.Release(KeyCode.UpArrow);
        Engine.RunFor(2);
        // Two seconds later the camera must be within 0.01 of the override point and face the area
        // centre within half a degree.
        Assert.True(Vector3.Distance(area.cameraPosition.position, camera.position) < 0.01f, "camera at " + camera.position);
        Assert.True(Vector3.Angle(area.transform.position - camera.position, camera.forward) < 0.5f);
        Input.Press(KeyCode.UpArrow);
        // Past z 20 the player is well clear of the box, which ends at z 15.
        RunUntil(() => rig.characterTransform.position.z > 20, 2);
        Input.Release(KeyCode.UpArrow);
        Engine.RunFor(2);
        // Two seconds after leaving, the camera's offset from the player must match the one taken
        // before entering, within 0.1.
        Assert.True(Vector3.Distance(behind, camera.position - rig.characterTransform.position) < 0.1f, "camera at " + camera.position);
    }
}
