// The start: does the host's part. Registers the scenes composed in code, loads the boot scene and runs frames at a
// fixed step until the given game time, feeding input from a small script, and prints what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>
    /// One script line: time is its first word in game seconds, and words keeps the whole line
    /// including that time, so the command name is words[1].
    /// </summary>
    class Command
    {
        public float time;
        public string[] words;
    }

    /// <summary>
    /// --until takes the next argument as the end time (default 10), --debug sets
    /// Debug.isDebugBuild, and any other argument is the script path, the last one winning; - reads
    /// standard input, and no path gives an empty script.
    /// </summary>
    public static int Main(string[] args)
    {
        float until = 10f;
        string scriptPath = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--until") until = float.Parse(args[++i], CultureInfo.InvariantCulture);
            else if (args[i] == "--debug") Debug.isDebugBuild = true;
            else scriptPath = args[i];
        }
        List<Command> script = Parse(scriptPath == null ? "" : scriptPath == "-" ? Console.In.ReadToEnd() : File.ReadAllText(scriptPath));

        int exceptions = 0;
        // Every exception logged during the run is counted; any count makes Main print a summary
        // and return 1.
        Debug.Logged += (type, text) => { if (type == LogType.Exception) exceptions++; };
        Scenes.FreshPlayer();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine(Stamp() + " scene loaded: " + scene.name);
        CustomEvents.JumpBegin += (source, details) => Console.WriteLine(Stamp() + " JumpBegin");
        CustomEvents.JumpEnd += (source, details) => Console.WriteLine(Stamp() + " JumpEnd");
        SceneManager.Load(Scenes.Boot);
        float nextReport = 1f;
        int next = 0;
        // The 1e-4 margins let a clock value such as 0.99999 count as having reached 1, here and
        // for commands and reports.
        while (Time.time < until - 1e-4f && !Engine.quitRequested)
        {
            while (next < script.Count && script[next].time <= Time.time + 1e-4f) Run(script[next++]);
            Drags();
            Engine.Step();
            // Reports fall on each whole second; a step that passes two marks reports once, and
            // nextReport then catches up one second per step.
            if (Time.time >= nextReport - 1e-4f)
            {
                Report();
                nextReport += 1f;
            }
        }
        if (exceptions > 0) Console.Error.WriteLine(exceptions + " script exception(s)");
        return exceptions > 0 ? 1 : 0;
    }

    /// <summary>
    /// Text after # is dropped, \r is split off like whitespace so CRLF scripts parse, and lines
    /// under two words are skipped. List.Sort is not stable, so commands sharing a time may not
    /// keep file order.
    /// </summary>
    static List<Command> Parse(string text)
    {
        List<Command> commands = new List<Command>();
        foreach (string raw in text.Split('\n'))
        {
            string line = raw;
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            string[] words = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2) continue;
            commands.Add(new Command { time = F(words[0]), words = words });
        }
        commands.Sort((a, b) => a.time.CompareTo(b.time));
        return commands;
    }

    static float F(string s)
    {
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    class Drag
    {
        public Vector2 from, to;
        public float start, duration;
        public bool down;
    }

    static List<Drag> drags = new List<Drag>();
    static int touchesOpen;

    static void Run(Command c)
    {
        string[] w = c.words;
        // Forms: press KEY, release KEY (case-sensitive KeyCode names), drag x1 y1 x2 y2 seconds,
        // touch x y seconds; anything else throws out of Main.
        switch (w[1])
        {
            case "press":
                Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), w[2]));
                break;
            case "release":
                Input.Release((KeyCode)Enum.Parse(typeof(KeyCode), w[2]));
                break;
            case "drag":
                drags.Add(new Drag { from = new Vector2(F(w[2]), F(w[3])), to = new Vector2(F(w[4]), F(w[5])), start = c.time, duration = F(w[6]) });
                break;
            case "touch":
                TouchFor(new Vector2(F(w[2]), F(w[3])), F(w[4]));
                break;
            default:
                throw new ArgumentException("unknown command: " + string.Join(" ", w));
        }
    }

    // A touch held at a screen point: the pads read it through Input.
    static void TouchFor(Vector2 point, float duration)
    {
        // Finger ids start at 10 and rise with each touch; touchesOpen is never lowered, so ids
        // are not reused.
        int id = 10 + touchesOpen++;
        Input.SetTouches(new Touch { fingerId = id, position = point, phase = TouchPhase.Began });
        // A Drag whose from equals to marks a held touch, which Drags ends once its duration is
        // up.
        drags.Add(new Drag { from = point, to = point, start = Time.time, duration = duration, down = true });
    }

    // A drag on the background goes to its pointer handlers, as the event system sends it.
    static void Drags()
    {
        // Iterates a copy because finished entries are removed from drags inside the loop.
        foreach (Drag d in drags.ToArray())
        {
            // p is the elapsed share of the duration: 1 s started at 2.0 gives p = 0.5 at 2.5,
            // halfway along. A duration of 0 or less gives p = 1 at once, so down and up are sent
            // at the end point in one call.
            float p = d.duration <= 0 ? 1 : Mathf.Clamp01((Time.time - d.start) / d.duration);
            Vector2 at = Vector2.Lerp(d.from, d.to, p);
            if (d.from == d.to)
            {
                if (p >= 1) { Input.SetTouches(); drags.Remove(d); }
                continue;
            }
            LookAroundInputHandler background = UnityEngine.Object.FindObjectOfType<LookAroundInputHandler>();
            // Without a LookAroundInputHandler in the scene the drag is dropped unsent.
            if (background == null) { drags.Remove(d); continue; }
            if (!d.down)
            {
                // Every drag uses pointer id 0, so drags overlapping in time feed one pointer.
                EventSystem.PointerDown(background.gameObject, 0, at);
                d.down = true;
            }
            else EventSystem.PointerDrag(0, at);
            if (p >= 1)
            {
                EventSystem.PointerUp(0, at);
                drags.Remove(d);
            }
        }
    }

    static string Stamp()
    {
        // Right-aligned in five characters with two decimals: 3.5 gives [ 3.50s].
        return string.Format(CultureInfo.InvariantCulture, "[{0,5:0.00}s]", Time.time);
    }

    static void Report()
    {
        string line = Stamp() + " scene=" + SceneManager.GetActiveScene().name;
        PhysicalCharacterCameraRigController rig = UnityEngine.Object.FindObjectOfType<PhysicalCharacterCameraRigController>();
        if (rig != null)
        {
            Vector3 p = rig.characterTransform.position;
            Vector3 v = rig.characterRigidBody.velocity;
            Vector3 c = rig.cameraObject.transform.position - p;
            // speed is the velocity with y set to 0, and camera is the camera's offset from the
            // character, not its world position.
            line += string.Format(CultureInfo.InvariantCulture, " position=({0:0.00}, {1:0.00}, {2:0.00}) speed={3:0.00} onGround={4} moveMode={5} runBlend={6:0.00} camera=({7:0.0}, {8:0.0}, {9:0.0})",
                p.x, p.y, p.z, new Vector3(v.x, 0, v.z).magnitude, rig.OnGround, rig.stackInputHandler.UpdateMoveMode(rig), rig.characterAnimator.GetFloat("RunBlend"), c.x, c.y, c.z);
        }
        Console.WriteLine(line);
    }
}
