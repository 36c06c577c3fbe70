/*
 * Facts for the trampoline, balloon and umbrella, each on a rig from Rig with the ride's objects
 * built by hand. Press holds a key for 0.05 s of engine time. Trampoline makes a tagged 3.6 by 3.6
 * pad with an animator and a handler. Part makes a named child with one component. Balloon builds
 * the balloon hierarchy and sets its ride parameters. Each fact subscribes to the ride's
 * CustomEvents, drives input, and checks event order, heights, render settings and where objects
 * end up parented. The balloon fact also puts a spare balloon under an inactive holder as
 * BalloonsController's prefab, and a popped balloon's slot is later refilled with a new one.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GameStart;

// Trampoline, balloon and umbrella, each started as the game starts it on the rig of Scenes.ComposeRig.
public partial class RideTests
{
    static void Press(KeyCode key)
    {
        Input.Press(key);
        Engine.RunFor(0.05f);
        Input.Release(key);
    }

    static TrampolineHandler Trampoline(string name, Vector3 centre)
    {
        // The pad's centre is raised 0.25 so its 0.5-high box rests on the given point with its
        // top at centre.y + 0.5; half its width, 1.8, is the divisor in the power check below.
        GameObject tramp = Scenes.Ground(name, centre + new Vector3(0, 0.25f, 0), new Vector3(3.6f, 0.5f, 3.6f));
        tramp.tag = "Trampoline";
        tramp.AddComponent<Animator>();
        return tramp.AddComponent<TrampolineHandler>();
    }

    [Fact]
    public void BouncingOverThreeTrampolinesPowersEachBounceByItsCentreDistanceAndReachesTheGoal()
    {
        PhysicalCharacterCameraRigController rig = Rig(new Vector3(0, 2, 0));
        Scenes.Ground("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        // Pads at z 0, 5 and 10, five apart, each reaching 1.8 either side of its centre.
        TrampolineHandler[] tramps = { Trampoline("Trampoline A", Vector3.zero), Trampoline("Trampoline B", new Vector3(0, 0, 5)), Trampoline("Trampoline C", new Vector3(0, 0, 10)) };
        CharacterTrampolineMoveHandler bounce = rig.characterTransform.gameObject.AddComponent<CharacterTrampolineMoveHandler>();
        bounce.raycastLayerMask = Utils.worldRayCastMask | Utils.envObjectsRayCastMask;
        bounce.trampolineAudioSource = rig.characterTransform.gameObject.AddComponent<AudioSource>();
        List<int> counts = new List<int>();
        List<Vector3> launches = new List<Vector3>();
        float[] tops = new float[3];
        int goals = 0, bounces = 0;
        // bounces counts only tracking events labelled trampoline; each TrampolineUnique stores
        // its count together with the character's position at that moment, which serves as the
        // launch point.
        CustomEvents.TrackingEvent += (category, action, label, value) => bounces += label == "trampoline" ? 1 : 0;
        CustomEvents.TrampolineUnique += (h, count) => { counts.Add(count); launches.Add(rig.characterTransform.position); };
        CustomEvents.TrampolineGoal += h => goals++;
        // track raises the peak above the latest launch point and reports whether the goal has
        // fired; calling it inside every RunUntil condition samples each frame.
        System.Func<bool> track = delegate
        {
            // i is the latest launch; before the first TrampolineUnique it is -1 and nothing is
            // updated.
            int i = launches.Count - 1;
            if (i >= 0) tops[i] = Mathf.Max(tops[i], rig.characterTransform.position.y - launches[i].y);
            return goals == 1;
        };
        // Forward while the d-pad is held, up to the given z (with no input the bounce keeps no forward speed).
        System.Action<float> toward = delegate (float z)
        {
            Input.Press(KeyCode.UpArrow);
            RunUntil(() => { track(); return rig.characterTransform.position.z > z; }, 3);
            Input.Release(KeyCode.UpArrow);
        };

        // The character starts 2 above pad A and drops onto it; with no input it bounces in place,
        // so by the second tracked bounce only one unique count may exist.
        RunUntil(() => track() || bounces == 2, 15);
        Assert.Equal(new[] { 1 }, counts);
        // Leans forward to z 3.5, toward pad B at z 5, then waits for the second unique pad.
        toward(3.5f);
        RunUntil(() => track() || counts.Count == 2, 15);
        toward(9);
        RunUntil(track, 15);
        Assert.Equal(new[] { 1, 2, 3 }, counts);
        // Only the first two bounces are checked, each against its own launch. Power is 1 minus
        // the flat distance from the pad centre over 1.8, clamped, so 0.9 off-centre gives 0.5.
        // Speed is the force blended by power divided by mass. The rise v²/(2·9.81) may fall 10%
        // short or run 2% over.
        for (int i = 0; i < 2; i++)
        {
            Vector3 off = launches[i] - tramps[i].transform.position;
            float power = 1 - Mathf.Clamp01(new Vector2(off.x, off.z).magnitude / 1.8f);
            float speed = (bounce.minJumpForce + (bounce.maxJumpForce - bounce.minJumpForce) * power) / rig.characterRigidBody.mass;
            Assert.InRange(tops[i], 0.9f * speed * speed / 19.62f, 1.02f * speed * speed / 19.62f);
            // Pad A is met almost dead centre by the straight drop, giving power over 0.95; pad B
            // is reached with forward drift, giving power under 0.7.
            Assert.True(i == 0 ? power > 0.95f : power < 0.7f, "power " + power);
        }
        // Carries on past pad C to z 13; the ride is over when the move mode is Default again,
        // with the character grounded beyond pad C's far edge at 11.8.
        toward(13);
        RunUntil(() => rig.MoveMode == MoveMode.Default, 15);
        Assert.True(rig.characterTransform.position.z > 11.8f && rig.OnGround);
    }

    static T Part<T>(string name, Transform parent, Vector3 localPosition) where T : Component
    {
        GameObject go = new GameObject(name);
        // SetParent with false keeps the child's local values, so the local position set next is
        // relative to the parent; with a null parent the object stays at the scene root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go.AddComponent<T>();
    }

    // A balloon as its prefab holds it: the root facing the camera, the grab area, the lock-on point, and the balloon
    // itself (its ride controller, animator and sounds, the burst sprite) that the character carries away.
    static CharacterBalloonController Balloon(Transform parent, Vector3 position)
    {
        FaceCamera root = Part<FaceCamera>("Balloon", parent, Vector3.zero);
        root.transform.position = position;
        // A radius-4 trigger on the root forms the grab area.
        root.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        root.GetComponent<SphereCollider>().radius = 4;
        Transform balloonRoot = Part<Transform>("Balloon Root", root.transform, Vector3.zero);
        // The body sits 3 above its root, with the lock target left at the root's origin.
        CharacterBalloonController balloon = Part<CharacterBalloonController>("Balloon Body", balloonRoot, Vector3.up * 3);
        ActionAreaTrigger area = root.gameObject.AddComponent<ActionAreaTrigger>();
        area.triggerTarget = balloon.gameObject;
        area.removeHandlerOnTrigger = true;
        balloon.prefabRoot = root.transform;
        balloon.balloonRoot = balloonRoot;
        balloon.lockTarget = Part<Transform>("Lock Target", root.transform, Vector3.zero);
        balloon.gameObject.AddComponent<MeshRenderer>();
        balloon.gameObject.AddComponent<Animator>();
        balloon.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "idle" };
        balloon.grabSfx = new AudioClip { name = "grab" };
        balloon.landSfx = new AudioClip { name = "land" };
        balloon.diveSfx = new AudioClip { name = "dive" };
        balloon.burstSprite = Part<FaceCameraBillboard>("Burst", balloon.transform, Vector3.zero).gameObject;
        balloon.burstSprite.AddComponent<SpriteRenderer>().enabled = false;
        balloon.burstSprite.AddComponent<Animator>();
        // The ride climbs to maxHeight 20 at riseSpeed 10, so about 2 s, and after the pop falls
        // with acceleration 10 up to a speed of 20.
        balloon.balloonParameters.maxHeight = 20;
        balloon.balloonParameters.riseSpeed = 10;
        balloon.balloonParameters.fallAcceleration = 10;
        balloon.balloonParameters.maxFallSpeed = 20;
        balloon.balloonParameters.landAnimationTime = 0.5f;
        return balloon;
    }

    [Fact]
    public void TheBalloonLiftsSteersPopsFallsAndLandsWithBordersShownAndRespawns()
    {
        PhysicalCharacterCameraRigController rig = Rig(new Vector3(0, 50, 0));
        SphereCollider globe = Part<SphereCollider>("Globe", null, Vector3.zero);
        globe.gameObject.layer = LayerMask.NameToLayer("World");
        // A globe of radius 50 centred at the origin; the start at y 50 is on its surface.
        globe.radius = 50;
        new GameObject("SharedProperties").AddComponent<SharedProperties>();
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false); // a prefab is no live part of the scene: its stand-in waits under an inactive holder
        BalloonsController balloons = new GameObject("Balloons").AddComponent<BalloonsController>();
        balloons.balloonPrefab = Balloon(prefabs.transform, Vector3.zero).prefabRoot.gameObject;
        // Direction (0, 50, 4) scaled to 50 puts the live balloon on the surface, about 4 units
        // ahead of the start.
        CharacterBalloonController balloon = Balloon(balloons.transform, new Vector3(0, 50, 4).normalized * 50);
        BordersController borders = new GameObject("Borders").AddComponent<BordersController>();
        // The label and the mesh under Borders each get their own material, so their colour alpha
        // can be read: 1 at full height and 0 after landing.
        MeshRenderer label = Part<MeshRenderer>("France", Part<Transform>("Labels", borders.transform, Vector3.zero), Vector3.up * 50);
        label.gameObject.AddComponent<MeshFilter>();
        Material labels = label.sharedMaterial = new Material((Shader)null);
        Material meshes = Part<MeshRenderer>("France", Part<Transform>("Meshes", borders.transform, Vector3.zero), Vector3.up * 50).sharedMaterial = new Material((Shader)null);
        // Fog starts at 0.01; at height it must equal the balloon's maxHeightFogDensity and after
        // landing return to exactly 0.01.
        RenderSettings.fogDensity = 0.01f;
        CharacterDefaultMoveHandler walk = (CharacterDefaultMoveHandler)rig.characterDefaultMoveHandler;
        walk.onGlobe = true;
        walk.globeCenter = globe.transform;
        List<string> events = new List<string>();
        float popTime = 0;
        CustomEvents.BalloonRideGrabComplete += d => events.Add("grab");
        CustomEvents.BalloonRidePop += d => { events.Add("pop"); popTime = Time.time; };
        CustomEvents.BalloonRideTriggerLandAnimation += d => events.Add("land");
        CustomEvents.BalloonRideEnd += d => events.Add("end");
        GameObject first = balloon.prefabRoot.gameObject;

        Engine.RunFor(0.5f);
        // The first Space waits for the grab event and the second starts the rise; four seconds
        // later the character is 70 from the centre, radius 50 plus maxHeight 20.
        Press(KeyCode.Space);
        RunUntil(() => events.Count == 1, 10);
        Press(KeyCode.Space);
        Engine.RunFor(4);
        Assert.Equal(new[] { "grab" }, events);
        Assert.Equal(70, rig.characterTransform.position.magnitude, 1);
        Assert.Equal(balloon.maxHeightFogDensity, RenderSettings.fogDensity, 5);
        Assert.True(labels.color.a == 1 && meshes.color.a == 1);
        Vector3 before = rig.characterTransform.position;
        Input.Press(KeyCode.UpArrow);
        Input.Press(KeyCode.RightArrow);
        Engine.RunFor(1);
        Input.Release(KeyCode.UpArrow);
        Input.Release(KeyCode.RightArrow);
        // Up and right held together for a second must turn the target's yaw past 10 degrees and
        // carry the character more than 5.
        Assert.True(rig.targetTransform.eulerAngles.y > 10 && Vector3.Distance(before, rig.characterTransform.position) > 5);
        // Space at height pops the balloon: the events must then come pop, land, end, leaving the
        // character back on the surface, 50 from the centre.
        Press(KeyCode.Space);
        RunUntil(() => events.Contains("end"), 10);
        Assert.Equal(new[] { "grab", "pop", "land", "end" }, events);
        Assert.Equal(50, rig.characterTransform.position.magnitude, 0);
        Assert.True(RenderSettings.fogDensity == 0.01f && labels.color.a == 0 && meshes.color.a == 0);
        // Straight after the ride the slot still holds the first balloon. Between 4.95 and 5.1 s
        // after the pop it is replaced: the old object compares equal to null once destroyed, and
        // the new one holds a balloon controller.
        Assert.Same(first, balloons.balloons[0]);
        RunUntil(() => balloons.balloons[0] != first, 5);
        Assert.InRange(Time.time - popTime, 4.95f, 5.1f);
        Assert.True(first == null && balloons.balloons[0].GetComponentInChildren<CharacterBalloonController>() != null);
    }

    // Both umbrella controllers run the ride; only the rigid-body one lifts the character's body itself.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheUmbrellaLiftsOffTurnsDropsAndLandsThenGoesBackToItsPlace(bool rigidBody)
    {
        PhysicalCharacterCameraRigController rig = Rig(Vector3.zero);
        Scenes.Ground("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        // The stand sits at z 3 with a radius-3 trigger; the umbrella hangs from it at local zero,
        // where it must be again at the end.
        ActionAreaTrigger area = Part<ActionAreaTrigger>("Umbrella Stand", null, new Vector3(0, 0, 3));
        area.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        area.GetComponent<SphereCollider>().radius = 3;
        area.removeHandlerOnTrigger = true;
        Transform stand = area.transform, umbrella = Part<Animator>("Umbrella", stand, Vector3.zero).transform;
        area.triggerTarget = umbrella.gameObject;
        // The parameter picks the controller; both expose an umbrellaState whose height, falling
        // and complete fields drive the checks below.
        Component ride = umbrella.gameObject.AddComponent(rigidBody ? typeof(CharacterUmbrellaController) : typeof(UmbrellaHandler));
        BalloonState state = rigidBody ? ((CharacterUmbrellaController)ride).umbrellaState : ((UmbrellaHandler)ride).umbrellaState;
        AnimationClip grab = new AnimationClip("Umbrella Grab", 1);
        // UmbrellaLiftOff fires at the end of the 1 s grab clip.
        grab.AddEvent(new AnimationEvent("UmbrellaLiftOff", 1));
        rig.characterAnimator.clips.Add(grab);
        Transform model = rig.characterAnimator.transform;

        Engine.RunFor(0.5f);
        Press(KeyCode.Space);
        // Waits for the umbrella to be reparented to the body or its model; the character must
        // then stand at z 3, on the stand.
        RunUntil(() => umbrella.parent == rig.characterTransform || umbrella.parent == model, 10);
        Assert.Equal(3, rig.characterTransform.position.z, 1);
        Engine.RunFor(3);
        float height = state.height;
        // After 3 s the state height is over 15, with the camera more than 10 above it and a field
        // of view over 65.
        Assert.True(height > 15 && rig.cameraObject.transform.position.y > height + 10 && rig.cameraObject.fieldOfView > 65, "height " + height);
        // To the nearest unit, the rigid-body controller raises the body to the state height while
        // the other leaves it at 0.
        Assert.Equal(rigidBody ? height : 0, rig.characterTransform.position.y, 0);
        Input.Press(KeyCode.RightArrow);
        Engine.RunFor(1);
        Input.Release(KeyCode.RightArrow);
        // One second of right turns the yaw to between 60 and 100 degrees.
        Assert.InRange(rig.targetTransform.eulerAngles.y, 60, 100);
        Press(KeyCode.Space);
        // A single Space sets falling at once and detaches the umbrella from both the model and
        // the body.
        Assert.True(state.falling && umbrella.parent != model && umbrella.parent != rig.characterTransform);
        RunUntil(() => state.complete, 10);
        Engine.RunFor(1);
        Assert.InRange(rig.cameraObject.transform.position.y, 9, 11);
        // One second after complete, the camera is back between 9 and 11, the umbrella at local
        // zero under the stand and the body below 0.1.
        Assert.True(umbrella.parent == stand && umbrella.localPosition == Vector3.zero && rig.characterTransform.position.y < 0.1f);
        Input.Press(KeyCode.UpArrow);
        Engine.RunFor(0.5f);
        // Forward input after the turn must carry the character past x 3.5, showing the default
        // walk has control again.
        Assert.True(rig.characterTransform.position.x > 3.5f, "walks on " + rig.characterTransform.position);
    }
}
