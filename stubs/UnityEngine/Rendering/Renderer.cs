// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter: they hold their materials and
// meshes with Unity's instancing rules (reading .material or .mesh makes this renderer's or filter's own copy on first
// use); bounds come from the mesh and transform, isVisible from the enabled cameras' view frustums. Nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool enabledValue = true;
        Material[] sharedMaterialsValue = new Material[0];
        // Which slots hold a material this renderer made (or was given through .material/.materials); not copied by
        // Instantiate, so a copy makes its own on first use.
        [NonSerialized] Material[] ownedMaterials = new Material[0];

        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public Material sharedMaterial
        {
            get { return sharedMaterialsValue.Length > 0 ? sharedMaterialsValue[0] : null; }
            set
            {
                if (sharedMaterialsValue.Length == 0) sharedMaterialsValue = new Material[1];
                else sharedMaterialsValue = (Material[])sharedMaterialsValue.Clone();
                sharedMaterialsValue[0] = value;
                Own(0, null);
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])sharedMaterialsValue.Clone(); }
            set
            {
                sharedMaterialsValue = value == null ? new Material[0] : (Material[])value.Clone();
                ownedMaterials = new Material[sharedMaterialsValue.Length];
            }
        }

        public Material material
        {
            get
            {
                if (sharedMaterialsValue.Length == 0) return null;
                return Instance(0);
            }
            set
            {
                sharedMaterial = value;
                Own(0, value);
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[sharedMaterialsValue.Length];
                for (int i = 0; i < result.Length; i++) result[i] = Instance(i);
                return result;
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < sharedMaterialsValue.Length; i++) Own(i, sharedMaterialsValue[i]);
            }
        }

        void Own(int slot, Material m)
        {
            if (ownedMaterials == null || ownedMaterials.Length != sharedMaterialsValue.Length)
            {
                Material[] resized = new Material[sharedMaterialsValue.Length];
                if (ownedMaterials != null) Array.Copy(ownedMaterials, resized, Math.Min(ownedMaterials.Length, resized.Length));
                ownedMaterials = resized;
            }
            ownedMaterials[slot] = m;
        }

        // The slot's material as this renderer's own copy, made from the shared one on first use.
        Material Instance(int slot)
        {
            Material shared = sharedMaterialsValue[slot];
            if (shared == null) return null;
            if (ownedMaterials != null && slot < ownedMaterials.Length && ReferenceEquals(ownedMaterials[slot], shared)) return shared;
            Material copy = new Material(shared);
            copy.name = shared.name + " (Instance)";
            sharedMaterialsValue = (Material[])sharedMaterialsValue.Clone();
            sharedMaterialsValue[slot] = copy;
            Own(slot, copy);
            return copy;
        }

        // The box this renderer draws in its local space (the mesh's bounds by default); false with nothing to draw.
        internal virtual bool LocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return MeshBounds(filter != null ? filter.sharedMesh : null, out local);
        }

        internal static bool MeshBounds(Mesh mesh, out Bounds local)
        {
            local = mesh != null ? mesh.bounds : new Bounds();
            return mesh != null;
        }

        // The world-space box around the local bounds, or a point at the transform with nothing to draw.
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!LocalBounds(out local)) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = local.center, e = local.extents;
                Bounds world = new Bounds(m.MultiplyPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(m.MultiplyPoint(c + corner));
                }
                return world;
            }
        }

        // True when enabled on an active object and its bounds touch the view frustum of an enabled camera.
        public bool isVisible
        {
            get
            {
                if (!enabledValue || gameObject == null || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (Camera cam in Camera.allCameras)
                    if ((cam.cullingMask & (1 << gameObject.layer)) != 0 && InFrustum(cam, b)) return true;
                return false;
            }
        }

        static bool InFrustum(Camera cam, Bounds b)
        {
            Matrix4x4 m = cam.projectionMatrix * cam.worldToCameraMatrix;
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            Vector4[] planes = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            Vector3 min = b.min, max = b.max;
            foreach (Vector4 p in planes)
            {
                Vector3 far = new Vector3(p.x >= 0f ? max.x : min.x, p.y >= 0f ? max.y : min.y, p.z >= 0f ? max.z : min.z);
                if (p.x * far.x + p.y * far.y + p.z * far.z + p.w < 0f) return false;
            }
            return true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;
        public Bounds localBounds;

        internal override bool LocalBounds(out Bounds local)
        {
            return MeshBounds(sharedMesh, out local);
        }

        // No skinning runs here: the baked mesh is the bind pose.
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (sharedMesh == null) return;
            mesh.vertices = sharedMesh.vertices;
            mesh.normals = sharedMesh.normals;
            mesh.tangents = sharedMesh.tangents;
            mesh.uv = sharedMesh.uv;
            mesh.uv2 = sharedMesh.uv2;
            mesh.colors = sharedMesh.colors;
            mesh.subMeshCount = sharedMesh.subMeshCount;
            for (int i = 0; i < sharedMesh.subMeshCount; i++) mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        // The copy this filter made (or was given through .mesh); not copied by Instantiate.
        [NonSerialized] Mesh ownedMesh;

        // This filter's own mesh: a copy of the shared mesh made on first use (a new empty mesh when there is none).
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null)
                {
                    sharedMesh = new Mesh();
                    ownedMesh = sharedMesh;
                }
                else if (!ReferenceEquals(sharedMesh, ownedMesh))
                {
                    sharedMesh = sharedMesh.CopyAsInstance();
                    ownedMesh = sharedMesh;
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                ownedMesh = value;
            }
        }
    }
}
