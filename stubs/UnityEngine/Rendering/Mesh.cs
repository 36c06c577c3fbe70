// Stand-in for UnityEngine.Mesh: holds its vertex data (arrays are copied in and out, as in Unity), with real
// RecalculateNormals and RecalculateBounds; nothing is uploaded or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verticesValue = new Vector3[0];
        Vector3[] normalsValue = new Vector3[0];
        Vector4[] tangentsValue = new Vector4[0];
        Vector2[] uvValue = new Vector2[0];
        Vector2[] uv2Value = new Vector2[0];
        Color[] colorsValue = new Color[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        Bounds boundsValue;

        public Mesh() { }

        /// <summary>
        /// Always true here. In Unity it turns false once UploadMeshData(true) has freed the
        /// CPU-side copy.
        /// </summary>
        public bool isReadable { get { return true; } }
        public int vertexCount { get { return verticesValue.Length; } }

        // Arrays are never changed in place: a getter hands out a copy and a setter keeps a copy, so a mesh
        // copied by Instantiate can share them safely.
        static T[] Copy<T>(T[] source)
        {
            return source == null ? new T[0] : (T[])source.Clone();
        }

        public Vector3[] vertices
        {
            get { return Copy(verticesValue); }
            set { verticesValue = Copy(value); }
        }

        public Vector3[] normals
        {
            get { return Copy(normalsValue); }
            // This stub keeps an array of any length. Unity rejects a normals array whose length
            // differs from the vertex count, as it does for the other per-vertex arrays.
            set { normalsValue = Copy(value); }
        }

        public Vector4[] tangents
        {
            get { return Copy(tangentsValue); }
            set { tangentsValue = Copy(value); }
        }

        public Vector2[] uv
        {
            get { return Copy(uvValue); }
            set { uvValue = Copy(value); }
        }

        public Vector2[] uv2
        {
            get { return Copy(uv2Value); }
            set { uv2Value = Copy(value); }
        }

        public Color[] colors
        {
            get { return Copy(colorsValue); }
            set { colorsValue = Copy(value); }
        }

        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[colorsValue.Length];
                for (int i = 0; i < colorsValue.Length; i++) result[i] = colorsValue[i];
                return result;
            }
            set
            {
                Color[] converted = new Color[value == null ? 0 : value.Length];
                for (int i = 0; i < converted.Length; i++) converted[i] = value[i];
                colorsValue = converted;
            }
        }

        // All submeshes' triangles, one after another. Assigning them makes a single submesh and recalculates the
        // bounds, as Unity does.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] t in subMeshes) all.AddRange(t);
                return all.ToArray();
            }
            set
            {
                subMeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                List<int[]> resized = new List<int[]>();
                for (int i = 0; i < value; i++) resized.Add(i < subMeshes.Count ? subMeshes[i] : new int[0]);
                subMeshes = resized;
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return Copy(subMeshes[submesh]);
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            // Here an index past the last submesh grows subMeshCount. Unity reports an
            // out-of-bounds submesh index as an error instead.
            if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            List<int[]> changed = new List<int[]>(subMeshes);
            changed[submesh] = Copy(triangles);
            subMeshes = changed;
            RecalculateBounds();
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles.ToArray(), submesh);
        }

        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }

        public void SetVertices(List<Vector3> inVertices) { verticesValue = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normalsValue = inNormals.ToArray(); }
        public void SetTangents(List<Vector4> inTangents) { tangentsValue = inTangents.ToArray(); }
        public void SetColors(List<Color> inColors) { colorsValue = inColors.ToArray(); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Channels other than 0 and 1 are dropped here, while Unity also stores the further UV
            // channels.
            if (channel == 0) uvValue = uvs.ToArray();
            else if (channel == 1) uv2Value = uvs.ToArray();
        }

        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(verticesValue); }
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(normalsValue); }

        public Bounds bounds
        {
            get { return boundsValue; }
            set { boundsValue = value; }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            verticesValue = new Vector3[0];
            normalsValue = new Vector3[0];
            tangentsValue = new Vector4[0];
            uvValue = new Vector2[0];
            uv2Value = new Vector2[0];
            colorsValue = new Color[0];
            subMeshes = new List<int[]> { new int[0] };
            boundsValue = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0)
            {
                boundsValue = new Bounds();
                return;
            }
            Bounds b = new Bounds(verticesValue[0], Vector3.zero);
            for (int i = 1; i < verticesValue.Length; i++) b.Encapsulate(verticesValue[i]);
            boundsValue = b;
        }

        // Each vertex gets the normalized sum of the (area-weighted) normals of the triangles that use it.
        public void RecalculateNormals()
        {
            Vector3[] result = new Vector3[verticesValue.Length];
            foreach (int[] tris in subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 n = Vector3.Cross(verticesValue[b] - verticesValue[a], verticesValue[c] - verticesValue[a]);
                    result[a] += n;
                    result[b] += n;
                    result[c] += n;
                }
            }
            for (int i = 0; i < result.Length; i++) result[i] = result[i].normalized;
            normalsValue = result;
        }

        /// <summary>
        /// This is empty here, so tangents keep whatever was assigned. Unity computes them from the
        /// normals and UVs.
        /// </summary>
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        /// <summary>
        /// This does nothing here, so the data stays readable. Unity uploads the mesh and, with
        /// markNoLongerReadable true, drops the CPU-side arrays.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }

        // A copy with its own data, named as Unity names a mesh instance.
        internal Mesh CopyAsInstance()
        {
            Mesh copy = new Mesh();
            copy.name = name + " Instance";
            copy.verticesValue = verticesValue;
            copy.normalsValue = normalsValue;
            copy.tangentsValue = tangentsValue;
            copy.uvValue = uvValue;
            copy.uv2Value = uv2Value;
            copy.colorsValue = colorsValue;
            copy.subMeshes = new List<int[]>(subMeshes);
            copy.boundsValue = boundsValue;
            return copy;
        }
    }
}
