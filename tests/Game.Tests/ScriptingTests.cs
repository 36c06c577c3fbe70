// Tests of the 001_Scripting jobs, through the code as the game joins them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Scripting;
using UnityEngine;
using Xunit;

public class ScriptingTests
{
    /// <summary>
    /// Has no members of its own. The easing and sequence tests add it to a GameObject only to get
    /// a MonoBehaviour on which to call StartCoroutine.
    /// </summary>
    class CoroutineHost : MonoBehaviour
    {
    }

    /// <summary>
    /// Implements both handler interfaces so one object can be pushed onto StackInputHandler under
    /// either one. The stack test casts it explicitly to choose which kind of handler it joins as.
    /// </summary>
    class ActionHandler : IActionButtonHandler, ICharacterHeightUpdater
    {
        /// <summary>
        /// These fields are the fixed replies: icon for UpdateActionButtonIcon, allowTakeOver for
        /// HandleActionButton and height for UpdateCharacterHeight. The presses field counts the
        /// calls that saw a press edge.
        /// </summary>
        public ActionButtonIcon icon;
        public bool allowTakeOver;
        public int presses;
        public Vector3 height;

        public bool HandleActionButton(ICharacterUpdateContext context, IButtonInput buttonInput)
        {
            // Counting only the press edge, not held frames, lets the stack test tell exactly
            // which handler a single press reached.
            if (buttonInput.WasPressedThisFrame) presses++;
            return allowTakeOver;
        }

        public ActionButtonIcon UpdateActionButtonIcon(ICharacterUpdateContext context)
        {
            return icon;
        }

        public Vector3 UpdateCharacterHeight(ICharacterUpdateContext context)
        {
            return height;
        }
    }

    // Heads for a point and stops there, as YakController's roam state does.
    class WalkToPoint : FrontBackMoverBase
    {
        /// <summary>
        /// Read every frame through the two overrides below, so changing it mid-walk retargets the
        /// walker.
        /// </summary>
        public Vector3 destination;

        protected override Vector3 UpdateVelocityDir()
        {
            // Returns the raw offset, not a unit vector, so its length shrinks as the walker nears
            // the point.
            return destination - transform.position;
        }

        protected override float UpdateSpeed()
        {
            // Speed is a constant 2 outside a 0.1 radius and 0 inside it. The NPC test's 0.15 end
            // tolerance leaves room over this stop radius.
            return Vector3.Distance(destination, transform.position) > 0.1f ? 2f : 0f;
        }
    }

    static string F(float f)
    {
        // Invariant culture keeps the decimal separator a dot, so the sequence log strings compare
        // equal whatever the machine's culture is.
        return f.ToString(CultureInfo.InvariantCulture);
    }

    static void NextFrame(SimpleInputState input, float dt, bool actionDown, bool dpadDown, Vector2 dpad)
    {
        // Only delta time, the action button, the dpad-down flag and the dpad vector vary. Every
        // other button argument is false and the remaining vectors are zero.
        input.NextFrame(dt, actionDown, false, false, dpadDown, dpad, false, Vector2.zero, Vector3.zero);
    }

    [Fact]
    public void InputStateReportsEdgesOnlyInTheFrameOfTheChange()
    {
        SimpleInputState input = new SimpleInputState();
        IButtonInput action = input.ActionButtonInput;
        // A first idle frame gives the state a baseline, so the next frame's press counts as a
        // change.
        NextFrame(input, 0.5f, false, false, Vector2.zero);
        Assert.True(action.IsNotPressed);

        // The dpad jumps from zero to (1, 0) within a 0.5 s frame, so its velocity is delta over
        // dt: (1, 0) / 0.5 = (2, 0).
        NextFrame(input, 0.5f, true, true, new Vector2(1f, 0f));
        Assert.True(action.IsPressed && action.WasPressedThisFrame && !action.WasReleasedThisFrame);
        Assert.True(input.DPadInput.UserStartedInteractingThisFrame && input.DPadInput.BecameNonZeroThisFrame);
        Assert.Equal(new Vector2(2f, 0f), input.DPadInput.Velocity);

        // Holding the same inputs for another frame clears every press and start edge and leaves a
        // zero dpad delta.
        NextFrame(input, 0.5f, true, true, new Vector2(1f, 0f));
        Assert.True(action.IsPressed && !action.WasPressedThisFrame && !action.WasReleasedThisFrame);
        Assert.False(input.DPadInput.UserStartedInteractingThisFrame || input.DPadInput.BecameNonZeroThisFrame);
        Assert.Equal(Vector2.zero, input.DPadInput.Delta);

        NextFrame(input, 0.5f, false, false, Vector2.zero);
        Assert.True(action.IsNotPressed && action.WasReleasedThisFrame && !action.WasPressedThisFrame);
        Assert.True(input.DPadInput.UserStoppedInteractingThisFrame && input.DPadInput.BecameZeroThisFrame);

        // Edges last one frame: a second idle frame after the release reports neither the release
        // nor the dpad becoming zero.
        NextFrame(input, 0.5f, false, false, Vector2.zero);
        Assert.False(action.WasReleasedThisFrame || input.DPadInput.BecameZeroThisFrame);

        // A handler that disables the inputs (as the lock-on handlers do) is seen as a change in the next frame only.
        action.Enabled = false;
        input.BackButtonInput.Enabled = false;
        // With the action and back buttons disabled but the dpad still on, the inputs are not all
        // locked. Disabling the dpad too makes AllInputsLocked true at once, with no frame step in
        // between.
        Assert.False(input.AllInputsLocked);
        input.DPadInput.Enabled = false;
        Assert.True(input.AllInputsLocked);
        // An enabled change made between frames is reported by the next NextFrame and cleared by
        // the one after it.
        NextFrame(input, 0.5f, false, false, Vector2.zero);
        Assert.True(action.EnabledChangedThisFrame);
        NextFrame(input, 0.5f, false, false, Vector2.zero);
        Assert.False(action.EnabledChangedThisFrame);
    }

    [Fact]
    public void InputStackLetsTheNewestHandlerDecideAndFallsBackWhenItStops()
    {
        StackInputHandler stack = new StackInputHandler();
        SimpleInputState input = new SimpleInputState();
        ActionHandler jump = new ActionHandler { icon = ActionButtonIcon.Jump, allowTakeOver = true, height = new Vector3(0f, 1f, 0f) };
        ActionHandler use = new ActionHandler { icon = ActionButtonIcon.Use, allowTakeOver = false, height = new Vector3(0f, 0.5f, 0f) };
        stack.StartHandling((IActionButtonHandler)jump);
        // use is started last, so it is the newest handler and answers first.
        stack.StartHandling((IActionButtonHandler)use);

        NextFrame(input, 0.1f, true, false, Vector2.zero);
        // use refuses take-over, supplies its own icon and is the only one to count the press.
        // jump, underneath it, never sees the press.
        Assert.False(stack.HandleActionButton(null, input.ActionButtonInput));
        Assert.Equal(ActionButtonIcon.Use, stack.UpdateActionButtonIcon(null));
        Assert.Equal(1, use.presses);
        Assert.Equal(0, jump.presses);
        Assert.False(stack.CanTakeOverActionButton);

        stack.StopHandling((IActionButtonHandler)use);
        // A release frame before the new press gives jump a fresh press edge. Without it the
        // button would still read as held and WasPressedThisFrame would stay false.
        NextFrame(input, 0.1f, false, false, Vector2.zero);
        NextFrame(input, 0.1f, true, false, Vector2.zero);
        Assert.True(stack.HandleActionButton(null, input.ActionButtonInput));
        Assert.Equal(ActionButtonIcon.Jump, stack.UpdateActionButtonIcon(null));
        Assert.Equal(1, jump.presses);
        Assert.True(stack.CanTakeOverActionButton);

        stack.StopHandling((IActionButtonHandler)jump);
        // With both handlers stopped, the stack reports DefaultAction and returns true from
        // HandleActionButton.
        Assert.Equal(ActionButtonIcon.DefaultAction, stack.UpdateActionButtonIcon(null));
        Assert.True(stack.HandleActionButton(null, input.ActionButtonInput));

        // Heights are the one concern that is summed rather than shadowed.
        stack.StartHandling((ICharacterHeightUpdater)jump);
        stack.StartHandling((ICharacterHeightUpdater)use);
        // Both heights count: (0, 1, 0) + (0, 0.5, 0) = (0, 1.5, 0), even though use alone
        // shadowed jump for the button.
        Assert.Equal(new Vector3(0f, 1.5f, 0f), stack.UpdateCharacterHeight(null));
    }

    [Fact]
    public void EasingControllerScalesToItsTargetOverTime()
    {
        Scenes.FreshPlayer();
        // The frame step is shared engine state, so the old value is saved here and put back in
        // finally for the tests that follow.
        float frameStep = Engine.FrameStep;
        try
        {
            // With 0.25 s frames, a 1 s ease is sampled at t = 0.25, 0.5, 0.75, 1 and past 1.
            // Quadratic in-out from 0 to 2 gives 2·2t² = 0.25 and 1 in the first half, 2·(1 − 2(1
            // − t)²) = 1.75 at t = 0.75, and then holds 2.
            Engine.FrameStep = 0.25f;
            Transform t = new GameObject("glider").transform;
            t.gameObject.AddComponent<CoroutineHost>().StartCoroutine(
                Utils.ScaleOverTimeCoroutine(t, new EaseInOutController(0f, 2f, EasingType.Quadratic), 1f));
            List<float> scales = new List<float>();
            for (int i = 0; i < 5; i++)
            {
                Engine.Step();
                scales.Add(t.localScale.x);
            }
            // Slow at both ends, half way at half time, and held at the target once there.
            Assert.Equal(new List<float> { 0.25f, 1f, 1.75f, 2f, 2f }, scales);
        }
        finally
        {
            Engine.FrameStep = frameStep;
        }

        // Every easing type, in each of the three controller shapes, must give 3 at 0 and 5 at 1,
        // to five decimals.
        foreach (EasingType type in Enum.GetValues(typeof(EasingType)))
        {
            foreach (IController c in new IController[] { new EaseInController(3f, 5f, type), new EaseOutController(3f, 5f, type), new EaseInOutController(3f, 5f, type) })
            {
                Assert.Equal(3f, c.GetValue(0f), 5);
                Assert.Equal(5f, c.GetValue(1f), 5);
            }
        }
    }

    [Fact]
    public void LimitedVelocityReachesItsTargetWithoutOvershoot()
    {
        // The checks below fit 30 as the cap, 100 per second as the rise and 300 per second as the
        // fall.
        LimitedVelocity v = new LimitedVelocity(30f, 100f, 300f);
        int steps = 0;
        while (v.velocity != 25f && steps < 100)
        {
            // From 0, at 100 per second and 0.02 s steps, the velocity rises 2 a step. So 25 takes
            // 12 full steps plus a 13th step cut from 2 to 1, and the loop never sees a value
            // above the target.
            float moved = v.StepToTargetVelocity(25f, 0.02f);
            Assert.True(v.velocity <= 25f);
            // The returned distance is the new velocity times dt, not an average of the old and
            // new velocities.
            Assert.Equal(v.velocity * 0.02f, moved);
            steps++;
        }
        Assert.Equal(13, steps); // 2 a step by acceleration, the last one cut short at the target

        // One braking step from 25 toward 0 drops by 300 × 0.02 = 6, to 19.
        v.StepToTargetVelocity(0f, 0.02f);
        Assert.Equal(19f, v.velocity, 4); // braking uses the deceleration

        // 100 steps of 2 would pass 50 long before the end, so a result of 30 can only come from
        // the cap.
        for (int i = 0; i < 100; i++) v.StepToTargetVelocity(50f, 0.02f);
        Assert.Equal(30f, v.velocity); // held at maxVelocity
    }

    [Fact]
    public void NavigationScenePlansAroundACircleToTheDestination()
    {
        Scenes.FreshPlayer();
        GameObject rock = new GameObject("rock");
        // The rock stands 3 above the ground, yet the samples below are measured against a circle
        // around the origin in the ground plane. The obstacle's height plays no part in these
        // checks.
        rock.transform.position = new Vector3(0f, 3f, 0f);
        CircleObstacleBounds circle = rock.AddComponent<CircleObstacleBounds>();
        circle.localRadius = 2f;
        NavigationWorld world = new GameObject("nav").AddComponent<NavigationWorld>();
        Engine.Step();

        const float playerRadius = 0.5f;
        // Both ends lie outside the 2.5 clearance around the circle, and the straight line between
        // them passes through it.
        Vector3 from = new Vector3(-6f, 0f, 0.5f);
        Vector3 to = new Vector3(7f, 0f, -1f);
        INavPath path = world.NavigationScene.PlanPath(new MoveRequest(from, to, playerRadius), null);

        Assert.Equal(from, path.Start);
        Assert.True(Vector3.Distance(to, path.End) < 0.001f, "path ends at " + path.End);
        // The shorter way round: no longer than the straight line with its chord through the circle bent onto the arc.
        float clear = circle.localRadius + playerRadius;
        // (π − 2)·r is how much a half circle of radius r (π·r) exceeds its diameter (2·r). With r
        // = 2.5 the allowance is about 2.85 over a straight line of about 13.09.
        Assert.True(path.Distance <= Vector3.Distance(from, to) + (Mathf.PI - 2f) * clear, "path is " + path.Distance + " long");
        Vector3 pos, dir;
        bool reached = false;
        // Samples the path every 0.05 of distance until MoveByDistance reports reached, and each
        // sample must stay outside the clearance. The d < 100 check ends the loop with a failure
        // if reached never comes.
        for (float d = 0f; !reached; d += 0.05f)
        {
            path.MoveByDistance(0f, d, out pos, out dir, out reached);
            Assert.True(Vector3.Distance(pos, Vector3.zero) > clear - 0.001f, "path at " + pos + " is inside the circle");
            Assert.True(d < 100f);
        }
    }

    [Fact]
    public void NavigationSceneStopsMovesAtScaledObstaclesAndSlidesOnlyTheSlowedLeftoverPastACorner()
    {
        Scenes.FreshPlayer();
        GameObject wall = new GameObject("wall");
        // The ground scale of 2 doubles the 2 × 2 rect to 4 × 4, putting its face at x = −2. With
        // the 0.5 radius, that stops the player at −2.5.
        wall.transform.localScale = new Vector3(2f, 1f, 2f);
        RectObstacleBounds rect = wall.AddComponent<RectObstacleBounds>();
        rect.xSize = 2f;
        rect.zSize = 2f;
        GameObject rock = new GameObject("rock");
        rock.transform.position = new Vector3(0f, 0f, 20f);
        // The radius of 1 scaled by 2 gives 2, so the same stop at −2.5 holds around the rock at z
        // = 20.
        rock.transform.localScale = new Vector3(2f, 1f, 2f);
        rock.AddComponent<CircleObstacleBounds>().localRadius = 1f;
        NavigationWorld world = new GameObject("nav").AddComponent<NavigationWorld>();
        Engine.Step();

        // Head-on: stopped by the ground-scaled wall and rock plus the player radius (x = -2.5).
        Vector3 end = world.NavigationScene.SafeMove(new MoveRequest(new Vector3(-6f, 0f, 0f), Vector3.zero, 0.5f), null);
        Assert.True(end.x < -2.45f, "stopped at " + end);
        end = world.NavigationScene.SafeMove(new MoveRequest(new Vector3(-6f, 0f, 20f), new Vector3(0f, 0f, 20f), 0.5f), null);
        Assert.True(end.x < -2.45f, "stopped at " + end);
        // Near the corner: past it by what is left of the slowed move, never beyond the move's own end.
        end = world.NavigationScene.SafeMove(new MoveRequest(new Vector3(-8f, 0f, 2.3f), new Vector3(4f, 0f, 2.45f), 0.5f), null);
        // The start z of 2.3 is inside the wall's edge at z = 2 widened by the 0.5 radius to 2.5,
        // so the move meets the wall near its corner. The end must be beyond that 2.5 edge while
        // still short of x = −2.
        Assert.True(end.x < -2f && end.z > 2.5f, "ended at " + end);
    }

    [Fact]
    public void PointCacheAndVertMapAreReadFromTheirLayout()
    {
        // The file name is unique per run, and the finally block deletes the file even when an
        // assertion fails.
        string file = Path.Combine(Path.GetTempPath(), "scripting-" + Guid.NewGuid().ToString("N") + ".pc2");
        try
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                // The layout as written here is a 12-byte header, then an int version, an int
                // point count, a float start frame, a float sample rate and an int sample count.
                // Three floats per point per sample follow.
                w.Write(System.Text.Encoding.ASCII.GetBytes("POINTCACHE2\0"));
                w.Write(1);      // version
                w.Write(2);      // points
                w.Write(5f);     // start frame
                w.Write(24f);    // sample rate
                w.Write(2);      // samples
                // Twelve floats are 2 samples × 2 points × 3 coordinates. Sample 0 point 1 is 4,
                // 5, 6 and sample 1 point 0 is 7, 8, 9.
                foreach (float f in new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }) w.Write(f);
            }
            PC2Data data = PC2Format.Read(file);
            Assert.Equal(new object[] { 1, 2, 5f, 24f, 2 }, new object[] { data.fileVersion, data.numPoints, data.startFrame, data.sampleRate, data.numSamples });
            Assert.Equal(2, data.samples.Count);
            // X is mirrored on read.
            Assert.Equal(new Vector3(-4f, 5f, 6f), data.samples[0][1]);
            Assert.Equal(new Vector3(-7f, 8f, 9f), data.samples[1][0]);
        }
        finally
        {
            File.Delete(file);
        }

        byte[] notPc2 = new byte[40];
        // A 40-byte buffer without the header must make Read throw.
        Assert.ThrowsAny<Exception>(() => PC2Format.Read(notPc2));

        // The layout written is an int entry count, then for each entry a byte list length
        // followed by that many int indices. Writing 300 shows the indices are ints, beyond a
        // byte's range.
        MemoryStream map = new MemoryStream();
        using (BinaryWriter w = new BinaryWriter(map))
        {
            w.Write(3);
            w.Write((byte)2); w.Write(0); w.Write(300);
            w.Write((byte)0);
            // Three entries hold two indices, none and one, and read back as [0, 300], empty and
            // [2].
            w.Write((byte)1); w.Write(2);
        }
        List<int>[] vertMap = VertMapFormat.Read(map.ToArray());
        Assert.Equal(3, vertMap.Length);
        Assert.Equal(new List<int> { 0, 300 }, vertMap[0]);
        Assert.Empty(vertMap[1]);
        Assert.Equal(new List<int> { 2 }, vertMap[2]);
    }

    [Fact]
    public void SequenceStartsEachElementWhenThePreviousLengthHasPassed()
    {
        Scenes.FreshPlayer();
        float frameStep = Engine.FrameStep;
        try
        {
            Engine.FrameStep = 0.25f;
            Engine.Step();
            Sequence<string> sequence = new Sequence<string>();
            List<string> log = new List<string>();
            foreach (float length in new float[] { 0.375f, 0.625f, 0.25f })
            {
                // Each loop pass declares a new e, so each handler logs its own element's name and
                // not the last one's.
                SequenceElement<string> e = sequence.AddElement("e" + F(length), length);
                e.ElementStartEvent += (c, s) => log.Add(e.Name + (c.SequenceState.IsElementFirst ? " first" : "") + (c.SequenceState.IsElementLast ? " last" : "") + " starts at " + F(c.SequenceState.ElementStartTime) + " in frame " + F(Time.time));
                e.ElementEndEvent += (c, s) => log.Add(e.Name + " ends in frame " + F(Time.time));
            }
            sequence.SequenceEndEvent += (c, s) => log.Add("done in frame " + F(Time.time));
            new GameObject("sequencer").AddComponent<CoroutineHost>().StartCoroutine(sequence.Run("state", false));
            // Eight 0.25 s steps pass well beyond the 1.5 at which the sequence ends. Element
            // times count from the run's first frame at 0.25: e0.375 is due at relative time
            // 0.375, first reached in frame 0.75 (relative 0.5). e0.625 is then due at 0.375 +
            // 0.625 = 1.0, reached in frame 1.25, and e0.25 is due at 1.25, reached in frame 1.5.
            for (int i = 0; i < 8; i++) Engine.Step();

            // Frames are 0.25 long: an element ends in the first frame at or after its nominal end, and the next one
            // is timed from that end (0.375, then 1.0), not from the frame that noticed it.
            Assert.Equal(new List<string> {
                "e0.375 first starts at 0 in frame 0.25",
                "e0.375 ends in frame 0.75",
                "e0.625 starts at 0.375 in frame 0.75",
                "e0.625 ends in frame 1.25",
                "e0.25 last starts at 1 in frame 1.25",
                "e0.25 ends in frame 1.5",
                "done in frame 1.5",
            }, log);
        }
        finally
        {
            Engine.FrameStep = frameStep;
        }
    }

    [Fact]
    public void NpcMoverTurnsOnTheSpotThenWalksToItsTarget()
    {
        Scenes.FreshPlayer();
        GameObject ground = new GameObject("ground");
        // The ground is on the world layer with its top face at y = 0 (centre −0.5, height 1),
        // which the final height check relies on.
        ground.layer = Utils.worldLayerId;
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);

        GameObject yak = new GameObject("yak");
        WalkToPoint walker = yak.AddComponent<WalkToPoint>();
        // Lake avoidance is off, so the walk depends only on WalkToPoint's direction and speed.
        walker.avoidLakes = false;
        walker.destination = new Vector3(5f, 0f, 0f);
        // The mover's transform and animator are wired by hand to the yak's own.
        walker.mover.transform = yak.transform;
        walker.mover.animator = yak.AddComponent<Animator>();

        bool moved = false;
        float angleWhenMoving = -1f;
        // The yak starts facing +z with its target along +x, 90 degrees off. The angle is taken
        // before each step, so it is the heading that step started from.
        for (int frame = 0; frame < 360; frame++)
        {
            float angle = Vector3.Angle(yak.transform.forward, walker.destination - yak.transform.position);
            Vector3 before = yak.transform.position;
            Engine.Step();
            if (!moved && Vector3.Distance(before, yak.transform.position) > 1e-5f)
            {
                moved = true;
                angleWhenMoving = angle;
                // Movement within the first 30 frames would mean the yak walked before finishing
                // its turn.
                Assert.True(frame > 30, "moved in frame " + frame + " before turning");
            }
        }

        Assert.True(moved);
        // The heading at the first movement must already be within the mover's turning threshold.
        Assert.True(angleWhenMoving <= walker.mover.minAngleDiffForTurning, "started walking " + angleWhenMoving + " degrees off");
        Assert.True(Vector3.Distance(walker.destination, yak.transform.position) <= 0.15f, "ended at " + yak.transform.position);
        // The yak must stay on the ground's top face at y = 0.
        Assert.Equal(0f, yak.transform.position.y, 4);
    }
}
