using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Jobs 7 to 10: hang glide, jetpack, sled and ice skate, each started as the game starts it on the rig of Scenes.ComposeRig.
public class RideTests
{
    static PhysicalCharacterCameraRigController Rig(Vector3 position)
    {
        Scenes.FreshPlayer();
        Engine.ThrowScriptExceptions = true;
        return Scenes.ComposeRig(position);
    }

    // A clip on the animator whose events fall evenly over its length, the last at its end.
    static void Clip(Animator animator, string name, float length, params string[] events)
    {
        AnimationClip clip = new AnimationClip(name, length);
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
        return rig.stackInputHandler.rigidBodyStack.Count > 0 && rig.stackInputHandler.rigidBodyStack[0] == handler;
    }

    static void RunUntil(System.Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += Time.deltaTime) Engine.Step();
        Assert.True(done(), "not reached in " + seconds + " s");
    }

    [Fact]
    public void SteppingOntoIceSkatesSkidStopsJumpsAndLeavingTheIceWalksAgain()
    {
        PhysicalCharacterCameraRigController rig = Rig(Vector3.zero);
        Scenes.Ground("Ground", new Vector3(0, -0.5f, -95), new Vector3(400, 1, 210));
        Scenes.Ground("Pond", new Vector3(0, -0.5f, 30), new Vector3(400, 1, 40)).tag = "Ice";
        Scenes.Ground("Far Shore", new Vector3(0, -0.5f, 125), new Vector3(400, 1, 150));
        CharacterIceSkateMoveHandler skate = OnBody<CharacterIceSkateMoveHandler>(rig);
        skate.iceSkateLeft = new GameObject("Left Skate");
        skate.iceSkateRight = new GameObject("Right Skate");
        skate.iceSkateLeftTrail = skate.iceSkateLeft.AddComponent<PigeonCoopToolkit.Effects.Trails.Trail>();
        skate.iceSkateRightTrail = skate.iceSkateRight.AddComponent<PigeonCoopToolkit.Effects.Trails.Trail>();
        skate.eventAudioSource = skate.loopAudioSource = skate.firstStepSource = skate.secondStepSource = rig.characterTransform.gameObject.AddComponent<AudioSource>();
        IceHandler ice = new GameObject("Ice Handler").AddComponent<IceHandler>();
        ice.defaultMoveHandler = (CharacterDefaultMoveHandler)rig.characterDefaultMoveHandler;
        ice.iceMoveHandler = skate;
        ice.surfaceTypeProvider = rig.characterSurfaceTransform.GetComponent<TerrainSurfaceTypeProvider>();
        Clip(rig.characterAnimator, "Ice Skate Stop", 0.5f, "SkateStopEnd");
        int stops = 0;
        CustomEvents.SkateStopEnd += delegate { stops++; };

        Engine.RunFor(0.3f);
        Input.Press(KeyCode.UpArrow);
        RunUntil(() => Top(rig, skate), 3f);
        Assert.True(rig.characterTransform.position.z > 10f && rig.characterAnimator.GetBool("Ice"));
        Engine.RunFor(1f);
        Assert.InRange(rig.characterRigidBody.velocity.magnitude, 6f, 8.01f);
        Input.Release(KeyCode.UpArrow);
        RunUntil(() => stops == 1, 1f);
        Input.Press(KeyCode.Space);
        float highest = 0;
        for (int i = 0; i < 60; i++) { Engine.Step(); highest = Mathf.Max(highest, rig.characterTransform.position.y); }
        Input.Release(KeyCode.Space);
        Assert.True(highest > 1f, "jumped " + highest);
        RunUntil(() => !Top(rig, skate), 10f);
        Assert.True(rig.characterTransform.position.z > 50f && Top(rig, rig.characterDefaultMoveHandler));
        Assert.False(rig.characterAnimator.GetBool("Ice"));
    }
}
