// Stand-in for the Unity engine: Rigidbody, moved by Physics.Simulate each fixed step.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        [SerializeField] private Vector3 m_LinearVelocity;
        [SerializeField] private Vector3 m_AngularVelocity;
        [SerializeField] private float m_LinearDamping;
        [SerializeField] private float m_AngularDamping = 0.05f;
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private RigidbodyInterpolation m_Interpolation = RigidbodyInterpolation.None;
        [SerializeField] private CollisionDetectionMode m_CollisionDetectionMode = CollisionDetectionMode.Discrete;

        // Forces and torques added since the last step, stored as accelerations.
        private Vector3 pendingAcceleration;
        private Vector3 pendingAngularAcceleration;

        public Vector3 linearVelocity
        {
            get => m_LinearVelocity;
            set => m_LinearVelocity = value;
        }

        // Radians per second.
        public Vector3 angularVelocity
        {
            get => m_AngularVelocity;
            set => m_AngularVelocity = value;
        }

        public float linearDamping
        {
            get => m_LinearDamping;
            set => m_LinearDamping = MathF.Max(0f, value);
        }

        public float mass
        {
            get => m_Mass;
            set => m_Mass = MathF.Max(1e-7f, value);
        }

        public bool isKinematic
        {
            get => m_IsKinematic;
            set => m_IsKinematic = value;
        }

        public bool useGravity
        {
            get => m_UseGravity;
            set => m_UseGravity = value;
        }

        public RigidbodyInterpolation interpolation
        {
            get => m_Interpolation;
            set => m_Interpolation = value;
        }

        public CollisionDetectionMode collisionDetectionMode
        {
            get => m_CollisionDetectionMode;
            set => m_CollisionDetectionMode = value;
        }

        public Vector3 position
        {
            get => transform.position;
            // The transform moves at once; in Unity, setting Rigidbody.position moves the body and
            // the transform follows only after the next physics step.
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        /// <summary>
        /// Always the transform's pivot, unlike Unity, which derives the centre of mass from the
        /// attached colliders, so lever arms in AddForceAtPosition here are measured from the
        /// pivot.
        /// </summary>
        public Vector3 worldCenterOfMass => transform.position;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    pendingAcceleration += force / m_Mass;
                    break;
                case ForceMode.Acceleration:
                    pendingAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    m_LinearVelocity += force / m_Mass;
                    break;
                case ForceMode.VelocityChange:
                    m_LinearVelocity += force;
                    break;
            }
        }

        // The linear part as AddForce, plus spin from the lever arm (a plain unit inertia per unit mass).
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic)
            {
                return;
            }
            AddForce(force, mode);
            Vector3 torque = Vector3.Cross(position - worldCenterOfMass, force);
            switch (mode)
            {
                case ForceMode.Force:
                    pendingAngularAcceleration += torque / m_Mass;
                    break;
                case ForceMode.Acceleration:
                    pendingAngularAcceleration += torque;
                    break;
                case ForceMode.Impulse:
                    m_AngularVelocity += torque / m_Mass;
                    break;
                case ForceMode.VelocityChange:
                    m_AngularVelocity += torque;
                    break;
            }
        }

        // Bodies never sleep in the stand-in.
        public void WakeUp()
        {
        }

        internal bool IsDynamic => !m_IsKinematic;

        // Turns the forces added since the last step into velocity over the whole step.
        internal void ApplyPendingForces(float step)
        {
            if (!m_IsKinematic)
            {
                m_LinearVelocity += pendingAcceleration * step;
                m_AngularVelocity += pendingAngularAcceleration * step;
            }
            pendingAcceleration = Vector3.zero;
            pendingAngularAcceleration = Vector3.zero;
        }

        // Gravity, damping, then moves and turns the transform.
        internal void Integrate(float dt, Vector3 gravity)
        {
            if (m_UseGravity)
            {
                m_LinearVelocity += gravity * dt;
            }
            m_LinearVelocity *= 1f / (1f + dt * m_LinearDamping);
            m_AngularVelocity *= 1f / (1f + dt * m_AngularDamping);

            Transform t = transform;
            t.position += m_LinearVelocity * dt;
            float speed = m_AngularVelocity.magnitude;
            if (speed > 1e-6f)
            {
                Quaternion turn = Quaternion.AngleAxis(speed * dt * (180f / MathF.PI), m_AngularVelocity / speed);
                t.rotation = (turn * t.rotation).normalized;
            }
        }
    }
}
