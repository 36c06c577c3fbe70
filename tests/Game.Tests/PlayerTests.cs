/*
 * Four xUnit facts each get a fresh rig from StartEverest and drive it with simulated keys,
 * pointer events and engine steps. They then check the character's position, velocity and animator
 * parameters, and the camera's offset from the player. All four read the same rig fields:
 * character transform, rigid body, animator, camera object and move handler. Each follows the same
 * order: press, advance time, assert, release, advance again. That way the asserts made after a
 * release see the settled state, not the moving one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static GameStart;

// The player rig of the everest scene, started from the boot scene as the Player starts it.
public class PlayerTests
{
    [Fact]
    public void HoldingUpWalksForwardOverTheGroundThenRuns()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        Vector3 start = rig.characterTransform.position;
        Input.Press(KeyCode.UpArrow);
        Engine.RunFor(0.25f);
        Vector3 walked = rig.characterTransform.position;
        // Over a quarter second a rise of more than 0.5 in z means at least 2 units per second of
        // forward motion; the position goes into the message to show where it stopped.
        Assert.True(walked.z - start.z > 0.5f, "moved forward: " + walked);
        Assert.True(rig.OnGround);
        Engine.RunFor(1.5f);
        // After 1.75 s held in all, RunBlend must read 1 to two decimals, so the walk has blended
        // fully into a run.
        Assert.Equal(1f, rig.characterAnimator.GetFloat("RunBlend"), 2);
        Assert.True(rig.characterRigidBody.velocity.magnitude > 10f);
        // The ±0.05 band on y checks the run kept the feet on the flat ground, neither lifting nor
        // sinking.
        Assert.InRange(rig.characterTransform.position.y, -0.05f, 0.05f);
        Input.Release(KeyCode.UpArrow);
        Engine.RunFor(0.5f);
        // Half a second after release, speed under 0.5 shows the character brakes instead of
        // coasting.
        Assert.True(rig.characterRigidBody.velocity.magnitude < 0.5f);
    }

    [Fact]
    public void TheActionButtonJumpsAndTheCharacterLandsAgain()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        List<string> events = new List<string>();
        CustomEvents.JumpBegin += (source, details) => events.Add("begin");
        CustomEvents.JumpEnd += (source, details) => events.Add("end");
        float highest = 0;
        Input.Press(KeyCode.Space);
        Engine.RunFor(0.1f);
        Input.Release(KeyCode.Space);
        // At release, 0.1 s in, only the begin handler may have fired.
        Assert.Equal(new[] { "begin" }, events);
        // Steps one frame at a time, at most 600, until the end event arrives, keeping the highest
        // y so the apex is measured frame by frame.
        for (int i = 0; i < 600 && !events.Contains("end"); i++)
        {
            Engine.Step();
            highest = Mathf.Max(highest, rig.characterTransform.position.y);
        }
        Assert.Equal(new[] { "begin", "end" }, events);
        Assert.True(highest > 1f, "jumped " + highest);
        Engine.RunFor(0.2f);
        Assert.True(rig.OnGround);
        Assert.InRange(rig.characterTransform.position.y, -0.05f, 0.05f);
    }

    [Fact]
    public void DraggingTheBackgroundTurnsTheCameraAroundThePlayer()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        // Only the flat x and z parts of this offset are compared below, so a change in camera
        // height never counts as turning.
        Vector3 before = rig.cameraObject.transform.position - rig.characterTransform.position;
        GameObject background = rig.lookAroundDragHandler.gameObject;
        // Pointer 0 goes down at 640,360 on the drag handler's object and moves 5 pixels right per
        // step for 30 steps, 150 pixels in all, so it is lifted at 790.
        EventSystem.PointerDown(background, 0, new Vector2(640, 360));
        for (int i = 1; i <= 30; i++)
        {
            EventSystem.PointerDrag(0, new Vector2(640 + i * 5, 360));
            Engine.Step();
        }
        Engine.RunFor(1f);
        Vector3 turned = rig.cameraObject.transform.position - rig.characterTransform.position;
        // SignedAngle about world up gives the yaw between the flat offsets; over 5 degrees either
        // way passes, while the flat distance must stay within 0.5, so the camera orbits instead
        // of moving in or out.
        float yaw = Vector3.SignedAngle(new Vector3(before.x, 0, before.z), new Vector3(turned.x, 0, turned.z), Vector3.up);
        Assert.True(Mathf.Abs(yaw) > 5f, "camera yaw " + yaw);
        Assert.Equal(new Vector3(before.x, 0, before.z).magnitude, new Vector3(turned.x, 0, turned.z).magnitude, 0.5f);
        EventSystem.PointerUp(0, new Vector2(790, 360));
        // Three seconds after the pointer is lifted, the flat offset must be back within 2 degrees
        // of where it started.
        Engine.RunFor(3f);
        Vector3 back = rig.cameraObject.transform.position - rig.characterTransform.position;
        Assert.True(Vector3.Angle(new Vector3(before.x, 0, before.z), new Vector3(back.x, 0, back.z)) < 2f, "camera back behind the player");
    }

    [Fact]
    public void GroundRisingUnderTheCameraLiftsItClearOfTheGroundAndItComesBackDown()
    {
        PhysicalCharacterCameraRigController rig = StartEverest();
        Transform camera = rig.cameraObject.transform;
        Assert.Equal(10f, camera.position.y, 2);
        // A ledge behind the player, under the camera, whose top (11) is above the camera's default height.
        GameObject ledge = Scenes.Ground("Ledge", new Vector3(0, 5.5f, -14), new Vector3(20, 11, 9));
        Engine.RunFor(0.5f);
        // The ledge's top is its centre 5.5 plus half its height 11, so y 11; the camera must
        // settle minCamGroundHeight above that.
        Assert.Equal(11f + rig.characterDefaultMoveHandler.minCamGroundHeight, camera.position.y, 2);
        Vector3 toPlayer = rig.characterVisibleTargetTransform.position - camera.position;
        Assert.True(Utils.CanSeePlayer(camera.position, toPlayer.normalized), "player visible from " + camera.position);
        Object.Destroy(ledge);
        Engine.RunFor(3f);
        // With the ledge gone the camera has three seconds to drop back to its default height of
        // 10.
        Assert.Equal(10f, camera.position.y, 2);
    }
}
