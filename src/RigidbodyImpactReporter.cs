/*
 * Records this Rigidbody's velocity at each FixedUpdate, which runs before the physics step, and
 * on every new collision builds a RigidbodyImpact from the first contact and raises
 * ImpactReported. If no listener marks the impact's presentation as handled, a passive impact
 * sound may play through SurfaceImpactSystem. It plays only when this body is judged to own the
 * contact, so two colliding reporters do not both sound. One cooldown timestamp spaces the sounds,
 * and a handled impact also restarts that cooldown.
 */
using System;
using UnityEngine;

namespace Sytatia {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class RigidbodyImpactReporter : MonoBehaviour {
        [Header("Passive impact audio")]
        [Tooltip("Closing speed below which the collision stays silent.")]
        [SerializeField, Min(0f)] private float minimumAudioSpeed = 0.5f;
        [Tooltip("Closing speed at which audio switches from Minor Impact to the regular combat Impact category.")]
        [SerializeField, Min(0f)] private float majorImpactAudioSpeed = 7f;
        [Tooltip("Minimum time between sounds from this Rigidbody. Prevents rapid bounces and compound colliders from spamming audio.")]
        [SerializeField, Min(0f)] private float audioCooldown = 0.1f;
        private Rigidbody body;
        /// <summary>
        /// Because it is sampled before the physics step, it still holds the velocity going into
        /// the contact when OnCollisionEnter runs, not the velocity after the collision response.
        /// </summary>
        private Vector3 velocityBeforePhysics;
        /// <summary>
        /// Time.time before which no passive sound is played.
        /// </summary>
        private float nextAudioTime;

        public event Action<RigidbodyImpact> ImpactReported;
        public Vector3 VelocityBeforePhysics => velocityBeforePhysics;

        private void Awake() => body = GetComponent<Rigidbody>();

        private void FixedUpdate() {
            if (body != null) velocityBeforePhysics = body.linearVelocity;
        }

        private void OnCollisionEnter(Collision collision) {
            if (collision == null || collision.contactCount == 0) return;
            var collider = collision.collider;
            if (collider == null) return;
            var contact = collision.GetContact(0);
            // This is the relative closing speed along the normal, including both bodies' motion,
            // and taking the absolute value makes the normal's sign irrelevant; for example,
            // relative velocity (0,-5,0) and normal (0,1,0) give 5.
            float closingSpeed = Mathf.Abs(Vector3.Dot(
                collision.relativeVelocity, contact.normal));
            // Only this body's own motion against the normal counts, and it is clamped at zero
            // when the body was moving away; for example, velocity (0,-6,0) and normal (0,1,0)
            // give 6.
            float sourceClosingSpeed = Mathf.Max(
                0f, -Vector3.Dot(velocityBeforePhysics, contact.normal));
            // A body at rest before the step has no direction of its own, so it falls back to
            // pointing into the contact.
            var incomingDirection = velocityBeforePhysics.sqrMagnitude > Mathf.Epsilon
                ? velocityBeforePhysics.normalized
                : -contact.normal;
            var impact = new RigidbodyImpact(
                collider, contact.point, contact.normal, incomingDirection,
                velocityBeforePhysics, collision.impulse, sourceClosingSpeed,
                closingSpeed);
            ImpactReported?.Invoke(impact);
            // A listener that presented the hit itself also restarts the cooldown, so no passive
            // sound follows straight after.
            if (impact.PresentationHandled) {
                nextAudioTime = Time.time + audioCooldown;
                return;
            }
            if (!OwnsPassivePresentation(
                    collision, contact, sourceClosingSpeed)) return;
            if (closingSpeed >= minimumAudioSpeed
                && Time.time >= nextAudioTime) {
                // For example, with thresholds of 0.5 and 7, a speed of 0.4 is silent, 3 plays
                // MinorImpact and 8 plays Impact; the DamageInfo carries zero damage and is used
                // only to choose the sound.
                if (closingSpeed >= majorImpactAudioSpeed) {
                    var damageInfo = new DamageInfo(
                        0f, DamageType.Impact, contact.point, contact.normal,
                        incomingDirection, gameObject, null);
                    SurfaceImpactSystem.Instance?.PlayImpact(
                        collider, damageInfo, true);
                } else {
                    var damageInfo = new DamageInfo(
                        0f, DamageType.MinorImpact, contact.point, contact.normal,
                        incomingDirection, gameObject, null);
                    SurfaceImpactSystem.Instance?.PlayImpact(
                        collider, damageInfo, true);
                }
                nextAudioTime = Time.time + audioCooldown;
            }
        }

        private bool OwnsPassivePresentation(
            Collision collision, ContactPoint contact, float ownClosingContribution) {
            var otherBody = collision.rigidbody;
            // A contact with no Rigidbody on the other side, such as static geometry, is owned
            // only if this body was moving into it.
            if (otherBody == null) return ownClosingContribution > Mathf.Epsilon;

            var otherReporter = otherBody.GetComponent<RigidbodyImpactReporter>();
            // If the other body has no active reporter, no tie-break is needed and this body
            // decides alone.
            if (otherReporter == null || !otherReporter.isActiveAndEnabled
                || otherReporter == this) {
                return ownClosingContribution > Mathf.Epsilon;
            }

            // This uses the same normal with the opposite sign, measuring the other body's
            // pre-step motion toward this one.
            float otherClosingContribution = Mathf.Max(
                0f, Vector3.Dot(otherReporter.VelocityBeforePhysics, contact.normal));
            // Contributions within this margin count as a tie.
            const float tolerance = 0.001f;
            if (ownClosingContribution > otherClosingContribution + tolerance) {
                return true;
            }
            if (otherClosingContribution > ownClosingContribution + tolerance) {
                return false;
            }
            // ComesFirst is antisymmetric, so at most one of two tied reporters wins; when the
            // centres are within 0.0001 on every axis, neither does.
            return ComesFirst(body.worldCenterOfMass, otherBody.worldCenterOfMass);
        }

        /// <summary>
        /// Compares the x, y and z coordinates in that order, treating differences of 0.0001 or
        /// less as equal.
        /// </summary>
        private static bool ComesFirst(Vector3 first, Vector3 second) {
            if (Mathf.Abs(first.x - second.x) > 0.0001f) return first.x < second.x;
            if (Mathf.Abs(first.y - second.y) > 0.0001f) return first.y < second.y;
            return Mathf.Abs(first.z - second.z) > 0.0001f && first.z < second.z;
        }

        private void OnValidate() {
            minimumAudioSpeed = Mathf.Max(0f, minimumAudioSpeed);
            // Keeps the major threshold at or above the minimum after the minimum has been
            // clamped.
            majorImpactAudioSpeed = Mathf.Max(minimumAudioSpeed, majorImpactAudioSpeed);
            audioCooldown = Mathf.Max(0f, audioCooldown);
        }
    }
}
