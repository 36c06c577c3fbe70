// Stand-in for Unity's physics: the static Physics queries (ray, sphere and capsule casts, overlaps) with layer masks and
// trigger rules, the layer collision matrix, and the small types the queries and collision messages hand out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezePosition = 14,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        CollidedSides = 1,
        Above = 2,
        CollidedAbove = 2,
        Below = 4,
        CollidedBelow = 4
    }

    public enum PhysicMaterialCombine
    {
        Average = 0,
        Minimum = 2,
        Multiply = 1,
        Maximum = 3
    }

    // What a query found. Built by the queries; a script may also make an empty one with new RaycastHit().
    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Vector3 m_Barycentric;
        internal Vector2 m_UV;
        internal int m_Triangle;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Vector3 barycentricCoordinate { get { return m_Barycentric; } set { m_Barycentric = value; } }
        public int triangleIndex { get { return m_Triangle; } }
        public Vector2 textureCoord { get { return m_UV; } }
        /// <summary>
        /// Both this and lightmapCoord return the mesh's first UV set here. In Unity, textureCoord2
        /// comes from the secondary UV channel, and lightmapCoord is the lightmap coordinate built
        /// from it.
        /// </summary>
        public Vector2 textureCoord2 { get { return m_UV; } }
        public Vector2 lightmapCoord { get { return m_UV; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody body = m_Collider.attachedRigidbody;
                return body != null ? body.transform : m_Collider.transform;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal Collider m_This;
        internal Collider m_Other;
        internal float m_Separation;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider thisCollider { get { return m_This; } }
        public Collider otherCollider { get { return m_Other; } }
        public float separation { get { return m_Separation; } }
    }

    // Handed to OnCollisionEnter/Stay/Exit: it describes the other side of the contact.
    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;
        internal Vector3 m_Impulse;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public Vector3 impulse { get { return m_Impulse; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
        public int contactCount { get { return m_Contacts.Length; } }
        public ContactPoint GetContact(int index) { return m_Contacts[index]; }

        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
    }

    // Surface values. The stand-in's default (no material) is frictionless and does not bounce; a material set on a
    // collider gives friction and bounce to its contacts.
    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public float bounciness;
        public PhysicMaterialCombine frictionCombine = PhysicMaterialCombine.Average;
        public PhysicMaterialCombine bounceCombine = PhysicMaterialCombine.Average;

        public PhysicMaterial() { }

        public PhysicMaterial(string name)
        {
            this.name = name;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        const float Inf = float.PositiveInfinity;

        static Vector3 gravityValue = new Vector3(0f, -9.81f, 0f);

        public static float defaultContactOffset = 0.01f;
        public static float bounceThreshold = 2f;
        public static float sleepThreshold = 0.005f;
        public static int defaultSolverIterations = 6;
        public static int defaultSolverVelocityIterations = 1;
        public static bool queriesHitTriggers = true;
        public static bool queriesHitBackfaces = false;
        public static bool autoSimulation = true;
        public static bool autoSyncTransforms = true;

        static Physics()
        {
            PhysicsWorld.Touch();
        }

        public static Vector3 gravity
        {
            get { return gravityValue; }
            set { gravityValue = value; }
        }

        internal static void ResetSettings()
        {
            gravityValue = new Vector3(0f, -9.81f, 0f);
            defaultContactOffset = 0.01f;
            queriesHitTriggers = true;
            queriesHitBackfaces = false;
            autoSimulation = true;
        }

        // ---- Raycast ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastClosest(Shape.Round(origin, origin, 0f), direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastAll(Shape.Round(origin, origin, 0f), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Linecast(start, end, out hit, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        // ---- SphereCast ----

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastClosest(Shape.Round(origin, origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return SphereCast(ray.origin, radius, ray.direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastAll(Shape.Round(origin, origin, radius), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        // ---- CapsuleCast ----

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return CapsuleCast(point1, point2, radius, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastClosest(Shape.Round(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastAll(Shape.Round(point1, point2, radius), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        // ---- Overlaps ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Overlap(Shape.Round(position, position, radius), layerMask, queryTriggerInteraction, false).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Overlap(Shape.Round(point0, point1, radius), layerMask, queryTriggerInteraction, false).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction, false).ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            return OverlapBox(center, halfExtents, Quaternion.identity);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Overlap(Shape.Round(position, position, radius), layerMask, queryTriggerInteraction, true).Count > 0;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Overlap(Shape.Round(start, end, radius), layerMask, queryTriggerInteraction, true).Count > 0;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Overlap(Shape.Box(center, orientation, halfExtents), layerMask, queryTriggerInteraction, true).Count > 0;
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents)
        {
            return CheckBox(center, halfExtents, Quaternion.identity);
        }

        // ---- Collision matrix ----

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            PhysicsWorld.SetLayerIgnore(layer1, layer2, ignore);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return PhysicsWorld.LayersIgnored(layer1, layer2);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            PhysicsWorld.SetPairIgnore(collider1, collider2, ignore);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return PhysicsWorld.PairIgnored(collider1, collider2);
        }

        // ---- Simulation ----

        public static void Simulate(float step)
        {
            PhysicsWorld.Simulate(step);
        }

        /// <summary>
        /// Does nothing here. In Unity, it pushes pending Transform changes into the physics scene.
        /// This stub's mesh colliders read transform.localToWorldMatrix on each query instead.
        /// </summary>
        public static void SyncTransforms() { }

        /// <summary>
        /// The NonAlloc queries first build a full array and then copy as many hits as fit into
        /// results. In Unity, they fill results without that extra array. The count returned is
        /// capped at results.Length in both.
        /// </summary>
        static int Fill<T>(T[] found, T[] results)
        {
            int n = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, n);
            return n;
        }
    }
}
