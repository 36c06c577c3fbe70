// Stand-in for Unity's physics: Rigidbody. Forces added between steps are applied in the next physics step (as in
// Unity, velocity reads back unchanged until then); the step adds gravity and drag, honours the constraints (world
// axes) and moves the transform. Rotation integrates angularVelocity only: contacts do not make bodies spin, and the
// inertia of every axis is taken to be the mass.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        float massValue = 1f;
        float dragValue;
        float angularDragValue = 0.05f;
        bool useGravityValue = true;
        bool isKinematicValue;
        RigidbodyConstraints constraintsValue;
        float maxAngularVelocityValue = 7f;
        Vector3 centerOfMassValue = Vector3.zero;
        Vector3 inertiaTensorValue = Vector3.one;
        Quaternion inertiaRotationValue = Quaternion.identity;

        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public bool detectCollisions = true;
        /// <summary>
        /// Nothing in this stub compares against this threshold. A body sleeps only after Sleep()
        /// is called, whereas Unity puts a body to sleep by itself once its energy falls below this
        /// value.
        /// </summary>
        public float sleepThreshold = 0.005f;
        public int solverIterations = 6;
        public int solverVelocityIterations = 1;
        public float maxDepenetrationVelocity = 1e10f;

        [NonSerialized] internal Vector3 velocityValue;
        [NonSerialized] internal Vector3 angularVelocityValue;
        [NonSerialized] Vector3 accelerationSum;
        [NonSerialized] Vector3 velocityChangeSum;
        [NonSerialized] Vector3 angularAccelerationSum;
        [NonSerialized] Vector3 angularVelocityChangeSum;
        [NonSerialized] bool hasMovePosition;
        [NonSerialized] Vector3 movePositionTarget;
        [NonSerialized] bool hasMoveRotation;
        [NonSerialized] Quaternion moveRotationTarget;
        [NonSerialized] bool sleeping;
        // the velocity the body had when it met what it touches this step (Collision.relativeVelocity)
        [NonSerialized] internal Vector3 impactVelocity;

        public Rigidbody()
        {
            PhysicsWorld.Register(this);
        }

        public Vector3 velocity
        {
            get { return velocityValue; }
            set { velocityValue = value; sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get { return angularVelocityValue; }
            set { angularVelocityValue = value; sleeping = false; }
        }

        public float mass
        {
            get { return massValue; }
            set { massValue = Mathf.Max(value, 1e-7f); }
        }

        public float drag
        {
            get { return dragValue; }
            set { dragValue = Mathf.Max(0f, value); }
        }

        public float angularDrag
        {
            get { return angularDragValue; }
            set { angularDragValue = Mathf.Max(0f, value); }
        }

        public bool useGravity
        {
            get { return useGravityValue; }
            set { useGravityValue = value; }
        }

        public bool isKinematic
        {
            get { return isKinematicValue; }
            set { isKinematicValue = value; }
        }

        public RigidbodyConstraints constraints
        {
            get { return constraintsValue; }
            set { constraintsValue = value; }
        }

        public bool freezeRotation
        {
            get { return (constraintsValue & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set
            {
                if (value) constraintsValue |= RigidbodyConstraints.FreezeRotation;
                else constraintsValue &= ~RigidbodyConstraints.FreezeRotation;
            }
        }

        public float maxAngularVelocity
        {
            get { return maxAngularVelocityValue; }
            set { maxAngularVelocityValue = Mathf.Max(0f, value); }
        }

        public Vector3 centerOfMass
        {
            get { return centerOfMassValue; }
            set { centerOfMassValue = value; }
        }

        public Vector3 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMassValue); }
        }

        public Vector3 inertiaTensor
        {
            get { return inertiaTensorValue * massValue; }
            set { inertiaTensorValue = massValue > 0f ? value / massValue : value; }
        }

        public Quaternion inertiaTensorRotation
        {
            get { return inertiaRotationValue; }
            set { inertiaRotationValue = value; }
        }

        // Setting position or rotation moves the transform at once (the stand-in keeps no separate body pose).
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void MovePosition(Vector3 position)
        {
            hasMovePosition = true;
            movePositionTarget = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            hasMoveRotation = true;
            moveRotationTarget = rot;
        }

        public void Sleep()
        {
            sleeping = true;
            velocityValue = Vector3.zero;
            angularVelocityValue = Vector3.zero;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        /// <summary>
        /// Does nothing in this stub, so the mass stays as it was set, while Unity sets the mass
        /// from this density and the volume of the attached colliders.
        /// </summary>
        public void SetDensity(float density) { }
        /// <summary>
        /// Both resets restore fixed values here: the centre of mass goes to the transform's origin
        /// and the tensor to one per unit of mass. Unity instead recomputes both from the attached
        /// colliders.
        /// </summary>
        public void ResetCenterOfMass() { centerOfMassValue = Vector3.zero; }
        public void ResetInertiaTensor() { inertiaTensorValue = Vector3.one; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: accelerationSum += force / massValue; break;
                case ForceMode.Acceleration: accelerationSum += force; break;
                case ForceMode.Impulse: velocityChangeSum += force / massValue; break;
                case ForceMode.VelocityChange: velocityChangeSum += force; break;
            }
            sleeping = false;
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddForce(new Vector3(x, y, z), mode);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        public void AddRelativeForce(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddRelativeForce(new Vector3(x, y, z), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // The torque is divided by the inertia along world axes here, so inertiaTensorRotation
            // and the body's current rotation play no part. Unity applies the inertia tensor in
            // the body's own principal axes.
            Vector3 inertia = inertiaTensor;
            Vector3 perInertia = new Vector3(torque.x / Mathf.Max(inertia.x, 1e-7f), torque.y / Mathf.Max(inertia.y, 1e-7f), torque.z / Mathf.Max(inertia.z, 1e-7f));
            switch (mode)
            {
                case ForceMode.Force: angularAccelerationSum += perInertia; break;
                case ForceMode.Acceleration: angularAccelerationSum += torque; break;
                case ForceMode.Impulse: angularVelocityChangeSum += perInertia; break;
                case ForceMode.VelocityChange: angularVelocityChangeSum += torque; break;
            }
            sleeping = false;
        }

        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddTorque(new Vector3(x, y, z), mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.TransformDirection(torque), mode);
        }

        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            AddRelativeTorque(new Vector3(x, y, z), mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // A push away from explosionPosition that falls off linearly to nothing at explosionRadius (0: no falloff);
        // upwardsModifier lowers the apparent centre of the explosion.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 centre = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 dir = worldCenterOfMass - centre;
            float dist = dir.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float scale = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 unit = dist > 1e-6f ? dir / dist : Vector3.up;
            AddForce(unit * explosionForce * scale, mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocityValue + Vector3.Cross(angularVelocityValue, worldPoint - worldCenterOfMass);
        }

        public Vector3 GetRelativePointVelocity(Vector3 relativePoint)
        {
            return GetPointVelocity(transform.TransformPoint(relativePoint));
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            // Only the first collider found on this object or its children counts here, while
            // Unity uses the bounds of all the colliders attached to the body.
            Collider c = GetComponentInChildren<Collider>();
            return c != null ? c.ClosestPointOnBounds(position) : transform.position;
        }

        // ---- the physics step's side ----

        // MovePosition/MoveRotation asked for since the last step.
        internal void ApplyMoves()
        {
            if (hasMovePosition) transform.position = movePositionTarget;
            if (hasMoveRotation) transform.rotation = moveRotationTarget;
            hasMovePosition = false;
            hasMoveRotation = false;
        }

        internal void ClearForces()
        {
            accelerationSum = velocityChangeSum = angularAccelerationSum = angularVelocityChangeSum = Vector3.zero;
        }

        // Applies forces, gravity, drag and constraints to the velocities, turns the body by its angular velocity and
        // gives back how far it would move this step.
        internal Vector3 Integrate(float dt)
        {
            if (sleeping)
            {
                ClearForces();
                impactVelocity = Vector3.zero;
                return Vector3.zero;
            }
            Vector3 v = velocityValue + accelerationSum * dt + velocityChangeSum;
            Vector3 w = angularVelocityValue + angularAccelerationSum * dt + angularVelocityChangeSum;
            ClearForces();
            if (useGravityValue) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - dragValue * dt);
            w *= Mathf.Clamp01(1f - angularDragValue * dt);
            v = FreezeLinear(v);
            w = FreezeAngular(w);
            if (w.magnitude > maxAngularVelocityValue) w = w.normalized * maxAngularVelocityValue;
            velocityValue = v;
            angularVelocityValue = w;
            impactVelocity = v;
            float angle = w.magnitude * dt;
            if (angle > 1e-9f) transform.rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, w.normalized) * transform.rotation;
            return v * dt;
        }

        internal Vector3 FreezeLinear(Vector3 v)
        {
            if ((constraintsValue & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            return v;
        }

        internal Vector3 FreezeAngular(Vector3 w)
        {
            if ((constraintsValue & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((constraintsValue & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            return w;
        }
    }
}
