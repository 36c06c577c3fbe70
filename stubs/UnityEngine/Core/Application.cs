// Stand-in for UnityEngine.Application, Screen, SystemInfo, Handheld and LayerMask: a desktop player whose folders the host sets.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static string dataPath = Path.Combine(Path.GetTempPath(), "game-data");
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "game-persistent");
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string version = "1.0";
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;
        public static readonly List<string> openedUrls = new List<string>();

        /// <summary>
        /// Quit here only sends OnApplicationQuit once and sets a flag, with later calls doing
        /// nothing; Unity closes the player.
        /// </summary>
        public static void Quit()
        {
            if (Engine.quitRequested) return;
            Engine.SendToAll("OnApplicationQuit", null);
            Engine.quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // The URL is recorded and logged; Unity opens it with the system's default handler.
            openedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static float dpi = 96f;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static bool fullScreen = true;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class SystemInfo
    {
        // A desktop player has none; the host may report one.
        public static bool supportsGyroscope = false;
        public static bool supportsAccelerometer { get { return false; } }
        /// <summary>
        /// A fixed string here; Unity reports the device's model.
        /// </summary>
        public static string deviceModel { get { return "Desktop"; } }
    }

    public static class Handheld
    {
        public static int vibrations;
        /// <summary>
        /// Only counts calls; Unity vibrates a handheld device.
        /// </summary>
        public static void Vibrate() { vibrations++; }
    }

    [Serializable]
    public struct LayerMask
    {
        static Dictionary<string, int> layers = NewLayers();
        int mask;

        static Dictionary<string, int> NewLayers()
        {
            Dictionary<string, int> d = new Dictionary<string, int>();
            d["Default"] = 0;
            d["TransparentFX"] = 1;
            d["Ignore Raycast"] = 2;
            d["Water"] = 4;
            d["UI"] = 5;
            return d;
        }

        public int value { get { return mask; } set { mask = value; } }

        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int i) { LayerMask m = new LayerMask(); m.mask = i; return m; }

        // The project's layer names are not in the scripts: each name asked for gets the next free user layer (8 on).
        public static int NameToLayer(string layerName)
        {
            int layer;
            if (layers.TryGetValue(layerName, out layer)) return layer;
            // Unity returns -1 for any name the project does not define; here -1 comes only once
            // layers 8 to 31 are all taken.
            layer = 8;
            while (layers.ContainsValue(layer)) layer++;
            if (layer > 31) return -1;
            layers[layerName] = layer;
            return layer;
        }

        public static string LayerToName(int layer)
        {
            foreach (KeyValuePair<string, int> kv in layers) if (kv.Value == layer) return kv.Key;
            return "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }
}
