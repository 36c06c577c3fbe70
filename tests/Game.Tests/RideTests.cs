/*
 * Facts for ice skate, sled, jetpack and hang glider, each assembling the ride's objects on a rig
 * from Rig. Clip adds an animator clip with its events spread evenly over its length. OnBody adds
 * a handler to the character body with the world and environment ray masks. Pickup builds an
 * action area whose trigger goes to the character and to an icon, and Tap holds a key for 0.1 s.
 * Top tests which handler heads the rig's character orientation stack, and every fact uses it to
 * tell when a ride starts and ends. The facts drive keys, wait with RunUntil, and check positions,
 * speeds, jump peaks, the gauge angle and whether pickups and models are shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static GameStart;

// Hang glide, jetpack, sled and ice skate, each started as the game starts it on the rig of Scenes.ComposeRig.
public partial class RideTests
{
    // A clip on the animator whose events fall evenly over its length, the last at its end.
    static void Clip(Animator animator, string name, float length, params string[] events)
    {
        AnimationClip clip = new AnimationClip(name, length);
        // Event i of n sits at length·(i+1)/n, so four events on a 1.2 s clip fall at 0.3, 0.6,
        // 0.9 and 1.2, and one event sits at the very end.
        for (int i = 0; i < events.Length; i++) clip.AddEvent(new AnimationEvent(events[i], length * (i + 1) / events.Length));
        animator.clips.Add(clip);
    }

    static T OnBody<T>(PhysicalCharacterCameraRigController rig) where T : CharacterBaseMoveHandler
    {
        T handler = rig.characterTransform.gameObject.AddComponent<T>();
        handler.raycastLayerMask = Utils.worldRayCastMask | Utils.envObjectsRayCastMask;
        return handler;
    }

    static bool Top(PhysicalCharacterCameraRigController rig, object handler)
    {
        // An empty stack gives false instead of indexing past its end; with object operands the
        // comparison is by reference.
        return rig.stackInputHandler.characterOrientationStack.Count > 0 && rig.stackInputHandler.characterOrientationStack[0] == handler;
    }

    // A pickup as the mountain holds one: a trigger area the action button fires, handing the trigger to the
    // character's ride handler and to the icon on it, with the icon's renderer, collider and shadow.
    static GameObject Pickup<T>(PhysicalCharacterCameraRigController rig, Vector3 position) where T : MonoBehaviour
    {
        GameObject area = new GameObject("Pickup Area");
        area.transform.position = position;
        BoxCollider box = area.AddComponent<BoxCollider>();
        box.isTrigger = true;
        // A 4-unit trigger box centred on the given point; the icon is a child at local zero with
        // a renderer, a trigger sphere and a Projector child, and T is added last.
        box.size = new Vector3(4, 4, 4);
        GameObject icon = new GameObject("Icon");
        icon.transform.SetParent(area.transform, false);
        icon.AddComponent<MeshRenderer>();
        icon.AddComponent<SphereCollider>().isTrigger = true;
        new GameObject("Icon Shadow").AddComponent<Projector>().transform.SetParent(icon.transform, false);
        icon.AddComponent<T>();
        ActionAreaTrigger trigger = area.AddComponent<ActionAreaTrigger>();
        // The trigger targets the character body and, as an additional target, the icon; the facts
        // check that the icon's renderer and collider go off during the ride and come back after
        // it.
        trigger.triggerTarget = rig.characterTransform.gameObject;
        trigger.additionalTargets = new GameObject[] { icon };
        trigger.removeHandlerOnTrigger = true;
        trigger.vibrateOnEnter = false;
        return icon;
    }

    static void Tap(KeyCode key)
    {
        Input.Press(key);
        Engine.RunFor(0.1f);
        Input.Release(key);
    }

    [Fact]
    public void SteppingOntoIceSkatesSkidStopsJumpsAndLeavingTheIceWalksAgain()
    {
        PhysicalCharacterCameraRigController rig = Rig(Vector3.zero);
        // Ground spans z -200 to 10, the Ice-tagged pond z 10 to 50 and the far shore z 50 to 200,
        // all with their tops at y 0.
        Scenes.Ground("Ground", new Vector3(0, -0.5f, -95), new Vector3(400, 1, 210));
        Scenes.Ground("Pond", new Vector3(0, -0.5f, 30), new Vector3(400, 1, 40)).tag = "Ice";
        Scenes.Ground("Far Shore", new Vector3(0, -0.5f, 125), new Vector3(400, 1, 150));
        CharacterIceSkateMoveHandler skate = OnBody<CharacterIceSkateMoveHandler>(rig);
        skate.iceSkateLeft = new GameObject("Left Skate");
        skate.iceSkateRight = new GameObject("Right Skate");
        skate.iceSkateLeftTrail = skate.iceSkateLeft.AddComponent<PigeonCoopToolkit.Effects.Trails.Trail>();
        skate.iceSkateRightTrail = skate.iceSkateRight.AddComponent<PigeonCoopToolkit.Effects.Trails.Trail>();
        // One audio source fills all four of the skate's sound slots.
        skate.eventAudioSource = skate.loopAudioSource = skate.firstStepSource = skate.secondStepSource = rig.characterTransform.gameObject.AddComponent<AudioSource>();
        IceHandler ice = new GameObject("Ice Handler").AddComponent<IceHandler>();
        // IceHandler gets the default and skate handlers and the terrain surface provider; the
        // fact expects the skate handler on top while the character is over the Ice-tagged ground.
        ice.defaultMoveHandler = (CharacterDefaultMoveHandler)rig.characterDefaultMoveHandler;
        ice.iceMoveHandler = skate;
        ice.surfaceTypeProvider = rig.characterSurfaceTransform.GetComponent<TerrainSurfaceTypeProvider>();
        Clip(rig.characterAnimator, "Ice Skate Stop", 0.5f, "SkateStopEnd");
        int stops = 0;
        CustomEvents.SkateStopEnd += delegate { stops++; };

        Engine.RunFor(0.3f);
        Input.Press(KeyCode.UpArrow);
        // Holds forward until the skate handler heads the stack; the character must then be past z
        // 10, on the pond, with the Ice bool set.
        RunUntil(() => Top(rig, skate), 3f);
        Assert.True(rig.characterTransform.position.z > 10f && rig.characterAnimator.GetBool("Ice"));
        Engine.RunFor(1f);
        // After one more second the speed must lie between 6 and 9.01.
        Assert.InRange(rig.characterRigidBody.velocity.magnitude, 6f, 9.01f);
        Input.Release(KeyCode.UpArrow);
        // Releasing must bring exactly one SkateStopEnd, the event at the end of the 0.5 s stop
        // clip, within a second.
        RunUntil(() => stops == 1, 1f);
        Input.Press(KeyCode.Space);
        float highest = 0;
        // Sixty frames with Space held, keeping the highest y reached.
        for (int i = 0; i < 60; i++) { Engine.Step(); highest = Mathf.Max(highest, rig.characterTransform.position.y); }
        Input.Release(KeyCode.Space);
        // The jump impulse on the rig's body gives about maxJumpSpeed: a few metres up.
        float expected = skate.maxJumpSpeed * skate.maxJumpSpeed / 19.62f;
        Assert.InRange(highest, 0.9f * expected, 1.1f * expected);
        // No key is held here: the skate handler must leave the top within 10 s, with the
        // character past z 50 on the shore, the default handler on top and Ice cleared.
        RunUntil(() => !Top(rig, skate), 10f);
        Assert.True(rig.characterTransform.position.z > 50f && Top(rig, rig.characterDefaultMoveHandler));
        Assert.False(rig.characterAnimator.GetBool("Ice"));
    }

    [Fact]
    public void TheSledPushesOffSlidesDownhillSteersAndStopsOnTheActionButton()
    {
        PhysicalCharacterCameraRigController rig = Rig(new Vector3(0, 22, 0));
        GameObject slope = Scenes.Ground("Slope", new Vector3(0, 10, 40), new Vector3(60, 1, 100));
        // Fifteen degrees about x lowers the slope's +z end, so it falls toward the runout, whose
        // flat top at y 0 begins at z 75.
        slope.transform.rotation = Quaternion.Euler(15, 0, 0);
        Scenes.Ground("Runout", new Vector3(0, -0.5f, 150), new Vector3(60, 1, 150));
        CharacterSledMoveHandler sled = OnBody<CharacterSledMoveHandler>(rig);
        sled.sledAnimator = new GameObject("Sled").AddComponent<Animator>();
        sled.sledAnimator.gameObject.SetActive(false);
        sled.shadowRoot = sled.sledAnimator.transform;
        sled.loopAudioSource = sled.eventAudioSource = rig.characterTransform.gameObject.AddComponent<AudioSource>();
        Clip(rig.characterAnimator, "Sled Grab", 0.5f, "SledMoveStart");
        Clip(rig.characterAnimator, "Sled Drop", 0.5f, "SledMoveStop", "SledStopDone");
        // The pickup box centred at y 21 under the start contains the character once it has
        // landed, so the first Tap fires it.
        SledIcon icon = Pickup<SledIcon>(rig, new Vector3(0, 21, 0)).GetComponent<SledIcon>();
        icon.iconCollider = icon.GetComponent<Collider>();
        SnowByElevation snow = new GameObject("Snow").AddComponent<SnowByElevation>();
        snow.particles = snow.gameObject.AddComponent<ParticleSystem>();
        // Snow is given the y range 0 to 20, and the fact expects its emission rate to drop as the
        // character slides down.
        snow.minY = 0;
        snow.maxY = 20;
        Engine.RunFor(1f);
        float startY = rig.characterTransform.position.y;
        float startEmission = snow.particles.emissionRate;

        Tap(KeyCode.Space);
        // Straight after the Tap the sled handler heads the stack, the sled model is active, and
        // the icon's renderer and collider are off.
        Assert.True(Top(rig, sled) && sled.sledAnimator.gameObject.activeSelf);
        Assert.False(icon.GetComponent<Renderer>().enabled || icon.iconCollider.enabled);
        Engine.RunFor(2f);
        // Two seconds later the character must move along +z faster than 3 and sit more than 1
        // below its start.
        Assert.True(rig.characterRigidBody.velocity.z > 3f && rig.characterTransform.position.y < startY - 1f, "sliding " + rig.characterRigidBody.velocity);
        Assert.True(snow.particles.emissionRate < startEmission);
        Input.Press(KeyCode.RightArrow);
        Engine.RunFor(1f);
        Input.Release(KeyCode.RightArrow);
        Assert.True(rig.characterRigidBody.velocity.x > 0.1f, "steered " + rig.characterRigidBody.velocity);
        RunUntil(() => rig.characterTransform.position.z > 82f, 10f);
        // Past z 82, every one of 30 frames must keep y under 0.05.
        for (int i = 0; i < 30; i++) { Engine.Step(); Assert.True(rig.characterTransform.position.y < 0.05f, "rides the flat " + rig.characterTransform.position); }
        Tap(KeyCode.Space);
        // Tap stops the sled at once, with speed under 0.1, while the sled handler stays on top;
        // the default handler must return within 1 s, after the 0.5 s drop clip whose two events
        // fall at 0.25 and 0.5.
        Assert.True(rig.characterRigidBody.velocity.magnitude < 0.1f && Top(rig, sled));
        RunUntil(() => Top(rig, rig.characterDefaultMoveHandler), 1f);
        Assert.False(sled.sledAnimator.gameObject.activeSelf);
        Assert.True(icon.GetComponent<Renderer>().enabled && icon.iconCollider.enabled);
    }

    [Fact]
    public void TheJetpackLaunchesThrustsUnderTheCeilingWhileFuelLastsAndLands()
    {
        PhysicalCharacterCameraRigController rig = Rig(Vector3.zero);
        Scenes.Ground("Ground", new Vector3(0, -0.5f, 0), new Vector3(400, 1, 400));
        EverestCeilingCollider ceiling = new GameObject("Ceiling").AddComponent<EverestCeilingCollider>();
        // A 20 by 1 by 20 box on the World layer, with maxFlyHeight 6, acts as the ceiling the
        // climb runs into.
        ceiling.gameObject.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        ceiling.gameObject.layer = LayerMask.NameToLayer("World");
        ceiling.maxFlyHeight = 6;
        CharacterJetpackMoveHandler jetpack = OnBody<CharacterJetpackMoveHandler>(rig);
        jetpack.jetpackAnimator = new GameObject("Jetpack").AddComponent<Animator>();
        jetpack.jetpackAnimator.gameObject.SetActive(false);
        jetpack.needleTransform = new GameObject("Gauge Needle").transform;
        jetpack.celilingCollider = ceiling;
        GameObject flightCollider = new GameObject("Flight Collider");
        flightCollider.transform.SetParent(rig.characterTransform, false);
        jetpack.playerCollider = flightCollider.AddComponent<SphereCollider>();
        jetpack.playerCollider.isTrigger = true;
        jetpack.eventAudioSource = jetpack.loopAudioSource = rig.characterTransform.gameObject.AddComponent<AudioSource>();
        // A 3 s tank; the gauge checks below read 260 when full and 60 when empty, 200 degrees
        // across the tank.
        jetpack.thrustTime = 3;
        Clip(rig.characterAnimator, "JP Launch", 0.5f, "JetPackLaunchDone");
        Clip(rig.characterAnimator, "JP Land", 0.5f, "JetPackLandDone");
        GameObject icon = Pickup<JetPackIcon>(rig, new Vector3(0, 1, 0));
        icon.GetComponent<JetPackIcon>().iconAnimator = icon.AddComponent<Animator>();
        Engine.RunFor(0.5f);

        // The secondary button ends a flight with fuel left.
        Tap(KeyCode.Space);
        Engine.RunFor(0.5f);
        // Half a second after the Tap the jetpack heads the stack, its model is active, and the
        // icon is hidden and cannot collide.
        Assert.True(Top(rig, jetpack) && jetpack.jetpackAnimator.gameObject.activeSelf);
        Assert.False(icon.GetComponent<Renderer>().enabled || icon.GetComponent<Collider>().enabled);
        Input.Press(KeyCode.Space);
        Engine.RunFor(1f);
        Input.Release(KeyCode.Space);
        Assert.True(rig.characterTransform.position.y > 2f, "thrust up " + rig.characterTransform.position);
        // One second of thrust out of 3 should leave the needle near 260 − 200/3 ≈ 193.3, within
        // 10 degrees.
        Assert.InRange(Mathf.DeltaAngle(jetpack.needleTransform.eulerAngles.z, 260 - 200 / 3f), -10f, 10f);
        // LeftShift ends the flight with fuel left; within 20 s the default handler is back, the
        // feet at ground level, the model hidden and the icon shown again.
        Tap(KeyCode.LeftShift);
        RunUntil(() => Top(rig, rig.characterDefaultMoveHandler), 20f);
        Assert.InRange(rig.characterTransform.position.y, -0.05f, 0.05f);
        Assert.False(jetpack.jetpackAnimator.gameObject.activeSelf);
        Assert.True(icon.GetComponent<Renderer>().enabled && icon.GetComponent<Collider>().enabled);

        // A full tank lasts thrustTime with the button held, the ceiling caps the climb, and an empty tank lands.
        Engine.RunFor(0.5f);
        Tap(KeyCode.Space);
        Engine.RunFor(0.5f);
        // After taking the pickup again the needle reads 255 to 260, so the second flight starts
        // on a full tank.
        Assert.InRange(jetpack.needleTransform.eulerAngles.z, 255f, 260.01f);
        Input.Press(KeyCode.Space);
        float highest = 0;
        // 170 frames of held thrust are sampled for the peak, and the jetpack must still be on top
        // afterwards.
        for (int i = 0; i < 170; i++) { Engine.Step(); highest = Mathf.Max(highest, rig.characterTransform.position.y); }
        // The ceiling box (bottom at maxFlyHeight - 0.5) stops the head, two above the feet.
        Assert.True(Top(rig, jetpack));
        Assert.InRange(highest, 3f, 3.51f);
        // Keeps thrust held until the tank empties and the default handler returns; the needle
        // then reads 60 within a degree.
        RunUntil(() => Top(rig, rig.characterDefaultMoveHandler), 20f);
        Input.Release(KeyCode.Space);
        Assert.InRange(Mathf.DeltaAngle(jetpack.needleTransform.eulerAngles.z, 60f), -1f, 1f);
        Assert.True(icon.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void TheHangGliderIsGrabbedGlidesUnderTheCeilingTurnsClimbsLetsGoLandsAndRespawns()
    {
        PhysicalCharacterCameraRigController rig = Rig(new Vector3(0, 50, -3));
        // The plateau's top is at y 50 over z -30 to 6, with the start at z -3; the valley's top
        // is at y 0 over z -100 to 300.
        Scenes.Ground("Plateau", new Vector3(0, 49.5f, -12), new Vector3(60, 1, 36));
        Scenes.Ground("Valley", new Vector3(0, -0.5f, 100), new Vector3(400, 1, 400));
        EverestCeilingCollider ceiling = new GameObject("Ceiling").AddComponent<EverestCeilingCollider>();
        ceiling.gameObject.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        ceiling.maxFlyHeight = 62;

        GameObject station = new GameObject("Hang Glider Station");
        BoxCollider area = station.AddComponent<BoxCollider>();
        area.isTrigger = true;
        area.size = new Vector3(8, 4, 12);
        // The station's 8 by 4 by 12 trigger centred at (0, 50, 0) covers z -6 to 6, so the start
        // at z -3 is inside it.
        station.transform.position = new Vector3(0, 50, 0);
        GameObject glider = new GameObject("Glider");
        glider.transform.SetParent(station.transform, false);
        // At rest the glider sits at local (0, 0.5, 3), world (0, 50.5, 3), where it must be again
        // at the end.
        glider.transform.localPosition = new Vector3(0, 0.5f, 3);
        GameObject model = new GameObject("Glider Model");
        model.transform.SetParent(glider.transform, false);
        model.transform.localRotation = Quaternion.Euler(0, 180, 0);
        model.AddComponent<HangGliderForwardFeeler>();
        BoxCollider canvas = model.AddComponent<BoxCollider>();
        canvas.isTrigger = true;
        canvas.size = new Vector3(1, 0.2f, 1);
        model.AddComponent<HangGliderCollisionScript>();
        HangGliderHandler hangGlider = station.AddComponent<HangGliderHandler>();
        hangGlider.raycastLayerMask = Utils.worldRayCastMask;
        hangGlider.gliderTransform = glider.transform;
        hangGlider.hangGliderAnimator = glider.AddComponent<Animator>();
        hangGlider.celilingCollider = ceiling;
        hangGlider.eventAudioSource = station.AddComponent<AudioSource>();
        hangGlider.loopAudioSource = station.AddComponent<AudioSource>();
        ActionAreaTrigger trigger = station.AddComponent<ActionAreaTrigger>();
        // The trigger both removes its handler and disables itself when used; TriggerActive
        // turning true again later marks the station as ready.
        trigger.removeHandlerOnTrigger = trigger.disableOnTrigger = true;
        trigger.vibrateOnEnter = false;
        hangGlider.actionAreaTrigger = trigger;
        Clip(rig.characterAnimator, "HG Grab", 1.2f, "HangGliderStartRunning", "HangGliderJump", "HangGliderJump", "HangGliderJumpDone");
        Clip(rig.characterAnimator, "HG Let Go Fast", 0.3f, "HangGliderCanStartFalling");
        Clip(rig.characterAnimator, "HG Drop and Roll", 1.5f, "Landed", "LandingRollDone", "LandAnimationDone");
        Clip(rig.characterAnimator, "HG Let Go and Land", 1.5f, "Landed", "LandingRollDone", "LandAnimationDone");
        int completed = 0;
        CustomEvents.PlayerHangGliderComplete += delegate { completed++; };
        Engine.RunFor(0.5f);

        Tap(KeyCode.Space);
        // Waits for the glider to be reparented to the character's collision offset, which shows
        // the grab has run.
        RunUntil(() => glider.transform.parent == rig.characterCollisionOffset, 10f);
        float highest = 0;
        for (int i = 0; i < 180; i++) { Engine.Step(); highest = Mathf.Max(highest, rig.characterTransform.position.y); }
        // Seven below the cap (maxFlyHeight - 5) the run and jump are slowed to 7/15: the jump rises under 2.
        Assert.InRange(highest, 51f, 52f);
        // The character must be past z 12, beyond the plateau edge at 6, with the ceiling collider
        // still enabled.
        Assert.True(rig.characterTransform.position.z > 12f && ceiling.GetComponent<Collider>().enabled, "gliding under the ceiling");
        Input.Press(KeyCode.RightArrow);
        Engine.RunFor(1f);
        Input.Release(KeyCode.RightArrow);
        Assert.True(rig.targetTransform.eulerAngles.y > 20f, "turned " + rig.targetTransform.eulerAngles);
        Input.Press(KeyCode.UpArrow);
        Engine.RunFor(1f);
        Input.Release(KeyCode.UpArrow);
        // A second of forward input dives, raising the glide speed along z above 14.
        Assert.True(hangGlider.currentGlideVelocity.z > 14f, "dived to " + hangGlider.currentGlideVelocity);
        float y = rig.characterTransform.position.y;
        Input.Press(KeyCode.DownArrow);
        Engine.RunFor(0.3f);
        // Three tenths of a second of back must lift y by over 0.3 and bring the speed along z
        // under 13.
        Assert.True(rig.characterTransform.position.y > y + 0.3f && hangGlider.currentGlideVelocity.z < 13f, "climbed " + (rig.characterTransform.position.y - y) + " at " + hangGlider.currentGlideVelocity);
        Input.Release(KeyCode.DownArrow);
        Tap(KeyCode.Space);
        Engine.RunFor(0.5f);
        // Half a second after Space lets go, the glider is back under the station and the ceiling
        // collider is off.
        Assert.True(glider.transform.parent == station.transform && !ceiling.GetComponent<Collider>().enabled);
        // PlayerHangGliderComplete must fire once, leaving the default handler on top and the feet
        // on the valley floor.
        RunUntil(() => completed == 1, 10f);
        Assert.True(Top(rig, rig.characterDefaultMoveHandler));
        Assert.InRange(rig.characterTransform.position.y, -0.05f, 0.05f);
        // After landing, the station's trigger becomes active again with the glider back at its
        // rest point.
        RunUntil(() => trigger.TriggerActive, 10f);
        Assert.Equal(new Vector3(0, 50.5f, 3), glider.transform.position);
    }
}
