/*
 * Carries the details of one rigidbody collision: the collider, contact point, normal, direction,
 * source velocity, collision impulse, and two closing speeds that the constructor clamps to zero
 * or more.
 */
using UnityEngine;

namespace Sytatia
{
    public sealed class RigidbodyImpact
    {
        public Collider HitCollider { get; }
        public Vector3 Point { get; }
        public Vector3 Normal { get; }
        public Vector3 Direction { get; }
        public Vector3 SourceVelocity { get; }
        public Vector3 CollisionImpulse { get; }
        public float SourceClosingSpeed { get; }
        public float ClosingSpeed { get; }
        public bool PresentationHandled { get; private set; }

        public RigidbodyImpact(
            Collider hitCollider,
            Vector3 point,
            Vector3 normal,
            Vector3 direction,
            Vector3 sourceVelocity,
            Vector3 collisionImpulse,
            float sourceClosingSpeed,
            float closingSpeed)
        {
            HitCollider = hitCollider;
            Point = point;
            Normal = normal;
            Direction = direction;
            SourceVelocity = sourceVelocity;
            CollisionImpulse = collisionImpulse;
            SourceClosingSpeed = Mathf.Max(0f, sourceClosingSpeed);
            ClosingSpeed = Mathf.Max(0f, closingSpeed);
        }

        /// <summary>
        /// A one-way flag: this sets it to true and nothing here clears it, so code handling the
        /// impact can record that its presentation has been dealt with.
        /// </summary>
        public void MarkPresentationHandled()
        {
            PresentationHandled = true;
        }
    }
}
