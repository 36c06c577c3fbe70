// Stand-in for Unity's player loop: the host (Player/, the tests) registers scenes, feeds input and runs frames here.
// Messages are found by reflection, private ones and base classes included: Awake/OnEnable on add, Start before the
// first Update, FixedUpdate steps with a physics step each, Update, coroutines, LateUpdate, OnGUI, end-of-frame destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static List<GameObject> gameObjects = new List<GameObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
        static List<InvokeEntry> invokes = new List<InvokeEntry>();
        static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        internal static Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static double fixedAccumulator;
        public static bool quitRequested;
        public static bool inFixedStep;

        // Game time that one frame advances, before timeScale.
        public static float FrameStep = 1f / 60f;

        // Lets a physics step run after each FixedUpdate (the physics stand-in sets this).
        public static Action PhysicsStep;
        // Runs after end-of-frame destroys (scene loads complete here).
        internal static Action EndOfFrame;

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public double time;
            public float repeat;
        }

        public static void RegisterScene(string name, Action builder)
        {
            sceneBuilders[name] = builder;
        }

        // Drops every object and timer and starts the clock again: a fresh player.
        public static void Reset()
        {
            bool throwing = ThrowScriptExceptions;
            ThrowScriptExceptions = false;
            foreach (GameObject go in gameObjects.ToArray())
                if (!go.destroyed && go.transform.parentValue == null) DestroyNow(go);
            ThrowScriptExceptions = throwing;
            gameObjects.Clear();
            behaviours.Clear();
            pendingDestroys.Clear();
            invokes.Clear();
            Coroutines.Clear();
            sceneBuilders.Clear();
            fixedAccumulator = 0;
            quitRequested = false;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            if (ResetHooks != null) ResetHooks();
        }

        public static event Action ResetHooks;

        // Runs each frame after Update and coroutines, before LateUpdate: engine components (Animator, AudioSource) advance here.
        public static event Action PreLateUpdate;

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return gameObjects.Where(g => !g.destroyed).ToArray();
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) result.Add(c);
                }
            }
            return result;
        }

        // The array has the requested element type, as the engine's finders give it, so callers can cast it to that
        // type's array.
        internal static Object[] FindAllArray(Type type, bool includeInactive)
        {
            List<Object> found = FindAll(type, includeInactive);
            Object[] result = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(result);
            return result;
        }

        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) Activate(mb);
        }

        internal static void Track(MonoBehaviour mb)
        {
            if (!behaviours.Contains(mb)) behaviours.Add(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake", null);
            }
            if (mb.enabledValue && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable", null);
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Call(mb, "OnDisable", null);
            }
        }

        internal static void PropagateActive(GameObject go, bool active, bool wasActive)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectBehaviours(go, list, active);
            if (active)
            {
                foreach (MonoBehaviour mb in list) Track(mb);
                foreach (MonoBehaviour mb in list) if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
                foreach (MonoBehaviour mb in list) Activate(mb);
            }
            else
            {
                foreach (MonoBehaviour mb in list)
                {
                    Deactivate(mb);
                    Coroutines.StopAll(mb);
                }
            }
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> list, bool activating)
        {
            // when activating, children that stay inactive themselves are skipped
            if (activating && !go.activeSelfValue) return;
            if (!activating && !go.activeSelfValue) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) list.Add((MonoBehaviour)c);
            foreach (Transform child in go.transform.children.ToArray()) CollectBehaviours(child.gameObject, list, activating);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
            if (b.enabledValue) Activate(mb);
            else Deactivate(mb);
        }

        // Calls a message by name if the object's class declares it; the value is passed when the method takes one.
        internal static object Call(MonoBehaviour target, string methodName, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), methodName);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new object[] { value != null ? value : (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ReportException(e.InnerException);
                return null;
            }
        }

        internal static bool Invoke(MonoBehaviour target, string methodName, object value)
        {
            MethodInfo m = FindMethod(target.GetType(), methodName);
            if (m == null) return false;
            Call(target, methodName, value);
            return true;
        }

        // An exception in a script is logged and the loop goes on, as in Unity; a host may ask for it to be thrown.
        public static bool ThrowScriptExceptions = false;

        internal static void ReportException(Exception e)
        {
            if (ThrowScriptExceptions) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
            Debug.LogException(e);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroys.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                // Out of the lists before anything is marked destroyed: destroyed objects compare equal to each other.
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        if (wasActive) Deactivate(mb);
                        Coroutines.StopAll(mb);
                        if (mb.awoken) Call(mb, "OnDestroy", null);
                    }
                    c.DestroyInternal();
                }
                gameObjects.Remove(go);
                go.DestroyInternal();
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                // Destroying a Transform here destroys its whole GameObject; Unity refuses to
                // destroy a Transform and logs an error instead.
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null)
                {
                    if (comp.gameObject.activeInHierarchy) Deactivate(mb);
                    Coroutines.StopAll(mb);
                    if (mb.awoken) Call(mb, "OnDestroy", null);
                    behaviours.Remove(mb);
                }
                comp.gameObject.components.Remove(comp);
                comp.DestroyInternal();
                return;
            }
            obj.DestroyInternal();
        }

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.timeAsDouble + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(e => e.target == target && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Any(e => e.target == target && (method == null || e.method == method));
        }

        static MonoBehaviour[] LiveBehaviours()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToArray();
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabledValue && mb.gameObject.activeInHierarchy;
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb.started || !mb.awoken || !Runs(mb)) continue;
                mb.started = true;
                Call(mb, "Start", null);
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.started && Runs(mb)) Call(mb, message, null);
        }

        // Sends a message to every live behaviour (OnLevelWasLoaded, OnApplicationPause, OnApplicationQuit).
        public static void SendToAll(string message, object value)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message, value);
        }

        // Runs one frame.
        public static void Step()
        {
            Time.BeginFrame(FrameStep);
            RunStarts();
            fixedAccumulator += Time.deltaTimeValue;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-9)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                inFixedStep = true;
                Time.BeginFixed();
                Broadcast("FixedUpdate");
                if (PhysicsStep != null) PhysicsStep();
                Coroutines.Resume(Coroutines.Phase.FixedUpdate);
                inFixedStep = false;
                Time.EndFixed();
                RunStarts();
            }
            Broadcast("Update");
            RunInvokes();
            Coroutines.Resume(Coroutines.Phase.Update);
            RunStarts();
            if (PreLateUpdate != null) PreLateUpdate();
            Broadcast("LateUpdate");
            // OnGUI is sent once per frame here with no GUI event behind it, while Unity calls it
            // at least twice a frame (layout and repaint) and again for each input event.
            Broadcast("OnGUI");
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            RunDestroys();
            if (EndOfFrame != null) EndOfFrame();
            Input.EndFrame();
        }

        // Runs frames until game time reaches the given time, or the game quits.
        public static void RunUntil(float time)
        {
            while (Time.time < time - 1e-6f && !quitRequested) Step();
        }

        public static void RunFor(float seconds)
        {
            RunUntil(Time.time + seconds);
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.time > Time.timeAsDouble + 1e-9) continue;
                if (e.target == null) { invokes.Remove(e); continue; }
                if (e.repeat >= 0) e.time += Math.Max(e.repeat, 1e-4);
                else invokes.Remove(e);
                Call(e.target, e.method, null);
            }
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, double> d in pendingDestroys.ToArray())
            {
                if (d.Value > Time.timeAsDouble + 1e-9) continue;
                pendingDestroys.Remove(d);
                if (!d.Key.destroyed) DestroyNow(d.Key);
            }
        }

        // Destroys every root object that isn't kept across loads (SceneManager uses this).
        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in gameObjects.ToArray())
                if (!go.destroyed && go.transform.parentValue == null && !go.dontDestroyOnLoad) DestroyNow(go);
        }
    }
}
