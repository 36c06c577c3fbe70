// Stand-in for UnityEngine.Material and Shader: a material holds the property values set on it (by name or by
// Shader.PropertyToID id) and reports HasProperty for the ones it holds, as a saved material holds its shader's
// properties; shaders are names, found (and made on first use) by Shader.Find; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Shader shaderValue;
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();
        Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        Dictionary<int, Vector4> textureScaleOffsets = new Dictionary<int, Vector4>();
        HashSet<string> keywords = new HashSet<string>();
        // Instantiate copies fields as they are; a copy takes its own property tables on first use.
        int tablesOwner;
        int renderQueueValue = -1;

        /// <summary>
        /// Each new material holds _Color as white here, whatever its shader, so
        /// HasProperty("_Color") is true; in Unity a material's properties come from its shader,
        /// and one without _Color gives false.
        /// </summary>
        public Material(Shader shader)
        {
            shaderValue = shader;
            name = shader != null ? shader.name : "";
            tablesOwner = GetInstanceID();
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            shaderValue = source.shaderValue;
            name = source.name;
            tablesOwner = GetInstanceID();
            CopyPropertiesFromMaterial(source);
            renderQueueValue = source.renderQueueValue;
        }

        void Own()
        {
            if (tablesOwner == GetInstanceID()) return;
            floats = new Dictionary<int, float>(floats);
            vectors = new Dictionary<int, Vector4>(vectors);
            matrices = new Dictionary<int, Matrix4x4>(matrices);
            textures = new Dictionary<int, Texture>(textures);
            textureScaleOffsets = new Dictionary<int, Vector4>(textureScaleOffsets);
            keywords = new HashSet<string>(keywords);
            tablesOwner = GetInstanceID();
        }

        public Shader shader
        {
            get { return shaderValue; }
            set { shaderValue = value; }
        }

        public int renderQueue
        {
            get { return renderQueueValue >= 0 ? renderQueueValue : (shaderValue != null ? shaderValue.renderQueue : 2000); }
            set { renderQueueValue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public bool HasProperty(string propertyName)
        {
            return HasProperty(Shader.PropertyToID(propertyName));
        }

        public bool HasProperty(int nameID)
        {
            Own();
            return floats.ContainsKey(nameID) || vectors.ContainsKey(nameID) || matrices.ContainsKey(nameID)
                || textures.ContainsKey(nameID) || textureScaleOffsets.ContainsKey(nameID);
        }

        public void SetFloat(string propertyName, float value) { SetFloat(Shader.PropertyToID(propertyName), value); }
        public void SetFloat(int nameID, float value) { Own(); floats[nameID] = value; }
        public float GetFloat(string propertyName) { return GetFloat(Shader.PropertyToID(propertyName)); }

        public float GetFloat(int nameID)
        {
            Own();
            float value;
            return floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        // Integers are held as floats, as Unity does.
        public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }

        // Colours and vectors share one table, as Unity's shader vectors do.
        public void SetColor(string propertyName, Color value) { SetVector(Shader.PropertyToID(propertyName), value); }
        public void SetColor(int nameID, Color value) { SetVector(nameID, value); }
        public Color GetColor(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }
        public Color GetColor(int nameID) { return GetVector(nameID); }

        public void SetVector(string propertyName, Vector4 value) { SetVector(Shader.PropertyToID(propertyName), value); }
        public void SetVector(int nameID, Vector4 value) { Own(); vectors[nameID] = value; }
        public Vector4 GetVector(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }

        public Vector4 GetVector(int nameID)
        {
            Own();
            Vector4 value;
            return vectors.TryGetValue(nameID, out value) ? value : Vector4.zero;
        }

        public void SetMatrix(string propertyName, Matrix4x4 value) { SetMatrix(Shader.PropertyToID(propertyName), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { Own(); matrices[nameID] = value; }
        public Matrix4x4 GetMatrix(string propertyName) { return GetMatrix(Shader.PropertyToID(propertyName)); }

        public Matrix4x4 GetMatrix(int nameID)
        {
            Own();
            Matrix4x4 value;
            return matrices.TryGetValue(nameID, out value) ? value : Matrix4x4.identity;
        }

        public void SetTexture(string propertyName, Texture value) { SetTexture(Shader.PropertyToID(propertyName), value); }
        public void SetTexture(int nameID, Texture value) { Own(); textures[nameID] = value; }
        public Texture GetTexture(string propertyName) { return GetTexture(Shader.PropertyToID(propertyName)); }

        public Texture GetTexture(int nameID)
        {
            Own();
            Texture value;
            return textures.TryGetValue(nameID, out value) ? value : null;
        }

        // Scale in xy, offset in zw (a texture's _ST vector).
        Vector4 ScaleOffset(int nameID)
        {
            Own();
            Vector4 value;
            return textureScaleOffsets.TryGetValue(nameID, out value) ? value : new Vector4(1f, 1f, 0f, 0f);
        }

        public void SetTextureOffset(string propertyName, Vector2 value)
        {
            int id = Shader.PropertyToID(propertyName);
            Vector4 st = ScaleOffset(id);
            textureScaleOffsets[id] = new Vector4(st.x, st.y, value.x, value.y);
        }

        public void SetTextureScale(string propertyName, Vector2 value)
        {
            int id = Shader.PropertyToID(propertyName);
            Vector4 st = ScaleOffset(id);
            textureScaleOffsets[id] = new Vector4(value.x, value.y, st.z, st.w);
        }

        public Vector2 GetTextureOffset(string propertyName)
        {
            Vector4 st = ScaleOffset(Shader.PropertyToID(propertyName));
            return new Vector2(st.z, st.w);
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            Vector4 st = ScaleOffset(Shader.PropertyToID(propertyName));
            return new Vector2(st.x, st.y);
        }

        public void EnableKeyword(string keyword) { Own(); keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { Own(); keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { Own(); return keywords.Contains(keyword); }

        public string[] shaderKeywords
        {
            get { Own(); return new List<string>(keywords).ToArray(); }
            set { Own(); keywords = new HashSet<string>(value ?? new string[0]); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            Own();
            mat.Own();
            floats = new Dictionary<int, float>(mat.floats);
            vectors = new Dictionary<int, Vector4>(mat.vectors);
            matrices = new Dictionary<int, Matrix4x4>(mat.matrices);
            textures = new Dictionary<int, Texture>(mat.textures);
            textureScaleOffsets = new Dictionary<int, Vector4>(mat.textureScaleOffsets);
            keywords = new HashSet<string>(mat.keywords);
        }
    }

    public sealed class Shader : Object
    {
        static Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public int maximumLOD = -1;
        public int renderQueue = 2000;

        Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>
        /// Always true here; in Unity it is false for a shader the current graphics hardware cannot
        /// run.
        /// </summary>
        public bool isSupported { get { return true; } }

        // The shader of that name; any name is found (there are no shader assets to miss).
        public static Shader Find(string name)
        {
            // Unlike Unity, which gives null for a name with no shader, a missing or null entry is
            // replaced by a new Shader of that name.
            Shader s;
            if (!shaders.TryGetValue(name, out s) || s == null)
            {
                s = new Shader(name);
                shaders[name] = s;
            }
            return s;
        }

        // A stable id per property name.
        public static int PropertyToID(string name)
        {
            // Ids count up from 1 in order of first request (the first name asked gives 1, the
            // next new name 2), so they are not the values Unity would give for the same names.
            int id;
            if (!propertyIds.TryGetValue(name, out id))
            {
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
            }
            return id;
        }
    }
}
