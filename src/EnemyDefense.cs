/*
 * Runs an enemy's block and perfect-parry state. Callers enter Guarding with BeginDefense, may
 * switch a parry window on and off with OpenParryWindow and CloseParryWindow, and leave with
 * EndDefense. While any mode is active, EvaluateHit checks each hit against the active
 * EnemyDefenseConfig's damage types and horizontal arc. It returns a pass, a parry carrying the
 * config's parry multipliers, or a block with damage and impulse scaled down. Defense is reset in
 * Awake and OnDisable, and whenever the linked EnemyHealth raises Died.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Enemy-side block and perfect-parry state.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class EnemyDefense : MonoBehaviour, IHitDefense
    {
        [Header("References")]
        [Tooltip("Fallback rules used when a future defense action does not supply an override config.")]
        [SerializeField] private EnemyDefenseConfig defaultConfig;
        [SerializeField] private EnemyHealth health;
        [SerializeField] private EnemyRuntimeProfile runtimeProfile;
        [Tooltip("Forward direction used by the defense arc. Defaults to the enemy root.")]
        [SerializeField] private Transform facingReference;

        /// <summary>
        /// These fields mirror state for the Inspector, and EvaluateHit overwrites the last-hit
        /// values on every call, including for hits that pass.
        /// </summary>
        [Header("Debug (read-only)")]
        [SerializeField] private EnemyDefenseMode currentMode;
        [SerializeField] private HitDefenseOutcome lastOutcome;
        [SerializeField] private DamageType lastIncomingTypes;
        [SerializeField] private float lastIncomingAngle;

        /// <summary>
        /// Only BeginDefense sets this and EndDefense clears it, so it is null exactly when the
        /// mode is Inactive.
        /// </summary>
        private EnemyDefenseConfig activeConfig;

        /// <summary>
        /// Raised with the original, unscaled hit before the result is returned; passed hits do not
        /// raise it.
        /// </summary>
        public event Action<DamageInfo, HitDefenseOutcome> Defended;

        public EnemyDefenseConfig DefaultConfig => defaultConfig;
        public EnemyDefenseConfig ActiveConfig => activeConfig;
        public EnemyDefenseMode CurrentMode => currentMode;
        public bool IsDefending => currentMode != EnemyDefenseMode.Inactive;
        public bool IsPerfectParryWindowActive => currentMode == EnemyDefenseMode.PerfectParryWindow;

        private void Awake()
        {
            ResolveReferences();
            // Starts the enemy Inactive with no config, whatever value the serialized debug mode
            // held.
            EndDefense();
        }

        private void OnEnable()
        {
            ResolveReferences();
            // Each enable adds this handler and the matching line in OnDisable removes it, so
            // enable/disable cycles do not stack handlers.
            if (health != null) health.Died += OnEnemyDied;
        }

        public void BeginDefense()
        {
            // The success flag from the overload is dropped; with a null defaultConfig the enemy
            // simply stays Inactive.
            BeginDefense(defaultConfig);
        }

        public bool BeginDefense(EnemyDefenseConfig config)
        {
            // A null override falls back to defaultConfig, and if both are null CanEnterDefense
            // fails below.
            activeConfig = config != null ? config : defaultConfig;
            if (!CanEnterDefense())
            {
                // A refused request also cancels any defense already running, because EndDefense
                // clears the config just assigned.
                EndDefense();
                return false;
            }

            currentMode = EnemyDefenseMode.Guarding;
            return true;
        }

        public void OpenParryWindow()
        {
            // Only a guarding enemy can open the window, so calling this before BeginDefense or
            // after EndDefense does nothing.
            if (currentMode == EnemyDefenseMode.Guarding)
                currentMode = EnemyDefenseMode.PerfectParryWindow;
        }

        public void CloseParryWindow()
        {
            // Closing drops back to plain guarding rather than ending the defense.
            if (currentMode == EnemyDefenseMode.PerfectParryWindow)
                currentMode = EnemyDefenseMode.Guarding;
        }

        public void EndDefense()
        {
            currentMode = EnemyDefenseMode.Inactive;
            activeConfig = null;
        }

        public HitDefenseResult EvaluateHit(Collider hitCollider, DamageInfo incomingHit)
        {
            // Reset first so that an early return leaves the debug outcome as Passed.
            lastOutcome = HitDefenseOutcome.Passed;
            lastIncomingTypes = incomingHit.Type;

            if (!CanEvaluateHit(incomingHit))
                return HitDefenseResult.Pass(incomingHit);

            if (currentMode == EnemyDefenseMode.PerfectParryWindow)
            {
                lastOutcome = HitDefenseOutcome.Parried;
                Defended?.Invoke(incomingHit, lastOutcome);
                // A parry puts the hit into the result unscaled, together with the config's
                // collision and rebound multipliers.
                return HitDefenseResult.Parry(
                    incomingHit,
                    activeConfig.ParryCollisionImpulseMultiplier,
                    activeConfig.ParrySourceReboundSpeedMultiplier,
                    false);
            }

            // The block fractions go through ScaleDamageAndImpulse, and the Block result carries
            // that scaled hit, not the incoming one.
            DamageInfo blockedHit = incomingHit.ScaleDamageAndImpulse(
                activeConfig.BlockDamageMultiplier,
                activeConfig.BlockImpulseMultiplier);
            lastOutcome = HitDefenseOutcome.Blocked;
            Defended?.Invoke(incomingHit, lastOutcome);
            return HitDefenseResult.Block(
                blockedHit,
                activeConfig.BlockCollisionImpulseMultiplier,
                activeConfig.BlockSourceReboundSpeedMultiplier);
        }

        private bool CanEnterDefense()
        {
            // This is rechecked on every hit, so hits pass if the enemy dies or loses Blocking
            // mid-guard; a missing runtime profile sets no capability limit.
            return activeConfig != null
                && health != null
                && !health.IsDead
                && (runtimeProfile == null || runtimeProfile.HasCapability(EnemyCapability.Blocking));
        }

        private bool CanEvaluateHit(DamageInfo incomingHit)
        {
            // The short-circuit order matters: CanEnterDefense proves activeConfig is non-null
            // before CanDefend dereferences it.
            if (currentMode == EnemyDefenseMode.Inactive
                || !CanEnterDefense()
                || !activeConfig.CanDefend(incomingHit.Type))
            {
                return false;
            }

            return IsInsideDefenseArc(incomingHit);
        }

        private bool IsInsideDefenseArc(DamageInfo incomingHit)
        {
            Transform reference = facingReference != null ? facingReference : transform;
            Vector3 toAttack = GetDirectionToAttack(incomingHit, reference.position);
            // With no usable direction (attacker on the defender's position and no hit direction),
            // the hit counts as frontal and is defended.
            if (toAttack.sqrMagnitude <= Mathf.Epsilon)
            {
                lastIncomingAngle = 0f;
                return true;
            }

            // Both vectors are flattened onto the ground plane so that height differences do not
            // widen the angle.
            Vector3 defenderForward = Vector3.ProjectOnPlane(reference.forward, Vector3.up);
            Vector3 horizontalToAttack = Vector3.ProjectOnPlane(toAttack, Vector3.up);
            // If either flattened vector collapses, as with a reference facing straight up or an
            // attack from directly above, the full 3D angle is used instead.
            if (defenderForward.sqrMagnitude <= Mathf.Epsilon
                || horizontalToAttack.sqrMagnitude <= Mathf.Epsilon)
            {
                lastIncomingAngle = Vector3.Angle(reference.forward, toAttack);
            }
            else
            {
                lastIncomingAngle = Vector3.Angle(defenderForward, horizontalToAttack);
            }

            // Vector3.Angle lies in 0 to 180 degrees, so it is compared with half the arc: an arc
            // of 140 accepts up to 70 degrees, and a hit at 80 passes undefended.
            return activeConfig.DefenseArc >= 360f
                || lastIncomingAngle <= activeConfig.DefenseArc * 0.5f;
        }

        private static Vector3 GetDirectionToAttack(DamageInfo incomingHit, Vector3 defenderPosition)
        {
            // The Instigator's position is preferred, then the Source's, and the normalized result
            // points from the defender toward the attacker.
            GameObject attacker = incomingHit.Instigator != null
                ? incomingHit.Instigator
                : incomingHit.Source;
            if (attacker != null)
            {
                Vector3 delta = attacker.transform.position - defenderPosition;
                if (delta.sqrMagnitude > Mathf.Epsilon)
                    return delta.normalized;
            }

            // Without a usable attacker position, the reverse of the hit's Direction is used, or
            // zero when that is empty too.
            return incomingHit.Direction.sqrMagnitude > Mathf.Epsilon
                ? -incomingHit.Direction
                : Vector3.zero;
        }

        private void ResolveReferences()
        {
            // Missing links are filled from the same GameObject, and this runs in both Awake and
            // OnEnable so the Died subscription can find the health component.
            if (health == null) health = GetComponent<EnemyHealth>();
            if (runtimeProfile == null) runtimeProfile = GetComponent<EnemyRuntimeProfile>();
            if (facingReference == null) facingReference = transform;
        }

        private void OnEnemyDied(DamageInfo killingHit)
        {
            EndDefense();
        }

        private void OnDisable()
        {
            if (health != null) health.Died -= OnEnemyDied;
            // Because defense ends here, a re-enabled enemy starts Inactive.
            EndDefense();
        }
    }
}
