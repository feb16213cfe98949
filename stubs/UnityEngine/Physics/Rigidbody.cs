// Stand-in for UnityEngine.Rigidbody, ForceMode and the rigidbody setting enums (the Unity engine is not available here).
// Each fixed step a body that is not kinematic takes the forces added since the last step (F/mass*dt; impulses as F/mass),
// its drag, and its constraints, then its transform moves by velocity*dt and turns by angularVelocity*dt (radians/s).
// Torque turns as on a body whose inertia equals its mass. MovePosition/MoveRotation are applied at the next step.
// No gravity (the game is seen from above) and no collisions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, Continuous }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly Action step = Step;

        Vector3 force, torque, deltaV, deltaW;
        Vector3? movePosition;
        Quaternion? moveRotation;

        public Rigidbody() => Register(this);

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public Vector3 centerOfMass { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxDepenetrationVelocity { get; set; } = 1e10f;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 position) => movePosition = position;
        public void MoveRotation(Quaternion rot) => moveRotation = rot;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: this.force += force; break;
                case ForceMode.Acceleration: this.force += force * mass; break;
                case ForceMode.Impulse: deltaV += force / mass; break;
                default: deltaV += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: this.torque += torque; break;
                case ForceMode.Acceleration: this.torque += torque * mass; break;
                case ForceMode.Impulse: deltaW += torque / mass; break;
                default: deltaW += torque; break;
            }
        }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddRelativeTorque(float x, float y, float z) => AddRelativeTorque(new Vector3(x, y, z), ForceMode.Force);

        // A force off the centre of mass also turns the body.
        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForceAtPosition(force, position, ForceMode.Force);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
        }

        // Pushes away from the explosion, fading to nothing at the radius; upwardsModifier moves the explosion down along Y for
        // the direction only (its centre and radius of effect stay).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) =>
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) =>
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 at = transform.TransformPoint(centerOfMass), d = at - (explosionPosition - new Vector3(0f, upwardsModifier, 0f));
            float dist = (at - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((d.magnitude > 0f ? d.normalized : Vector3.up) * (explosionForce * falloff), mode);
        }

        public void Sleep()
        {
            velocity = angularVelocity = Vector3.zero;
            force = torque = deltaV = deltaW = Vector3.zero;
        }
        public void ResetInertiaTensor() { }

        internal override Object CloneShallow()
        {
            var copy = (Rigidbody)base.CloneShallow();
            Register(copy);
            return copy;
        }

        // Engine.Reset empties the fixed-step hooks, so each new body puts the step back when it is missing.
        static void Register(Rigidbody body)
        {
            bodies.Add(body);
            if (!Engine.fixedStepHooks.Contains(step)) Engine.fixedStepHooks.Add(step);
        }

        static void Step()
        {
            bodies.RemoveAll(b => b.destroyed || b.gameObject == null);
            foreach (Rigidbody b in bodies.ToArray())
                if (b.gameObject.activeInHierarchy) b.Integrate(Time.fixedDeltaTime);
        }

        void Integrate(float dt)
        {
            if (movePosition.HasValue) transform.position = movePosition.Value;
            if (moveRotation.HasValue) transform.rotation = moveRotation.Value;
            movePosition = null; moveRotation = null;
            if (!isKinematic)
            {
                Vector3 v = velocity + force * (dt / mass) + deltaV, w = angularVelocity + torque * (dt / mass) + deltaW;
                v *= Mathf.Clamp01(1f - drag * dt);
                w *= Mathf.Clamp01(1f - angularDrag * dt);
                velocity = Freeze(v, RigidbodyConstraints.FreezePositionX);
                angularVelocity = Freeze(w, RigidbodyConstraints.FreezeRotationX);
                transform.position += velocity * dt;
                float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
                if (angle > 0f) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity / angularVelocity.magnitude) * transform.rotation;
            }
            force = torque = deltaV = deltaW = Vector3.zero;
        }

        // Zeroes the frozen axes; x is the given flag, y and z the next two.
        Vector3 Freeze(Vector3 v, RigidbodyConstraints x)
        {
            int f = (int)x;
            return new Vector3((constraints & x) != 0 ? 0f : v.x, ((int)constraints & f << 1) != 0 ? 0f : v.y, ((int)constraints & f << 2) != 0 ? 0f : v.z);
        }
    }
}
