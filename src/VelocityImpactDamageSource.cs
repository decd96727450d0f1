/*
 * Turns collisions reported by the sibling RigidbodyImpactReporter into damage against the struck
 * collider, scaled by this body's closing speed. Damage applies only while armed or at all times,
 * depending on activation. Arm sets an impact count and an optional lifetime, and Disarm or expiry
 * in FixedUpdate clears them. Each damaging impact builds a DamageInfo, resolves it through
 * HitResolver, adjusts velocities for blocks and parries and optionally damages this body's own
 * collider. It then counts down remaining impacts, applies any pending arm and raises
 * ImpactResolved. OnEnable and OnDisable subscribe and unsubscribe the handler, and OnDisable also
 * resets arming and the last-impact readings.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Converts a clear collision between free-moving Rigidbodies into a contact attack.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody), typeof(RigidbodyImpactReporter))]
    public sealed class VelocityImpactDamageSource : MonoBehaviour
    {
        [SerializeField] private VelocityImpactDamageConfig config;

        [Tooltip("Armed Only requires Arm() (for example, a glove throw). Always Active evaluates every collision using this Rigidbody's own speed.")]
        [SerializeField] private VelocityImpactActivation activation;

        [Tooltip("Dull deals Impact damage, Sharp adds Slash reactions, and No Damage leaves only passive collision effects.")]
        [SerializeField] private VelocityImpactBehavior behavior;

        private RigidbodyImpactReporter impactReporter;
        private Rigidbody sourceBody;
        private Collider selfDamageCollider;
        /// <summary>
        /// Counted down once per damaging impact while armed; reaching zero disarms.
        /// </summary>
        private int remainingImpacts;
        /// <summary>
        /// Time.time at which armed mode lapses; -1 means no lifetime limit.
        /// </summary>
        private float disarmTime = -1f;
        /// <summary>
        /// Instigator stored by ArmAfterCurrentImpact and consumed by ArmPending after the next
        /// impact that gets past the early returns.
        /// </summary>
        private GameObject pendingArmInstigator;

        public bool IsArmed { get; private set; }
        public GameObject Instigator { get; private set; }
        /// <summary>
        /// Unlike Instigator, this survives Disarm so callers can still read who last armed the
        /// source; only OnDisable clears it.
        /// </summary>
        public GameObject LastArmedInstigator { get; private set; }
        public float LastImpactClosingSpeed { get; private set; }
        public float LastImpactSpeed { get; private set; }
        public VelocityImpactActivation Activation => activation;
        public VelocityImpactBehavior Behavior => behavior;

        /// <summary>
        /// Raised after the collision presentation is handled.
        /// </summary>
        public event Action<RigidbodyImpact, HitDefenseResult> ImpactResolved;

        private void Awake()
        {
            impactReporter = GetComponent<RigidbodyImpactReporter>();
            sourceBody = GetComponent<Rigidbody>();
            selfDamageCollider = FindOwnedCollider();
        }

        private void OnEnable()
        {
            if (impactReporter == null) impactReporter = GetComponent<RigidbodyImpactReporter>();
            // Added on every enable and removed in OnDisable, so re-enabling does not stack
            // handlers.
            if (impactReporter != null) impactReporter.ImpactReported += OnImpactReported;

            if (activation == VelocityImpactActivation.AlwaysActive &&
                behavior != VelocityImpactBehavior.NoDamage && config == null)
            {
                Debug.LogWarning($"[VelocityImpactDamageSource] Always-active source '{name}' has no damage config.", this);
            }
        }

        /// <summary>
        /// Starts one armed delivery using the currently linked damage profile.
        /// </summary>
        public void Arm(GameObject instigator)
        {
            // A NoDamage source cannot be armed, so calling Arm also clears any earlier arming.
            if (behavior == VelocityImpactBehavior.NoDamage)
            {
                Disarm();
                return;
            }

            if (config == null)
            {
                Debug.LogWarning($"[VelocityImpactDamageSource] Cannot arm '{name}' without a damage config.", this);
                Disarm();
                return;
            }

            Instigator = instigator;
            LastArmedInstigator = instigator;
            // Re-arming resets the count rather than adding to it.
            remainingImpacts = config.MaximumImpacts;
            // Armed at time 10 with a 2-second lifetime, FixedUpdate disarms at or after 12; a
            // lifetime of zero or less leaves the source armed until its impacts run out or Disarm
            // is called.
            disarmTime = config.ArmedLifetime > 0f ? Time.time + config.ArmedLifetime : -1f;
            IsArmed = true;
        }

        public void Disarm()
        {
            IsArmed = false;
            Instigator = null;
            remainingImpacts = 0;
            disarmTime = -1f;
        }

        /// <summary>
        /// Waits for the next valid impact before arming so the release contact cannot hit the thrower.
        /// </summary>
        public void ArmAfterCurrentImpact(GameObject instigator) => pendingArmInstigator = instigator;

        private void FixedUpdate()
        {
            if (IsArmed && disarmTime >= 0f && Time.time >= disarmTime) Disarm();
        }

        private void OnImpactReported(RigidbodyImpact impact)
        {
            // A missing or kinematic body ignores the impact entirely, leaving the speed readings
            // and any pending arm untouched.
            if (sourceBody == null || sourceBody.isKinematic) return;

            LastImpactClosingSpeed = impact.SourceClosingSpeed;
            LastImpactSpeed = impact.SourceVelocity.magnitude;

            bool canDamage = behavior != VelocityImpactBehavior.NoDamage && config != null &&
                             (IsArmed || activation == VelocityImpactActivation.AlwaysActive);
            if (!canDamage)
            {
                // An impact that cannot hurt still ends the current one, so a pending arm takes effect.
                ArmPending();
                return;
            }

            Collider hitCollider = impact.HitCollider;
            // A hit on the arming instigator or its children returns here without spending an
            // impact or applying a pending arm.
            if (hitCollider == null || IsInstigatorCollider(hitCollider)) return;

            float damageScale = config.EvaluateDamageScale(impact.SourceClosingSpeed);
            // A zero or negative scale returns early, so neither an impact count nor a pending arm
            // is spent.
            if (damageScale <= 0f) return;

            // Both amounts share one scale: at half scale, with 20 full-speed damage and 6
            // self-damage, the target takes 10 and this body takes 3.
            float damageAmount = config.DamageAtFullSpeed * damageScale;
            float selfDamageAmount = config.SelfDamageAtFullSpeed * damageScale;
            bool sharp = behavior == VelocityImpactBehavior.Sharp;
            // Sharp hits carry both flags, so targets that accept either Impact or Slash react,
            // while the presentation type names only Slash.
            DamageType incomingType = sharp ? DamageType.Impact | DamageType.Slash : DamageType.Impact;
            DamageType presentationType = sharp
                ? DamageType.Slash
                : DamageType.Impact;
            var damage = new DamageInfo(
                damageAmount,
                incomingType,
                impact.Point,
                impact.Normal,
                impact.Direction,
                gameObject,
                Instigator,
                Vector3.zero,
                presentationType);

            impact.MarkPresentationHandled();
            HitDefenseResult defenseResult;
            HitResolver.ResolveHit(
                hitCollider,
                damage,
                out defenseResult);
            ApplyDefensePhysics(impact, hitCollider, defenseResult);

            // A parried hit costs this body no self-damage.
            if (defenseResult.Outcome != HitDefenseOutcome.Parried)
            {
                ApplySelfDamage(impact, hitCollider, selfDamageAmount);
            }

            if (IsArmed)
            {
                // Only armed deliveries spend the count; always-active damage without arming has
                // no limit.
                remainingImpacts--;
                if (remainingImpacts <= 0) Disarm();
            }

            // Applied after disarming, so a pending arm starts a fresh delivery even when this
            // impact used up the last one.
            ArmPending();

            // Resolving the hit can destroy or disable this component, so the event fires only
            // while it is still alive and enabled.
            if (this != null && isActiveAndEnabled) ImpactResolved?.Invoke(impact, defenseResult);
        }

        private void ArmPending()
        {
            if (pendingArmInstigator != null)
            {
                GameObject instigator = pendingArmInstigator;
                pendingArmInstigator = null;
                Arm(instigator);
            }
        }

        private void ApplyDefensePhysics(
            RigidbodyImpact impact,
            Collider hitCollider,
            HitDefenseResult defenseResult)
        {
            if (defenseResult.Outcome != HitDefenseOutcome.Blocked &&
                defenseResult.Outcome != HitDefenseOutcome.Parried) return;

            // Prefers the contact normal and falls back to the reversed travel direction; if both
            // are zero, no velocity is changed.
            Vector3 surfaceNormal = impact.Normal.sqrMagnitude > Mathf.Epsilon
                ? impact.Normal.normalized
                : -impact.Direction;
            if (surfaceNormal.sqrMagnitude <= Mathf.Epsilon) return;

            Rigidbody receiver = hitCollider.attachedRigidbody;
            if (receiver != null && !receiver.isKinematic)
            {
                RigidbodyImpactReporter receiverReporter =
                    receiver.GetComponent<RigidbodyImpactReporter>();
                if (receiverReporter != null)
                {
                    Vector3 receiverBefore = receiverReporter.VelocityBeforePhysics;
                    Vector3 receiverAfter = receiver.linearVelocity;
                    float normalSpeedBefore = Vector3.Dot(receiverBefore, surfaceNormal);
                    float normalSpeedAfter = Vector3.Dot(receiverAfter, surfaceNormal);
                    // A multiplier of 0 restores the receiver's pre-collision normal speed and 1
                    // keeps the physics result. With before 0, after 4 and multiplier 0.25, the
                    // target is 1, so 3 is removed along the normal.
                    float resistedNormalSpeed = Mathf.Lerp(
                        normalSpeedBefore,
                        normalSpeedAfter,
                        defenseResult.CollisionImpulseMultiplier);
                    receiver.linearVelocity += surfaceNormal * (resistedNormalSpeed - normalSpeedAfter);
                }
            }

            // When the resolver has already moved the source, its velocity is left alone.
            if (defenseResult.SourceMotionHandled) return;
            if (sourceBody == null) sourceBody = GetComponent<Rigidbody>();
            if (sourceBody == null || sourceBody.isKinematic) return;

            Vector3 tangentialVelocity = Vector3.ProjectOnPlane(sourceBody.linearVelocity, surfaceNormal);
            float reboundSpeed = impact.SourceClosingSpeed * defenseResult.SourceReboundSpeedMultiplier;
            // Keeps sliding motion along the surface and replaces the normal part with a rebound:
            // closing speed 8 with multiplier 0.5 leaves 4 along the normal.
            sourceBody.linearVelocity = tangentialVelocity + surfaceNormal * reboundSpeed;
        }

        private bool IsInstigatorCollider(Collider other)
        {
            if (Instigator == null || other == null) return false;
            return other.gameObject == Instigator || other.transform.IsChildOf(Instigator.transform);
        }

        private void ApplySelfDamage(
            RigidbodyImpact impact,
            Collider hitCollider,
            float selfDamageAmount)
        {
            if (selfDamageAmount <= 0f) return;
            if (selfDamageCollider == null) selfDamageCollider = FindOwnedCollider();
            if (selfDamageCollider == null) return;

            // Normal and direction are reversed and the struck object is named as the source, so
            // the damage reads as coming from what was hit.
            var selfDamage = new DamageInfo(
                selfDamageAmount,
                DamageType.Impact,
                impact.Point,
                -impact.Normal,
                -impact.Direction,
                hitCollider.gameObject,
                Instigator);

            DamageResolver.TryApplyDamage(selfDamageCollider, selfDamage);
        }

        private Collider FindOwnedCollider()
        {
            Rigidbody owningBody = GetComponent<Rigidbody>();
            var colliders = GetComponentsInChildren<Collider>(includeInactive: true);
            for (int i = 0; i < colliders.Length; i++)
            {
                Collider candidate = colliders[i];
                // Takes the first non-trigger collider, inactive ones included, whose attached
                // body is this Rigidbody, so colliders on other child bodies are skipped.
                if (candidate != null && !candidate.isTrigger && candidate.attachedRigidbody == owningBody) return candidate;
            }
            return null;
        }

        private void OnDisable()
        {
            if (impactReporter != null) impactReporter.ImpactReported -= OnImpactReported;
            // A re-enabled source therefore starts unarmed, and any delayed arm request is
            // dropped.
            Disarm();
            pendingArmInstigator = null;
            LastArmedInstigator = null;
            LastImpactClosingSpeed = 0f;
            LastImpactSpeed = 0f;
        }
    }
}
