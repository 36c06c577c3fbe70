// Stand-in for UnityEngine.SceneManagement: loading a scene destroys what isn't kept across loads, runs the builder the
// host registered for that name, makes it the active scene, and sends OnLevelWasLoaded and sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal int handle;
        internal string sceneName;

        public string name { get { return sceneName; } }
        /// <summary>
        /// The path is always built under Assets/Scenes from the name, where Unity gives the
        /// scene's real asset path.
        /// </summary>
        public string path { get { return "Assets/Scenes/" + sceneName + ".unity"; } }
        public int buildIndex { get { return SceneManager.BuildIndex(sceneName); } }
        public bool isLoaded { get { return handle != 0 && handle == SceneManager.GetActiveScene().handle; } }
        public bool IsValid() { return handle != 0; }

        public GameObject[] GetRootGameObjects()
        {
            Scene self = this;
            return Engine.LiveGameObjects().Where(g => g.transform.parent == null && g.scene.handle == self.handle).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object o) { return o is Scene && ((Scene)o).handle == handle; }
        public override int GetHashCode() { return handle; }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        static Scene active;
        static int nextHandle = 1;
        static List<string> buildOrder = new List<string>();
        static List<SceneLoadOperation> pending = new List<SceneLoadOperation>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        class SceneLoadOperation : AsyncOperation
        {
            public string sceneName;
            public int framesLeft;
        }

        internal static void Reset()
        {
            active = new Scene { handle = nextHandle++, sceneName = "" };
            pending.Clear();
            buildOrder.Clear();
        }

        static SceneManager()
        {
            Engine.EndOfFrame += ProcessLoads;
            active = new Scene { handle = nextHandle++, sceneName = "" };
        }

        /// <summary>
        /// A name not yet seen is appended and gets the next index, where Unity returns -1 for a
        /// scene that is not in the build settings.
        /// </summary>
        internal static int BuildIndex(string name)
        {
            int i = buildOrder.IndexOf(name);
            if (i < 0)
            {
                buildOrder.Add(name);
                i = buildOrder.Count - 1;
            }
            return i;
        }

        public static int sceneCount { get { return 1; } }

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        /// <summary>
        /// mode is ignored, so Additive replaces the scene like Single, where Unity keeps the
        /// current scene loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Completes at the end of the current frame, as in Unity.
            pending.Add(new SceneLoadOperation { sceneName = sceneName, framesLeft = 0 });
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(buildOrder[sceneBuildIndex]);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            SceneLoadOperation op = new SceneLoadOperation { sceneName = sceneName, framesLeft = 3 };
            pending.Add(op);
            return op;
        }

        static void ProcessLoads()
        {
            foreach (SceneLoadOperation op in pending.ToArray())
            {
                if (op.framesLeft > 0)
                {
                    op.framesLeft--;
                    op.progressValue = Math.Min(0.9f, op.progressValue + 0.3f);
                    continue;
                }
                if (!op.allowSceneActivation) { op.progressValue = 0.9f; continue; }
                pending.Remove(op);
                Load(op.sceneName);
                op.Complete();
            }
        }

        // Loads a scene now: the host starts the game with this.
        public static void Load(string sceneName)
        {
            Action builder;
            if (!Engine.sceneBuilders.TryGetValue(sceneName, out builder))
                throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            Scene old = active;
            Engine.DestroySceneObjects();
            if (sceneUnloaded != null && old.IsValid()) sceneUnloaded(old);
            active = new Scene { handle = nextHandle++, sceneName = sceneName };
            if (activeSceneChanged != null) activeSceneChanged(old, active);
            Time.LevelLoaded();
            builder();
            Engine.SendToAll("OnLevelWasLoaded", BuildIndex(sceneName));
            if (sceneLoaded != null) sceneLoaded(active, LoadSceneMode.Single);
        }
    }
}
