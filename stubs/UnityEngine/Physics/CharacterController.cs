// Stand-in for Unity's physics: CharacterController. An upright capsule (it ignores the transform's rotation) that
// Move sweeps through the non-trigger colliders, stopping skinWidth short of what it meets and sliding along it;
// SimpleMove adds gravity and deltaTime itself. There is no step climbing (stepOffset) or slope limit, and no
// OnControllerColliderHit; other bodies are not pushed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;
        public bool detectCollisions = true;
        public bool enableOverlapRecovery = true;

        [NonSerialized] bool grounded;
        [NonSerialized] Vector3 velocityValue;
        [NonSerialized] CollisionFlags flags;
        [NonSerialized] Vector3 fallVelocity;
        [NonSerialized] Vector3 savedCenter;
        [NonSerialized] float savedRadius, savedHeight;

        internal override bool SameParams() { return Same(center, savedCenter) && radius == savedRadius && height == savedHeight; }
        internal override void SaveParams() { savedCenter = center; savedRadius = radius; savedHeight = height; }

        public bool isGrounded { get { return grounded; } }
        public Vector3 velocity { get { return velocityValue; } }
        public CollisionFlags collisionFlags { get { return flags; } }

        internal override Shape WorldShape()
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float across = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float r = Mathf.Abs(radius) * across;
            float half = Mathf.Max(height * Mathf.Abs(s.y) * 0.5f - r, 0f);
            Vector3 c = t.position + Vector3.Scale(center, s);
            return Shape.Round(c - Vector3.up * half, c + Vector3.up * half, r);
        }

        bool Blocks(Collider c)
        {
            if (c == this || c.isTrigger || c.gameObject == gameObject) return false;
            if (c.transform.IsChildOf(transform)) return false;
            return PhysicsWorld.CanCollide(this, c);
        }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogError("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            Vector3 start = transform.position;
            CollisionFlags result = CollisionFlags.None;
            Predicate<Collider> blocks = Blocks;
            Vector3 remaining = motion.magnitude < minMoveDistance ? Vector3.zero : motion;
            for (int iter = 0; iter < 4; iter++)
            {
                float dist = remaining.magnitude;
                if (dist < 1e-6f) break;
                Vector3 dir = remaining / dist;
                RaycastHit hit;
                if (!PhysicsWorld.SweepClosest(CachedShape(), dir, dist + skinWidth, blocks, out hit))
                {
                    transform.position += remaining;
                    break;
                }
                float travel = Mathf.Min(Mathf.Max(hit.m_Distance - skinWidth, 0f), dist);
                transform.position += dir * travel;
                result |= Classify(hit.m_Normal);
                remaining -= dir * travel;
                float into = Vector3.Dot(remaining, hit.m_Normal);
                if (into < 0f) remaining -= hit.m_Normal * into;
            }
            if (enableOverlapRecovery)
            {
                List<Vector3> normals = new List<Vector3>();
                PhysicsWorld.Depenetrate(this, blocks, normals);
                foreach (Vector3 n in normals) result |= Classify(n);
            }
            flags = result;
            grounded = (result & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            velocityValue = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
            return result;
        }

        // What the surface with this normal is to the capsule: ground below, a ceiling above, or a wall beside.
        static CollisionFlags Classify(Vector3 normal)
        {
            if (normal.y > 0.1f) return CollisionFlags.Below;
            if (normal.y < -0.1f) return CollisionFlags.Above;
            return CollisionFlags.Sides;
        }

        // Moves at speed (its y is ignored) for this frame, falling under gravity while not grounded.
        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            if (grounded) fallVelocity = Vector3.zero;
            fallVelocity += Physics.gravity * dt;
            Vector3 motion = (new Vector3(speed.x, 0f, speed.z) + fallVelocity) * dt;
            Move(motion);
            if (grounded) fallVelocity = Vector3.zero;
            return grounded;
        }
    }
}
