// Stand-in for Unity's physics: Collider and the box, sphere and capsule colliders, measured in world space from
// their transform (position, rotation and lossyScale) each time they are asked.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Collider and its box, sphere and capsule subclasses turn their settings and transform into a
    /// world-space Shape, which bounds, ClosestPoint and Raycast read through CachedShape. That
    /// cache is rebuilt when the chain of transforms from the collider up to the root differs in
    /// any member, local position, rotation or scale, compared with exact float equality, or when
    /// the subclass's SameParams reports a changed centre, size, radius, height or direction. Each
    /// rebuild stores the chain and the parameters again, so the next call can compare against
    /// them. CachedBody keeps the nearest Rigidbody the same way, keyed on
    /// PhysicsWorld.bodiesVersion and the list of parent transforms.
    /// </summary>
    public class Collider : Component
    {
        bool enabledValue = true;
        PhysicMaterial sharedMaterialValue;
        [NonSerialized] PhysicMaterial instanceMaterial;

        public bool isTrigger;
        public float contactOffset = 0.01f;

        public Collider()
        {
            PhysicsWorld.Register(this);
        }

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public Rigidbody attachedRigidbody
        {
            get { return PhysicsWorld.BodyOf(this); }
        }

        public Bounds bounds
        {
            get
            {
                Vector3 min, max;
                Shape s = CachedShape(out min, out max);
                if (s.kind == ShapeKind.None) return new Bounds(transform.position, Vector3.zero);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public PhysicMaterial sharedMaterial
        {
            get { return sharedMaterialValue; }
            set { sharedMaterialValue = value; instanceMaterial = null; }
        }

        // As in Unity, reading material gives this collider its own copy of the shared material.
        public PhysicMaterial material
        {
            get
            {
                if (instanceMaterial == null)
                {
                    instanceMaterial = sharedMaterialValue != null ? Instantiate(sharedMaterialValue) : new PhysicMaterial("Default (Instance)");
                    sharedMaterialValue = instanceMaterial;
                }
                return instanceMaterial;
            }
            set
            {
                sharedMaterialValue = value;
                instanceMaterial = value;
            }
        }

        // The point on the collider nearest to position (position itself when inside).
        public Vector3 ClosestPoint(Vector3 position)
        {
            Shape s = CachedShape();
            Vector3 closest, normal;
            float d = s.SignedDistance(position, out closest, out normal);
            if (s.kind == ShapeKind.None) return position;
            return d <= 0f ? position : closest;
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return bounds.ClosestPoint(position);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Shape mover = Shape.Round(ray.origin, ray.origin, 0f);
            Shape target = CachedShape();
            bool overlapped;
            RaycastHit hit;
            if (!PhysicsGeometry.Sweep(ref mover, ray.direction, maxDistance, ref target, out hit, out overlapped) || overlapped) return false;
            hit.m_Collider = this;
            hitInfo = hit;
            return true;
        }

        // The collider in world space now; None when it has nothing to collide with.
        internal virtual Shape WorldShape()
        {
            return new Shape();
        }

        // Whether the collider's own values (centre, size...) are those SaveParams kept.
        internal virtual bool SameParams() { return true; }
        internal virtual void SaveParams() { }

        [NonSerialized] bool cacheValid;
        [NonSerialized] Shape cachedShape;
        [NonSerialized] Vector3 cachedMin, cachedMax;
        [NonSerialized] Transform[] chain = new Transform[0];
        [NonSerialized] Vector3[] chainPosition = new Vector3[0];
        [NonSerialized] Quaternion[] chainRotation = new Quaternion[0];
        [NonSerialized] Vector3[] chainScale = new Vector3[0];

        // WorldShape and its bounds, measured again only when a transform from here to the root or the collider's
        // own values changed since last time.
        internal Shape CachedShape(out Vector3 min, out Vector3 max)
        {
            if (!cacheValid || !SameChain() || !SameParams())
            {
                cachedShape = WorldShape();
                cachedShape.GetAabb(out cachedMin, out cachedMax);
                SaveChain();
                SaveParams();
                cacheValid = true;
            }
            min = cachedMin;
            max = cachedMax;
            return cachedShape;
        }

        internal Shape CachedShape()
        {
            Vector3 min, max;
            return CachedShape(out min, out max);
        }

        bool SameChain()
        {
            int i = 0;
            for (Transform t = transform; t != null; t = t.parentValue, i++)
            {
                if (i >= chain.Length || !ReferenceEquals(chain[i], t)) return false;
                if (!Same(t.localPositionValue, chainPosition[i]) || !Same(t.localScaleValue, chainScale[i])) return false;
                Quaternion q = t.localRotationValue, k = chainRotation[i];
                if (q.x != k.x || q.y != k.y || q.z != k.z || q.w != k.w) return false;
            }
            return i == chain.Length;
        }

        void SaveChain()
        {
            int n = 0;
            for (Transform t = transform; t != null; t = t.parentValue) n++;
            if (chain.Length != n)
            {
                chain = new Transform[n];
                chainPosition = new Vector3[n];
                chainRotation = new Quaternion[n];
                chainScale = new Vector3[n];
            }
            int i = 0;
            for (Transform t = transform; t != null; t = t.parentValue, i++)
            {
                chain[i] = t;
                chainPosition[i] = t.localPositionValue;
                chainRotation[i] = t.localRotationValue;
                chainScale[i] = t.localScaleValue;
            }
        }

        [NonSerialized] Rigidbody cachedBody;
        [NonSerialized] int cachedBodyVersion = -1;
        [NonSerialized] Transform[] bodyChain = new Transform[0];

        // The nearest Rigidbody on this object or a parent, looked for again only when a Rigidbody was added, the
        // one found was destroyed, or the collider moved to other parents.
        internal Rigidbody CachedBody()
        {
            if (cachedBodyVersion == PhysicsWorld.bodiesVersion && (ReferenceEquals(cachedBody, null) || cachedBody != null) && SameParents())
                return cachedBody;
            cachedBody = null;
            int n = 0;
            for (Transform t = transform; t != null; t = t.parentValue)
            {
                n++;
                if (ReferenceEquals(cachedBody, null))
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) cachedBody = rb;
                }
            }
            if (bodyChain.Length != n) bodyChain = new Transform[n];
            int i = 0;
            for (Transform t = transform; t != null; t = t.parentValue) bodyChain[i++] = t;
            cachedBodyVersion = PhysicsWorld.bodiesVersion;
            return cachedBody;
        }

        bool SameParents()
        {
            int i = 0;
            for (Transform t = transform; t != null; t = t.parentValue, i++)
                if (i >= bodyChain.Length || !ReferenceEquals(bodyChain[i], t)) return false;
            return i == bodyChain.Length;
        }

        internal static bool Same(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        [NonSerialized] Vector3 savedCenter, savedSize;

        internal override bool SameParams() { return Same(center, savedCenter) && Same(size, savedSize); }
        internal override void SaveParams() { savedCenter = center; savedSize = size; }

        internal override Shape WorldShape()
        {
            Transform t = transform;
            return Shape.Box(t.TransformPoint(center), t.rotation, Vector3.Scale(size, t.lossyScale) * 0.5f);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        [NonSerialized] Vector3 savedCenter;
        [NonSerialized] float savedRadius;

        internal override bool SameParams() { return Same(center, savedCenter) && radius == savedRadius; }
        internal override void SaveParams() { savedCenter = center; savedRadius = radius; }

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 c = t.TransformPoint(center);
            return Shape.Round(c, c, Mathf.Abs(radius) * MaxAbs(t.lossyScale));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        // 0 = X, 1 = Y, 2 = Z (the local axis the capsule lies along)
        public int direction = 1;
        [NonSerialized] Vector3 savedCenter;
        [NonSerialized] float savedRadius, savedHeight;
        [NonSerialized] int savedDirection;

        internal override bool SameParams() { return Same(center, savedCenter) && radius == savedRadius && height == savedHeight && direction == savedDirection; }
        internal override void SaveParams() { savedCenter = center; savedRadius = radius; savedHeight = height; savedDirection = direction; }

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            s = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 axis;
            float along, across;
            if (direction == 0)
            {
                axis = Vector3.right;
                along = s.x;
                across = Mathf.Max(s.y, s.z);
            }
            else if (direction == 2)
            {
                axis = Vector3.forward;
                along = s.z;
                across = Mathf.Max(s.x, s.y);
            }
            else
            {
                axis = Vector3.up;
                along = s.y;
                across = Mathf.Max(s.x, s.z);
            }
            Vector3 c = t.TransformPoint(center);
            Vector3 worldAxis = t.rotation * axis;
            float r = Mathf.Abs(radius) * across;
            float half = Mathf.Max(height * along * 0.5f - r, 0f);
            return Shape.Round(c - worldAxis * half, c + worldAxis * half, r);
        }
    }
}
