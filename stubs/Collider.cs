// Stand-in for the Unity engine: colliders (box, sphere, capsule) whose world size follows the transform.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        /// <summary>
        /// Only stores the flag: bounds here ignore it, while Unity gives an empty box for a
        /// disabled collider.
        /// </summary>
        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // World-space axis-aligned bounds.
        public Bounds bounds => GetWorldShape().GetBounds();

        // The nearest point on the collider to position; position itself when it is inside.
        public Vector3 ClosestPoint(Vector3 position) => GetWorldShape().ClosestPoint(position);

        internal abstract PhysicsShape GetWorldShape();

        internal static Vector3 AbsScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return new Vector3(MathF.Abs(s.x), MathF.Abs(s.y), MathF.Abs(s.z));
        }
    }

    /// <summary>
    /// Unlike Unity's BoxCollider, exposes no center or size properties, so only the serialized
    /// fields set them.
    /// </summary>
    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        internal override PhysicsShape GetWorldShape()
        {
            Vector3 scale = AbsScale(transform);
            Vector3 half = new Vector3(
                MathF.Abs(m_Size.x) * scale.x,
                MathF.Abs(m_Size.y) * scale.y,
                MathF.Abs(m_Size.z) * scale.z) * 0.5f;
            return PhysicsShape.Box(transform.TransformPoint(m_Center), transform.rotation, half);
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        internal override PhysicsShape GetWorldShape()
        {
            Vector3 scale = AbsScale(transform);
            float r = MathF.Abs(m_Radius) * MathF.Max(scale.x, MathF.Max(scale.y, scale.z));
            Vector3 c = transform.TransformPoint(m_Center);
            return PhysicsShape.Round(c, c, r);
        }
    }

    /// <summary>
    /// Unlike Unity's CapsuleCollider, has no direction property.
    /// </summary>
    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        public float height
        {
            get => m_Height;
            set => m_Height = value;
        }

        internal override PhysicsShape GetWorldShape()
        {
            Vector3 scale = AbsScale(transform);
            Vector3 localAxis;
            float axisScale;
            float radiusScale;
            if (m_Direction == 0)
            {
                localAxis = Vector3.right;
                axisScale = scale.x;
                radiusScale = MathF.Max(scale.y, scale.z);
            }
            else if (m_Direction == 2)
            {
                localAxis = Vector3.forward;
                axisScale = scale.z;
                radiusScale = MathF.Max(scale.x, scale.y);
            }
            else
            {
                localAxis = Vector3.up;
                axisScale = scale.y;
                radiusScale = MathF.Max(scale.x, scale.z);
            }

            float r = MathF.Abs(m_Radius) * radiusScale;
            float halfHeight = MathF.Max(MathF.Abs(m_Height) * axisScale * 0.5f, r);
            Vector3 axis = transform.rotation * localAxis;
            Vector3 c = transform.TransformPoint(m_Center);
            Vector3 offset = axis * (halfHeight - r);
            return PhysicsShape.Round(c - offset, c + offset, r);
        }
    }
}
