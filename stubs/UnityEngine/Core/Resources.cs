// Stand-in for UnityEngine.Resources: reads the Resources/ folder beside the program (.json/.txt/.bytes as TextAsset,
// images as blank Texture2D placeholders); objects the host registers by path stand in for prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".exr" };

        // Host: an object (a prefab, a clip, a material) that Load returns for this path.
        public static void Register(string path, Object asset)
        {
            registered[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object found;
            if (registered.TryGetValue(path, out found) && found != null && systemTypeInstance.IsInstanceOfType(found)) return found;
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            string file = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string candidate in Directory.GetFiles(dir))
            {
                if (Path.GetFileNameWithoutExtension(candidate) != file) continue;
                string ext = Path.GetExtension(candidate).ToLowerInvariant();
                Object asset = null;
                if (textExtensions.Contains(ext))
                {
                    TextAsset t = new TextAsset(File.ReadAllBytes(candidate));
                    asset = t;
                }
                else if (imageExtensions.Contains(ext))
                {
                    asset = new Texture2D(2, 2);
                }
                if (asset == null || !systemTypeInstance.IsInstanceOfType(asset)) continue;
                asset.name = file;
                return asset;
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return LoadAsync(path, typeof(Object));
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest r = new ResourceRequest();
            r.assetValue = Load(path, type);
            r.Complete();
            return r;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.FindAll(typeof(T), true).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return Engine.FindAllArray(type, true);
        }

        /// <summary>
        /// This does nothing here; in Unity it frees the asset's memory, and the asset is reloaded
        /// when it is next accessed.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class TextAsset : Object
    {
        byte[] data;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            data = System.Text.Encoding.UTF8.GetBytes(text);
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text
        {
            get
            {
                int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(data, start, data.Length - start);
            }
        }

        public byte[] bytes { get { return data; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float progressValue;
        public bool allowSceneActivation = true;
        public int priority;
        /// <summary>
        /// Handlers added after Complete never run here, where Unity calls a handler at once if it
        /// is added after the operation is done. LoadAsync and UnloadUnusedAssets complete before
        /// they return, so a completed handler added to their result is never called.
        /// </summary>
        public event Action<AsyncOperation> completed;

        public bool isDone { get { return done; } }
        public float progress { get { return progressValue; } }

        internal void Complete()
        {
            done = true;
            progressValue = 1f;
            if (completed != null) completed(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object assetValue;
        public Object asset { get { return assetValue; } }
    }
}
