// Stand-in for Unity's physics: MeshCollider. Its mesh's triangles are taken when the mesh is first used after being
// assigned (as Unity bakes a mesh on assignment), put in world space when the transform changes and kept in a
// bounding-volume tree for rays, sphere sweeps and closest points. Rays hit front faces only unless
// Physics.queriesHitBackfaces; a convex MeshCollider is measured by the same triangles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        Mesh sharedMeshValue;
        bool meshAssigned;

        public bool convex;
        public bool inflateMesh;
        public float skinWidth = 0.01f;

        [NonSerialized] Mesh bakedMesh;
        [NonSerialized] int bakedVertexCount = -1;
        [NonSerialized] Vector3[] localVertices;
        [NonSerialized] int[] triangles;
        [NonSerialized] Vector2[] uvs;
        [NonSerialized] Vector3 localMin, localMax;
        [NonSerialized] Matrix4x4 worldMatrix;
        [NonSerialized] Vector3[] worldVertices;
        [NonSerialized] TriangleTree tree;
        [NonSerialized] Mesh savedMesh;
        [NonSerialized] int savedVertexCount;

        internal override bool SameParams()
        {
            Mesh m = sharedMesh;
            return ReferenceEquals(m, savedMesh) && (m == null || m.vertexCount == savedVertexCount);
        }

        internal override void SaveParams()
        {
            savedMesh = sharedMesh;
            savedVertexCount = savedMesh == null ? 0 : savedMesh.vertexCount;
        }

        // Unset, it is the mesh of the MeshFilter beside it, as Unity picks when the collider is added.
        public Mesh sharedMesh
        {
            get
            {
                if (!meshAssigned && gameObject != null)
                {
                    MeshFilter filter = GetComponent<MeshFilter>();
                    if (filter != null && filter.sharedMesh != null)
                    {
                        sharedMeshValue = filter.sharedMesh;
                        meshAssigned = true;
                    }
                }
                return sharedMeshValue;
            }
            set
            {
                sharedMeshValue = value;
                meshAssigned = true;
                bakedMesh = null;
            }
        }

        bool Bake()
        {
            Mesh m = sharedMesh;
            if (m == null) return false;
            // A mesh is baked again here whenever its vertex count differs from the baked one. In
            // Unity, the baked data stays until sharedMesh is assigned again. An edit that keeps
            // the vertex count, such as moving vertices, is not picked up here either.
            if (!ReferenceEquals(m, bakedMesh) || m.vertexCount != bakedVertexCount)
            {
                bakedMesh = m;
                localVertices = m.vertices;
                triangles = m.triangles;
                uvs = m.uv;
                bakedVertexCount = localVertices.Length;
                worldVertices = null;
                localMin = Vector3.positiveInfinity;
                localMax = Vector3.negativeInfinity;
                int valid = 0;
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    bool ok = true;
                    for (int k = 0; k < 3; k++) if (triangles[i + k] < 0 || triangles[i + k] >= localVertices.Length) ok = false;
                    if (!ok) continue;
                    for (int k = 0; k < 3; k++)
                    {
                        localMin = Vector3.Min(localMin, localVertices[triangles[i + k]]);
                        localMax = Vector3.Max(localMax, localVertices[triangles[i + k]]);
                    }
                    triangles[valid++] = triangles[i];
                    triangles[valid++] = triangles[i + 1];
                    triangles[valid++] = triangles[i + 2];
                }
                if (valid < triangles.Length) Array.Resize(ref triangles, valid);
            }
            return triangles.Length >= 3;
        }

        bool EnsureWorld()
        {
            if (!Bake()) return false;
            Matrix4x4 m = transform.localToWorldMatrix;
            if (worldVertices == null || tree == null || !SameMatrix(m, worldMatrix))
            {
                worldMatrix = m;
                worldVertices = new Vector3[localVertices.Length];
                for (int i = 0; i < localVertices.Length; i++) worldVertices[i] = m.MultiplyPoint(localVertices[i]);
                tree = new TriangleTree(worldVertices, triangles);
            }
            return true;
        }

        static bool SameMatrix(Matrix4x4 a, Matrix4x4 b)
        {
            for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
            return true;
        }

        internal override Shape WorldShape()
        {
            if (!EnsureWorld()) return new Shape();
            Shape s = new Shape();
            s.kind = ShapeKind.Mesh;
            s.mesh = this;
            Transform t = transform;
            Vector3 localCenter = (localMin + localMax) * 0.5f;
            s.SetBox(t.TransformPoint(localCenter), t.rotation, Vector3.Scale((localMax - localMin) * 0.5f, t.lossyScale));
            return s;
        }

        internal void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            tree.GetRootBounds(out min, out max);
        }

        internal float DistanceWorld(Vector3 p, out Vector3 closest, out Vector3 normal)
        {
            int tri;
            closest = tree.Closest(p, out tri);
            Vector3 face = tree.FaceNormal(tri);
            Vector3 diff = p - closest;
            float d = diff.magnitude;
            if (d < 1e-7f)
            {
                normal = face;
                return 0f;
            }
            if (Vector3.Dot(diff, face) >= 0f)
            {
                normal = diff / d;
                return d;
            }
            normal = face;
            return -d;
        }

        internal bool SweepWorld(Vector3 o, float rad, Vector3 d, float maxDist, ref RaycastHit hit)
        {
            if (rad <= 0f)
            {
                float t, u, v;
                int tri;
                if (!tree.Raycast(o, d, maxDist, Physics.queriesHitBackfaces, out t, out tri, out u, out v)) return false;
                hit.m_Point = o + d * t;
                Vector3 face = tree.FaceNormal(tri);
                hit.m_Normal = Vector3.Dot(face, d) > 0f ? -face : face;
                hit.m_Distance = t;
                hit.m_Triangle = tri;
                hit.m_Barycentric = new Vector3(1f - u - v, u, v);
                if (uvs != null && uvs.Length == localVertices.Length)
                {
                    hit.m_UV = uvs[triangles[tri * 3]] * (1f - u - v) + uvs[triangles[tri * 3 + 1]] * u + uvs[triangles[tri * 3 + 2]] * v;
                }
                return true;
            }
            float st;
            int stri;
            Vector3 point, normal;
            if (!tree.SweepSphere(o, rad, d, maxDist, out st, out stri, out point, out normal)) return false;
            hit.m_Point = point;
            hit.m_Normal = normal;
            hit.m_Distance = st;
            hit.m_Triangle = stri;
            return true;
        }
    }

    // A bounding-volume tree over world-space triangles.
    internal sealed class TriangleTree
    {
        struct Node
        {
            public Vector3 min, max;
            public int left, right, start, count;
        }

        readonly Vector3[] v;
        readonly int[] tri;
        readonly int[] order;
        readonly Node[] nodes;
        int nodeCount;
        readonly Vector3[] triMin, triMax, normals;
        readonly float[] keys;

        internal TriangleTree(Vector3[] vertices, int[] triangles)
        {
            v = vertices;
            tri = triangles;
            int n = triangles.Length / 3;
            order = new int[n];
            triMin = new Vector3[n];
            triMax = new Vector3[n];
            normals = new Vector3[n];
            keys = new float[n];
            for (int i = 0; i < n; i++)
            {
                order[i] = i;
                Vector3 a = v[tri[i * 3]], b = v[tri[i * 3 + 1]], c = v[tri[i * 3 + 2]];
                triMin[i] = Vector3.Min(a, Vector3.Min(b, c));
                triMax[i] = Vector3.Max(a, Vector3.Max(b, c));
                Vector3 nrm = Vector3.Cross(b - a, c - a);
                normals[i] = nrm.sqrMagnitude > 1e-20f ? nrm.normalized : Vector3.up;
            }
            nodes = new Node[Math.Max(1, 2 * n)];
            Build(0, n);
        }

        internal Vector3 FaceNormal(int t)
        {
            return normals[t];
        }

        internal void GetRootBounds(out Vector3 min, out Vector3 max)
        {
            min = nodes[0].min;
            max = nodes[0].max;
        }

        int Build(int start, int count)
        {
            int index = nodeCount++;
            Node node = new Node();
            node.min = Vector3.positiveInfinity;
            node.max = Vector3.negativeInfinity;
            Vector3 cmin = Vector3.positiveInfinity, cmax = Vector3.negativeInfinity;
            for (int i = start; i < start + count; i++)
            {
                int t = order[i];
                node.min = Vector3.Min(node.min, triMin[t]);
                node.max = Vector3.Max(node.max, triMax[t]);
                Vector3 centre = (triMin[t] + triMax[t]) * 0.5f;
                cmin = Vector3.Min(cmin, centre);
                cmax = Vector3.Max(cmax, centre);
            }
            if (count <= 4)
            {
                node.start = start;
                node.count = count;
                nodes[index] = node;
                return index;
            }
            Vector3 ext = cmax - cmin;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : (ext.y >= ext.z ? 1 : 2);
            for (int i = start; i < start + count; i++)
            {
                Vector3 centre = (triMin[order[i]] + triMax[order[i]]) * 0.5f;
                keys[i] = axis == 0 ? centre.x : (axis == 1 ? centre.y : centre.z);
            }
            Array.Sort(keys, order, start, count);
            int half = count / 2;
            node.left = Build(start, half);
            node.right = Build(start + half, count - half);
            nodes[index] = node;
            return index;
        }

        static float AabbDistanceSq(Vector3 p, Vector3 min, Vector3 max)
        {
            float dx = Mathf.Max(0f, Mathf.Max(min.x - p.x, p.x - max.x));
            float dy = Mathf.Max(0f, Mathf.Max(min.y - p.y, p.y - max.y));
            float dz = Mathf.Max(0f, Mathf.Max(min.z - p.z, p.z - max.z));
            return dx * dx + dy * dy + dz * dz;
        }

        internal Vector3 Closest(Vector3 p, out int bestTri)
        {
            bestTri = 0;
            Vector3 best = p;
            float bestD = float.PositiveInfinity;
            Stack<int> stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                Node node = nodes[stack.Pop()];
                if (AabbDistanceSq(p, node.min, node.max) >= bestD) continue;
                if (node.count > 0)
                {
                    for (int i = node.start; i < node.start + node.count; i++)
                    {
                        int t = order[i];
                        Vector3 q = PhysicsGeometry.ClosestPointOnTriangle(p, v[tri[t * 3]], v[tri[t * 3 + 1]], v[tri[t * 3 + 2]]);
                        float d = (p - q).sqrMagnitude;
                        if (d < bestD)
                        {
                            bestD = d;
                            best = q;
                            bestTri = t;
                        }
                    }
                    continue;
                }
                Node l = nodes[node.left], r = nodes[node.right];
                // visit the nearer child first
                if (AabbDistanceSq(p, l.min, l.max) <= AabbDistanceSq(p, r.min, r.max))
                {
                    stack.Push(node.right);
                    stack.Push(node.left);
                }
                else
                {
                    stack.Push(node.left);
                    stack.Push(node.right);
                }
            }
            return best;
        }

        internal bool Raycast(Vector3 o, Vector3 d, float maxDist, bool twoSided, out float bestT, out int bestTri, out float bestU, out float bestV)
        {
            bestT = maxDist;
            bestTri = -1;
            bestU = bestV = 0f;
            Stack<int> stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                Node node = nodes[stack.Pop()];
                float t0, t1;
                if (!PhysicsGeometry.RayAabb(o, d, node.min, node.max, out t0, out t1) || t1 < 0f || t0 > bestT) continue;
                if (node.count == 0)
                {
                    stack.Push(node.left);
                    stack.Push(node.right);
                    continue;
                }
                for (int i = node.start; i < node.start + node.count; i++)
                {
                    int t = order[i];
                    float tt, u, vv;
                    if (PhysicsGeometry.RayTriangle(o, d, v[tri[t * 3]], v[tri[t * 3 + 1]], v[tri[t * 3 + 2]], twoSided, out tt, out u, out vv) && tt <= bestT)
                    {
                        bestT = tt;
                        bestTri = t;
                        bestU = u;
                        bestV = vv;
                    }
                }
            }
            return bestTri >= 0;
        }

        // A sphere swept against each triangle: its plane pushed out by rad towards the sphere, and its edges
        // grown into capsules (which round the corners too).
        internal bool SweepSphere(Vector3 o, float rad, Vector3 d, float maxDist, out float bestT, out int bestTri, out Vector3 bestPoint, out Vector3 bestNormal)
        {
            bestT = maxDist;
            bestTri = -1;
            bestPoint = bestNormal = Vector3.zero;
            Vector3 grow = new Vector3(rad, rad, rad);
            Stack<int> stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                Node node = nodes[stack.Pop()];
                float t0, t1;
                if (!PhysicsGeometry.RayAabb(o, d, node.min - grow, node.max + grow, out t0, out t1) || t1 < 0f || t0 > bestT) continue;
                if (node.count == 0)
                {
                    stack.Push(node.left);
                    stack.Push(node.right);
                    continue;
                }
                for (int i = node.start; i < node.start + node.count; i++)
                {
                    int t = order[i];
                    Vector3 a = v[tri[t * 3]], b = v[tri[t * 3 + 1]], c = v[tri[t * 3 + 2]];
                    Vector3 nf = normals[t];
                    float side = Vector3.Dot(o - a, nf) >= 0f ? 1f : -1f;
                    Vector3 nn = nf * side;
                    float denom = Vector3.Dot(d, nn);
                    if (denom < -1e-9f)
                    {
                        float tt = (rad - Vector3.Dot(o - a, nn)) / denom;
                        if (tt >= 0f && tt <= bestT)
                        {
                            Vector3 pc = o + d * tt - nn * rad;
                            if (PhysicsGeometry.InsideTriangle(pc, a, b, c, nf))
                            {
                                bestT = tt;
                                bestTri = t;
                                bestPoint = pc;
                                bestNormal = nn;
                            }
                        }
                    }
                    for (int e = 0; e < 3; e++)
                    {
                        Vector3 p = e == 0 ? a : (e == 1 ? b : c);
                        Vector3 q = e == 0 ? b : (e == 1 ? c : a);
                        float te;
                        if (PhysicsGeometry.RayCapsule(o, d, p, q, rad, out te) && te <= bestT)
                        {
                            Vector3 centre = o + d * te;
                            Vector3 cp = PhysicsGeometry.ClosestPointOnSegment(centre, p, q);
                            Vector3 n = centre - cp;
                            bestT = te;
                            bestTri = t;
                            bestPoint = cp;
                            bestNormal = n.sqrMagnitude > 1e-14f ? n.normalized : -d;
                        }
                    }
                }
            }
            return bestTri >= 0;
        }
    }
}
