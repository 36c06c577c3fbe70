// Stand-in for Unity's physics: colliders as world-space shapes, and the geometry the queries and the physics step
// share (closest points, signed distances, ray and sphere sweeps, contact depth between two shapes).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Shape holds one collider or query volume in world space as a kind plus the fields that kind
    /// uses, and its SignedDistance, GetAabb and StartsInside answer point questions for it,
    /// handing mesh and terrain kinds on to their colliders. PhysicsGeometry builds on these. Sweep
    /// first checks whether any sample point of the mover starts inside the target and reports that
    /// as overlapped; otherwise it sweeps each sample as a sphere through SweepSphere and keeps the
    /// nearest hit. Contact measures penetration between two shapes, swapping the pair and negating
    /// the normal where needed. Round shapes are sampled along their segment and refined by a
    /// ternary search, two boxes are tested on separating axes, and a box against a mesh or terrain
    /// is tested at 15 points.
    /// </summary>
    internal enum ShapeKind
    {
        None,
        Round,
        Box,
        Mesh,
        Terrain
    }

    // One collider or query volume in world space. Round is the segment a-b grown by r: a sphere when a == b, a point
    // (a ray's origin) when r is 0 too. Box is an oriented box (centre c, unit axes ax/ay/az, half extents h). Mesh and
    // Terrain ask their collider; a mesh also carries the box around it, used where a mesh is the moving side.
    internal struct Shape
    {
        internal ShapeKind kind;
        internal Vector3 a, b;
        internal float r;
        internal Vector3 c, ax, ay, az, h;
        internal bool hasBox;
        internal MeshCollider mesh;
        internal TerrainCollider terrain;

        internal static Shape Round(Vector3 a, Vector3 b, float r)
        {
            Shape s = new Shape();
            s.kind = ShapeKind.Round;
            s.a = a;
            s.b = b;
            s.r = Mathf.Max(0f, r);
            return s;
        }

        internal static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            Shape s = new Shape();
            s.kind = ShapeKind.Box;
            s.SetBox(center, rotation, half);
            return s;
        }

        internal void SetBox(Vector3 center, Quaternion rotation, Vector3 half)
        {
            c = center;
            ax = rotation * Vector3.right;
            ay = rotation * Vector3.up;
            az = rotation * Vector3.forward;
            h = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            hasBox = true;
        }

        internal Vector3 Axis(int i)
        {
            return i == 0 ? ax : (i == 1 ? ay : az);
        }

        internal bool IsPoint
        {
            get { return kind == ShapeKind.Round && r <= 0f && (b - a).sqrMagnitude < 1e-12f; }
        }

        internal void GetAabb(out Vector3 min, out Vector3 max)
        {
            switch (kind)
            {
                case ShapeKind.Round:
                    Vector3 rr = new Vector3(r, r, r);
                    min = Vector3.Min(a, b) - rr;
                    max = Vector3.Max(a, b) + rr;
                    return;
                case ShapeKind.Box:
                    Vector3 e = BoxExtent();
                    min = c - e;
                    max = c + e;
                    return;
                case ShapeKind.Mesh:
                    mesh.GetWorldAabb(out min, out max);
                    return;
                case ShapeKind.Terrain:
                    min = c;
                    max = c + h;
                    return;
            }
            min = Vector3.positiveInfinity;
            max = Vector3.negativeInfinity;
        }

        internal Vector3 BoxExtent()
        {
            return new Vector3(
                Mathf.Abs(ax.x) * h.x + Mathf.Abs(ay.x) * h.y + Mathf.Abs(az.x) * h.z,
                Mathf.Abs(ax.y) * h.x + Mathf.Abs(ay.y) * h.y + Mathf.Abs(az.y) * h.z,
                Mathf.Abs(ax.z) * h.x + Mathf.Abs(ay.z) * h.y + Mathf.Abs(az.z) * h.z);
        }

        // Distance from p to the surface, negative inside; closest is the nearest surface point and normal the outward
        // direction there (from the surface towards p when p is outside).
        internal float SignedDistance(Vector3 p, out Vector3 closest, out Vector3 normal)
        {
            switch (kind)
            {
                case ShapeKind.Round:
                    Vector3 q = PhysicsGeometry.ClosestPointOnSegment(p, a, b);
                    Vector3 diff = p - q;
                    float d = diff.magnitude;
                    normal = d > 1e-7f ? diff / d : PhysicsGeometry.AnyPerpendicular(b - a);
                    closest = q + normal * r;
                    return d - r;
                case ShapeKind.Box:
                    return BoxDistance(p, out closest, out normal);
                case ShapeKind.Mesh:
                    return mesh.DistanceWorld(p, out closest, out normal);
                case ShapeKind.Terrain:
                    return terrain.DistanceWorld(ref this, p, out closest, out normal);
            }
            closest = p;
            normal = Vector3.up;
            return float.PositiveInfinity;
        }

        float BoxDistance(Vector3 p, out Vector3 closest, out Vector3 normal)
        {
            Vector3 rel = p - c;
            float qx = Vector3.Dot(rel, ax), qy = Vector3.Dot(rel, ay), qz = Vector3.Dot(rel, az);
            if (Mathf.Abs(qx) > h.x || Mathf.Abs(qy) > h.y || Mathf.Abs(qz) > h.z)
            {
                closest = c + ax * Mathf.Clamp(qx, -h.x, h.x) + ay * Mathf.Clamp(qy, -h.y, h.y) + az * Mathf.Clamp(qz, -h.z, h.z);
                Vector3 diff = p - closest;
                float d = diff.magnitude;
                normal = d > 1e-7f ? diff / d : ay;
                return d;
            }
            float dx = h.x - Mathf.Abs(qx), dy = h.y - Mathf.Abs(qy), dz = h.z - Mathf.Abs(qz);
            float depth;
            if (dy <= dx && dy <= dz)
            {
                normal = qy >= 0f ? ay : -ay;
                depth = dy;
            }
            else if (dx <= dz)
            {
                normal = qx >= 0f ? ax : -ax;
                depth = dx;
            }
            else
            {
                normal = qz >= 0f ? az : -az;
                depth = dz;
            }
            closest = p + normal * depth;
            return -depth;
        }

        // Whether a sphere of radius rad at p already overlaps this shape (a query starting there skips it). A ray
        // (rad 0) starting inside a box, sphere or capsule counts; meshes are one-sided surfaces and the terrain's ray
        // march finds only crossings from above, so those answer false for rays.
        internal bool StartsInside(Vector3 p, float rad)
        {
            if (kind == ShapeKind.None) return false;
            Vector3 cp, n;
            if (rad <= 0f && (kind == ShapeKind.Mesh || kind == ShapeKind.Terrain)) return false;
            float sd = SignedDistance(p, out cp, out n);
            if (kind == ShapeKind.Mesh) return sd < rad - 1e-5f && sd > -rad;
            return sd < rad - 1e-5f;
        }
    }

    internal static class PhysicsGeometry
    {
        internal static Vector3 AnyPerpendicular(Vector3 v)
        {
            if (v.sqrMagnitude < 1e-12f) return Vector3.up;
            Vector3 p = Vector3.Cross(v, Vector3.up);
            if (p.sqrMagnitude < 1e-8f) p = Vector3.Cross(v, Vector3.right);
            return p.normalized;
        }

        internal static Vector3 ClosestPointOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        // The closest pair of points between segments p1-q1 and p2-q2.
        internal static void ClosestPointsOnSegments(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, w = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, w);
            float s, t;
            if (a < 1e-12f && e < 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a < 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float cc = Vector3.Dot(d1, w);
                if (e < 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-cc / a);
                }
                else
                {
                    float bb = Vector3.Dot(d1, d2);
                    float denom = a * e - bb * bb;
                    s = denom > 1e-12f ? Mathf.Clamp01((bb * f - cc * e) / denom) : 0f;
                    t = (bb * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-cc / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((bb - cc) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        // Nearest point of triangle abc to p: the projection onto its plane when that falls inside, else the nearest
        // point of its edges.
        internal static Vector3 ClosestPointOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 n = Vector3.Cross(b - a, c - a);
            float n2 = n.sqrMagnitude;
            if (n2 > 1e-20f)
            {
                Vector3 q = p - n * (Vector3.Dot(p - a, n) / n2);
                if (InsideTriangle(q, a, b, c, n)) return q;
            }
            Vector3 best = ClosestPointOnSegment(p, a, b);
            float bestD = (p - best).sqrMagnitude;
            Vector3 e2 = ClosestPointOnSegment(p, b, c);
            float d2 = (p - e2).sqrMagnitude;
            if (d2 < bestD)
            {
                best = e2;
                bestD = d2;
            }
            Vector3 e3 = ClosestPointOnSegment(p, c, a);
            if ((p - e3).sqrMagnitude < bestD) best = e3;
            return best;
        }

        // q lies in the plane of abc (whose unnormalized normal is n): is it inside the triangle?
        internal static bool InsideTriangle(Vector3 q, Vector3 a, Vector3 b, Vector3 c, Vector3 n)
        {
            return Vector3.Dot(Vector3.Cross(b - a, q - a), n) >= 0f
                && Vector3.Dot(Vector3.Cross(c - b, q - b), n) >= 0f
                && Vector3.Dot(Vector3.Cross(a - c, q - c), n) >= 0f;
        }

        // Ray against triangle abc. The front face is the one whose normal is Cross(b - a, c - a) (Unity's clockwise
        // winding); back faces are hit only when twoSided. u and v weigh b and c.
        internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, bool twoSided, out float t, out float u, out float v)
        {
            t = u = v = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 pv = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, pv);
            if (det < 1e-12f && (!twoSided || det > -1e-12f)) return false;
            float inv = 1f / det;
            Vector3 tv = o - a;
            u = Vector3.Dot(tv, pv) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 qv = Vector3.Cross(tv, e1);
            v = Vector3.Dot(d, qv) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, qv) * inv;
            return t >= 0f;
        }

        // First t >= 0 where o + d*t is within r of c (0 when o starts inside).
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            return true;
        }

        // First t where o + d*t is within r of the segment a-b.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.PositiveInfinity;
            bool found = false;
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-7f)
            {
                Vector3 u = ab / len;
                Vector3 m = o - a;
                float md = Vector3.Dot(m, u), dd = Vector3.Dot(d, u);
                Vector3 mp = m - u * md, dp = d - u * dd;
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - r * r;
                if (qa > 1e-12f)
                {
                    float disc = qb * qb - qa * qc;
                    if (disc >= 0f)
                    {
                        float tc = (-qb - Mathf.Sqrt(disc)) / qa;
                        if (tc >= 0f)
                        {
                            float s = md + dd * tc;
                            if (s >= 0f && s <= len)
                            {
                                t = tc;
                                found = true;
                            }
                        }
                    }
                }
            }
            float ts;
            if (RaySphere(o, d, a, r, out ts) && ts < t)
            {
                t = ts;
                found = true;
            }
            if (len > 1e-7f && RaySphere(o, d, b, r, out ts) && ts < t)
            {
                t = ts;
                found = true;
            }
            return found;
        }

        // Ray against box grown by rad (faces pushed out by rad, edges and corners rounded), origin outside it.
        internal static bool RayBox(Vector3 o, Vector3 d, ref Shape box, float rad, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 rel = o - box.c;
            float[] q = { Vector3.Dot(rel, box.ax), Vector3.Dot(rel, box.ay), Vector3.Dot(rel, box.az) };
            float[] v = { Vector3.Dot(d, box.ax), Vector3.Dot(d, box.ay), Vector3.Dot(d, box.az) };
            float[] hh = { box.h.x, box.h.y, box.h.z };
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(v[i]) < 1e-9f) continue;
                float s = v[i] > 0f ? -1f : 1f;
                float ti = (s * (hh[i] + rad) - q[i]) / v[i];
                if (ti < -1e-6f || ti >= t) continue;
                ti = Mathf.Max(ti, 0f);
                int j = (i + 1) % 3, k = (i + 2) % 3;
                float qj = q[j] + v[j] * ti, qk = q[k] + v[k] * ti;
                if (Mathf.Abs(qj) <= hh[j] + 1e-5f && Mathf.Abs(qk) <= hh[k] + 1e-5f)
                {
                    t = ti;
                    normal = box.Axis(i) * s;
                }
            }
            if (rad > 0f)
            {
                for (int i = 0; i < 3; i++)
                {
                    int j = (i + 1) % 3, k = (i + 2) % 3;
                    for (int sj = -1; sj <= 1; sj += 2)
                    {
                        for (int sk = -1; sk <= 1; sk += 2)
                        {
                            Vector3 mid = box.c + box.Axis(j) * (sj * hh[j]) + box.Axis(k) * (sk * hh[k]);
                            Vector3 e0 = mid - box.Axis(i) * hh[i], e1 = mid + box.Axis(i) * hh[i];
                            float te;
                            if (RayCapsule(o, d, e0, e1, rad, out te) && te < t)
                            {
                                t = te;
                                Vector3 center = o + d * te;
                                normal = (center - ClosestPointOnSegment(center, e0, e1)).normalized;
                            }
                        }
                    }
                }
            }
            return !float.IsPositiveInfinity(t);
        }

        // Slab test of the ray o + d*t against an axis-aligned box; gives the parameter range inside it.
        internal static bool RayAabb(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out float tExit)
        {
            tEnter = float.NegativeInfinity;
            tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : (i == 1 ? o.y : o.z);
                float di = i == 0 ? d.x : (i == 1 ? d.y : d.z);
                float lo = i == 0 ? min.x : (i == 1 ? min.y : min.z);
                float hi = i == 0 ? max.x : (i == 1 ? max.y : max.z);
                if (Mathf.Abs(di) < 1e-12f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tEnter) tEnter = t1;
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return true;
        }

        internal static bool AabbOverlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB, float margin)
        {
            return minA.x <= maxB.x + margin && maxA.x >= minB.x - margin
                && minA.y <= maxB.y + margin && maxA.y >= minB.y - margin
                && minA.z <= maxB.z + margin && maxA.z >= minB.z - margin;
        }

        // Sweeps a sphere (centre o, radius rad; 0 is a ray) along the unit direction d. Fills the hit's point, normal
        // and distance. The caller has checked that the sphere does not start inside the target.
        internal static bool SweepSphere(Vector3 o, float rad, Vector3 d, float maxDist, ref Shape target, ref RaycastHit hit)
        {
            float t;
            Vector3 n;
            switch (target.kind)
            {
                case ShapeKind.Round:
                    if (!RayCapsule(o, d, target.a, target.b, target.r + rad, out t) || t > maxDist) return false;
                    Vector3 center = o + d * t;
                    Vector3 q = ClosestPointOnSegment(center, target.a, target.b);
                    n = center - q;
                    n = n.sqrMagnitude > 1e-14f ? n.normalized : -d;
                    hit.m_Point = q + n * target.r;
                    hit.m_Normal = n;
                    hit.m_Distance = t;
                    hit.m_Triangle = -1;
                    return true;
                case ShapeKind.Box:
                    if (!RayBox(o, d, ref target, rad, out t, out n) || t > maxDist) return false;
                    hit.m_Point = o + d * t - n * rad;
                    hit.m_Normal = n;
                    hit.m_Distance = t;
                    hit.m_Triangle = -1;
                    return true;
                case ShapeKind.Mesh:
                    return target.mesh.SweepWorld(o, rad, d, maxDist, ref hit);
                case ShapeKind.Terrain:
                    return target.terrain.SweepWorld(ref target, o, rad, d, maxDist, ref hit);
            }
            return false;
        }

        // Points along a round mover's segment at which sphere sweeps stand for the whole capsule.
        internal static int SampleCount(Vector3 a, Vector3 b, float rad, float spacing)
        {
            float len = (b - a).magnitude;
            if (len < 1e-6f) return 1;
            float step = rad > 0f ? rad * spacing : len / 16f;
            return Mathf.Clamp(Mathf.CeilToInt(len / step), 1, 48) + 1;
        }

        internal static Vector3 Sample(Vector3 a, Vector3 b, int i, int count)
        {
            return count <= 1 ? a : Vector3.Lerp(a, b, (float)i / (count - 1));
        }

        // Sweeps the round shape mover along d against target. overlapped tells that it starts inside the target.
        internal static bool Sweep(ref Shape mover, Vector3 d, float maxDist, ref Shape target, out RaycastHit hit, out bool overlapped)
        {
            hit = new RaycastHit();
            overlapped = false;
            // A round mover is swept as a row of spheres, up to 49 of them, spaced along its
            // segment. Between samples, that row of spheres covers less than the capsule's sides,
            // so grazing hits can come out later or be missed. Unity's capsule casts sweep the
            // whole capsule instead.
            int count = SampleCount(mover.a, mover.b, mover.r, 0.25f);
            for (int i = 0; i < count; i++)
            {
                if (target.StartsInside(Sample(mover.a, mover.b, i, count), mover.r))
                {
                    overlapped = true;
                    return true;
                }
            }
            bool found = false;
            float best = maxDist;
            for (int i = 0; i < count; i++)
            {
                RaycastHit h = new RaycastHit();
                if (SweepSphere(Sample(mover.a, mover.b, i, count), mover.r, d, best, ref target, ref h) && h.m_Distance <= best)
                {
                    best = h.m_Distance;
                    hit = h;
                    found = true;
                }
            }
            return found;
        }

        // Contact between two shapes: normal pushes A out of B, depth > 0 is penetration and depth < 0 a gap. False
        // when the pair is not one the stand-in measures.
        internal static bool Contact(ref Shape A, ref Shape B, out Vector3 normal, out float depth, out Vector3 point)
        {
            if (A.kind == ShapeKind.Round) return RoundContact(ref A, ref B, out normal, out depth, out point);
            if (B.kind == ShapeKind.Round)
            {
                bool ok = RoundContact(ref B, ref A, out normal, out depth, out point);
                normal = -normal;
                return ok;
            }
            if (A.hasBox && B.kind == ShapeKind.Box) return BoxBox(ref A, ref B, out normal, out depth, out point);
            if (A.hasBox && (B.kind == ShapeKind.Mesh || B.kind == ShapeKind.Terrain)) return BoxSurface(ref A, ref B, out normal, out depth, out point);
            if (B.hasBox && (A.kind == ShapeKind.Mesh || A.kind == ShapeKind.Terrain))
            {
                bool ok = BoxSurface(ref B, ref A, out normal, out depth, out point);
                normal = -normal;
                return ok;
            }
            normal = Vector3.up;
            depth = float.NegativeInfinity;
            point = Vector3.zero;
            return false;
        }

        // Signed distance from p to B as a round shape of radius rad sees it: a mesh is a surface, so a sphere
        // wholly behind it does not touch it.
        static float RoundDistance(ref Shape B, Vector3 p, float rad, out Vector3 closest, out Vector3 normal)
        {
            float sd = B.SignedDistance(p, out closest, out normal);
            if (B.kind == ShapeKind.Mesh && sd <= -rad) return float.PositiveInfinity;
            return sd;
        }

        static bool RoundContact(ref Shape A, ref Shape B, out Vector3 normal, out float depth, out Vector3 point)
        {
            if (B.kind == ShapeKind.Round)
            {
                Vector3 p, q;
                ClosestPointsOnSegments(A.a, A.b, B.a, B.b, out p, out q);
                Vector3 diff = p - q;
                float d = diff.magnitude;
                normal = d > 1e-7f ? diff / d : Vector3.up;
                depth = A.r + B.r - d;
                point = q + normal * B.r;
                return true;
            }
            if (B.kind == ShapeKind.None)
            {
                normal = Vector3.up;
                depth = float.NegativeInfinity;
                point = Vector3.zero;
                return false;
            }
            int count = SampleCount(A.a, A.b, A.r, 0.5f);
            int bestIndex = 0;
            float bestSd = float.PositiveInfinity;
            Vector3 bestClosest = Vector3.zero, bestNormal = Vector3.up;
            for (int i = 0; i < count; i++)
            {
                Vector3 cp, n;
                float sd = RoundDistance(ref B, Sample(A.a, A.b, i, count), A.r, out cp, out n);
                if (sd < bestSd)
                {
                    bestSd = sd;
                    bestIndex = i;
                    bestClosest = cp;
                    bestNormal = n;
                }
            }
            if (count > 1 && !float.IsPositiveInfinity(bestSd))
            {
                // refine between the neighbouring samples (the distance is convex along the segment for convex B)
                float lo = (float)Mathf.Max(0, bestIndex - 1) / (count - 1);
                float hi = (float)Mathf.Min(count - 1, bestIndex + 1) / (count - 1);
                for (int it = 0; it < 16; it++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    Vector3 c1, n1, c2, n2;
                    float f1 = RoundDistance(ref B, Vector3.Lerp(A.a, A.b, m1), A.r, out c1, out n1);
                    float f2 = RoundDistance(ref B, Vector3.Lerp(A.a, A.b, m2), A.r, out c2, out n2);
                    if (f1 < f2) hi = m2;
                    else lo = m1;
                }
                Vector3 cm, nm;
                float fm = RoundDistance(ref B, Vector3.Lerp(A.a, A.b, (lo + hi) * 0.5f), A.r, out cm, out nm);
                if (fm < bestSd)
                {
                    bestSd = fm;
                    bestClosest = cm;
                    bestNormal = nm;
                }
            }
            normal = bestNormal;
            point = bestClosest;
            depth = A.r - bestSd;
            return !float.IsPositiveInfinity(bestSd);
        }

        static float ProjectBox(ref Shape s, Vector3 axis)
        {
            return s.h.x * Mathf.Abs(Vector3.Dot(s.ax, axis)) + s.h.y * Mathf.Abs(Vector3.Dot(s.ay, axis)) + s.h.z * Mathf.Abs(Vector3.Dot(s.az, axis));
        }

        // Separating axes between two oriented boxes: the axis of least overlap is the contact normal.
        static bool BoxBox(ref Shape A, ref Shape B, out Vector3 normal, out float depth, out Vector3 point)
        {
            Vector3 dist = A.c - B.c;
            float best = float.PositiveInfinity, bestDepth = float.PositiveInfinity;
            Vector3 bestAxis = Vector3.up;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis;
                if (i < 3) axis = A.Axis(i);
                else if (i < 6) axis = B.Axis(i - 3);
                else axis = Vector3.Cross(A.Axis((i - 6) / 3), B.Axis((i - 6) % 3));
                float len = axis.magnitude;
                if (len < 1e-5f) continue;
                axis /= len;
                float along = Vector3.Dot(dist, axis);
                float overlap = ProjectBox(ref A, axis) + ProjectBox(ref B, axis) - Mathf.Abs(along);
                // face axes win ties against edge axes so resting boxes push straight out
                float score = i < 6 ? overlap : overlap + 1e-3f;
                if (score < best)
                {
                    best = score;
                    bestDepth = overlap;
                    bestAxis = along >= 0f ? axis : -axis;
                }
            }
            normal = bestAxis;
            depth = bestDepth;
            // the corner of A deepest into B
            point = A.c;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = A.Axis(i);
                float hi = i == 0 ? A.h.x : (i == 1 ? A.h.y : A.h.z);
                point -= axis * (hi * Mathf.Sign(Vector3.Dot(axis, normal)));
            }
            return !float.IsPositiveInfinity(best);
        }

        // A box against a mesh or terrain: the deepest of the box's corners, face centres and centre.
        static bool BoxSurface(ref Shape A, ref Shape B, out Vector3 normal, out float depth, out Vector3 point)
        {
            normal = Vector3.up;
            point = A.c;
            depth = float.NegativeInfinity;
            float limit = Mathf.Max(A.h.x, Mathf.Max(A.h.y, A.h.z)) * 2f;
            // Only the 8 corners, the 6 face centres and the centre are measured. A mesh or
            // terrain peak that presses into a box face between those points therefore shows no
            // penetration, whereas Unity's physics finds contact against the whole box.
            for (int i = 0; i < 15; i++)
            {
                Vector3 p;
                if (i < 8) p = A.c + A.ax * ((i & 1) == 0 ? -A.h.x : A.h.x) + A.ay * ((i & 2) == 0 ? -A.h.y : A.h.y) + A.az * ((i & 4) == 0 ? -A.h.z : A.h.z);
                else if (i < 14)
                {
                    int axis = (i - 8) / 2;
                    float s = (i & 1) == 0 ? -1f : 1f;
                    float hi = axis == 0 ? A.h.x : (axis == 1 ? A.h.y : A.h.z);
                    p = A.c + A.Axis(axis) * (s * hi);
                }
                else p = A.c;
                Vector3 cp, n;
                float sd = B.SignedDistance(p, out cp, out n);
                if (B.kind == ShapeKind.Mesh && sd < -limit) continue;
                if (-sd > depth)
                {
                    depth = -sd;
                    normal = n;
                    point = cp;
                }
            }
            return !float.IsNegativeInfinity(depth);
        }
    }
}
