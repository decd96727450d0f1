/*
 * Runs one enemy's melee swing as a phase machine: TryBeginAttack moves Ready to Startup, then
 * DamageWindow, Recovery and back to Ready. Parried is a side branch out of DamageWindow, and
 * Disabled applies after death or while the component is off. Transitions come from Update's
 * timers when automatic timing is on, or from the public control methods, most of which act only
 * from one expected phase. During DamageWindow, FixedUpdate sweeps a capsule and resolves each
 * distinct target once per swing, up to the config's MaximumTargets. Multipliers from
 * ApplyRuntimeStats scale damage, the three swing phase lengths and the parried stagger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;

namespace Sytatia
{
    /// <summary>
    /// Owns the active melee swing. The AI selects an action only from Ready; this component alone controls
    /// Startup, DamageWindow, Recovery, and Parried, even though animation events may call the control methods.
    /// </summary>
    [DisallowMultipleComponent]
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "EnemyMeleeAttack")]
    [RequireComponent(typeof(EnemyHealth))]
    public sealed class EnemyMeleeExecutor : MonoBehaviour, IParryReactionReceiver
    {
        /// <summary>
        /// OverlapCapsuleNonAlloc returns at most this many colliders per query, so any further
        /// overlaps in the same step are not seen until a later step.
        /// </summary>
        private const int HitBufferSize = 32;

        [Header("Attack")]
        [Tooltip("Backward-compatible default used until an AI profile supplies its own attack selection.")]
        [FormerlySerializedAs("attackConfig")]
        [SerializeField] private EnemyMeleeAttackConfig fallbackAttackConfig;

        [Tooltip("Start of the prototype hit capsule and source recorded in DamageInfo. Defaults to this transform.")]
        [SerializeField] private Transform attackOrigin;

        [Tooltip("Forward direction of the prototype hit capsule. Defaults to Attack Origin.")]
        [SerializeField] private Transform facingReference;

        [Header("Damage Window Timing")]
        [Tooltip("Uses config timing as a fallback. Disable this when animation events drive OpenDamageWindow, " +
            "CloseDamageWindow, and FinishAttack.")]
        [SerializeField] private bool useAutomaticTiming = true;

        [Header("Debug (read-only)")]
        [FormerlySerializedAs("currentState")]
        [SerializeField] private EnemyMeleeExecutionPhase currentPhase;
        [FormerlySerializedAs("stateElapsedTime")]
        [SerializeField] private float phaseElapsedTime;
        /// <summary>
        /// Counts distinct targets hit across all physics steps of the current swing and is checked
        /// against MaximumTargets. It is reset only when a swing begins or the component is
        /// disabled.
        /// </summary>
        [SerializeField] private int targetsResolvedThisAttack;
        [SerializeField] private float runtimeDamageMultiplier = 1f;
        [SerializeField] private float runtimeAttackSpeedMultiplier = 1f;
        [SerializeField] private float runtimeStaggerDurationMultiplier = 1f;

        private readonly Collider[] hitBuffer = new Collider[HitBufferSize];
        /// <summary>
        /// Records the target components already hit this swing, so a target that overlaps the
        /// capsule for several steps, or through several colliders, is resolved only once.
        /// </summary>
        private readonly HashSet<Component> resolvedTargets = new HashSet<Component>();

        private EnemyHealth health;
        /// <summary>
        /// Null whenever no swing is in progress; Update does nothing then.
        /// </summary>
        private EnemyMeleeAttackConfig activeAttackConfig;

        public event Action<EnemyMeleeExecutionPhase> PhaseChanged;
        public event Action<EnemyMeleeAttackConfig> AttackStarted;
        public event Action<DamageInfo, HitDefenseResult> HitResolved;
        public event Action<DamageInfo> AttackParried;

        public EnemyMeleeAttackConfig FallbackAttackConfig => fallbackAttackConfig;
        public EnemyMeleeAttackConfig ActiveAttackConfig => activeAttackConfig;
        public EnemyMeleeExecutionPhase CurrentPhase => currentPhase;

        /// <summary>
        /// Returns true only while healthy and waiting for a new attack to be issued by the AI state.
        /// </summary>
        public bool CanStartAttack =>
            isActiveAndEnabled &&
            health != null &&
            !health.IsDead &&
            currentPhase == EnemyMeleeExecutionPhase.Ready;

        private void Awake()
        {
            // RequireComponent guarantees the health component, and OnEnable relies on it being
            // fetched here first.
            health = GetComponent<EnemyHealth>();

            if (attackOrigin == null)
            {
                attackOrigin = transform;
            }

            if (facingReference == null)
            {
                facingReference = attackOrigin;
            }
        }

        private void OnEnable()
        {
            // Subscribes each time the component is enabled and unsubscribes in OnDisable, so
            // handlers never stack. An enemy that is already dead starts in Disabled.
            health.Died += OnEnemyDied;
            EnterPhase(health.IsDead ? EnemyMeleeExecutionPhase.Disabled : EnemyMeleeExecutionPhase.Ready);
        }

        private void OnDisable()
        {
            if (health != null)
            {
                health.Died -= OnEnemyDied;
            }

            resolvedTargets.Clear();
            activeAttackConfig = null;
            // Sets the phase directly rather than through EnterPhase, so disabling raises no
            // PhaseChanged event.
            currentPhase = EnemyMeleeExecutionPhase.Disabled;
            phaseElapsedTime = 0f;
            targetsResolvedThisAttack = 0;
        }

        private void Update()
        {
            if (activeAttackConfig == null)
            {
                return;
            }

            phaseElapsedTime += Time.deltaTime;

            // Checked before the automatic-timing switch, so the parried stagger always ends on
            // its own timer, even when animation events drive the swing. A stagger multiplier of 0
            // ends it on the next frame.
            if (currentPhase == EnemyMeleeExecutionPhase.Parried)
            {
                if (phaseElapsedTime >= activeAttackConfig.ParriedStaggerDuration *
                    runtimeStaggerDurationMultiplier)
                {
                    FinishParriedReaction();
                }

                return;
            }

            if (!useAutomaticTiming)
            {
                return;
            }

            // Each phase ends once its authored length, divided by the attack speed multiplier,
            // has elapsed. Entering the next phase resets the timer, so at most one transition
            // happens per frame.
            switch (currentPhase)
            {
                case EnemyMeleeExecutionPhase.Startup:
                    if (phaseElapsedTime >= GetAttackPhaseDuration(activeAttackConfig.StartupDuration))
                    {
                        OpenDamageWindow();
                    }

                    break;
                case EnemyMeleeExecutionPhase.DamageWindow:
                    if (phaseElapsedTime >= GetAttackPhaseDuration(activeAttackConfig.DamageWindowDuration))
                    {
                        CloseDamageWindow();
                    }

                    break;
                case EnemyMeleeExecutionPhase.Recovery:
                    if (phaseElapsedTime >= GetAttackPhaseDuration(activeAttackConfig.RecoveryDuration))
                    {
                        FinishAttack();
                    }

                    break;
            }
        }

        private void FixedUpdate()
        {
            // Hits are sampled on every physics step for the whole window, so targets that move
            // into the capsule late are still caught.
            if (currentPhase == EnemyMeleeExecutionPhase.DamageWindow)
            {
                ResolveDamageWindowHits();
            }
        }

        /// <summary>
        /// Starts the selected attack. The swing still passes through Startup and DamageWindow.
        /// </summary>
        public bool TryBeginAttack(EnemyMeleeAttackConfig selectedAttack)
        {
            if (!CanStartAttack || selectedAttack == null)
            {
                return false;
            }

            // Per-swing bookkeeping is reset before entering Startup, and AttackStarted is raised
            // after PhaseChanged(Startup).
            activeAttackConfig = selectedAttack;
            resolvedTargets.Clear();
            targetsResolvedThisAttack = 0;
            EnterPhase(EnemyMeleeExecutionPhase.Startup);
            AttackStarted?.Invoke(activeAttackConfig);
            return true;
        }

        public void OpenDamageWindow()
        {
            if (currentPhase != EnemyMeleeExecutionPhase.Startup)
            {
                return;
            }

            EnterPhase(EnemyMeleeExecutionPhase.DamageWindow);
            // Sweeps immediately when the window opens, so a window shorter than one physics step
            // still gets a hit check.
            ResolveDamageWindowHits();
        }

        public void CloseDamageWindow()
        {
            if (currentPhase != EnemyMeleeExecutionPhase.DamageWindow)
            {
                return;
            }

            EnterPhase(EnemyMeleeExecutionPhase.Recovery);
        }

        public void FinishAttack()
        {
            if (currentPhase != EnemyMeleeExecutionPhase.Recovery)
            {
                return;
            }

            resolvedTargets.Clear();
            // PhaseChanged(Ready) is raised while ActiveAttackConfig still refers to the finished
            // swing; the config is cleared just afterward.
            EnterPhase(EnemyMeleeExecutionPhase.Ready);
            activeAttackConfig = null;
        }

        public void FinishParriedReaction()
        {
            if (currentPhase != EnemyMeleeExecutionPhase.Parried)
            {
                return;
            }

            resolvedTargets.Clear();
            EnterPhase(EnemyMeleeExecutionPhase.Ready);
            activeAttackConfig = null;
        }

        /// <summary>
        /// Works from any phase except Disabled, including Parried and Ready. From Ready it only
        /// restarts the phase timer and raises no event. targetsResolvedThisAttack is left as is
        /// until the next swing resets it.
        /// </summary>
        public void CancelAttack()
        {
            if (currentPhase == EnemyMeleeExecutionPhase.Disabled)
            {
                return;
            }

            resolvedTargets.Clear();
            EnterPhase(EnemyMeleeExecutionPhase.Ready);
            activeAttackConfig = null;
        }

        /// <summary>
        /// These floors mirror EnemyRuntimeStats' constructor. The 0.01 floor on attack speed keeps
        /// phase durations finite when they are divided by it.
        /// </summary>
        public void ApplyRuntimeStats(EnemyRuntimeStats stats)
        {
            runtimeDamageMultiplier = Mathf.Max(0f, stats.MeleeDamageMultiplier);
            runtimeAttackSpeedMultiplier = Mathf.Max(0.01f, stats.AttackSpeedMultiplier);
            runtimeStaggerDurationMultiplier = Mathf.Max(0f, stats.StaggerDurationMultiplier);
        }

        /// <summary>
        /// Called through the shared parry contract. A successful parry during the damage window stops this swing
        /// from resolving further hits and starts the parried reaction.
        /// </summary>
        public void OnAttackParried(DamageInfo parriedHit, Collider defenderCollider)
        {
            // Ignored outside DamageWindow and for hits whose instigator or source is not this
            // enemy, so a parry of another attacker's swing cannot stagger this one.
            if (currentPhase != EnemyMeleeExecutionPhase.DamageWindow ||
                !BelongsToThisAttack(parriedHit))
            {
                return;
            }

            resolvedTargets.Clear();
            EnterPhase(EnemyMeleeExecutionPhase.Parried);
            AttackParried?.Invoke(parriedHit);
        }

        private void ResolveDamageWindowHits()
        {
            // Also stops sweeping once earlier steps of this swing have reached MaximumTargets
            // distinct targets.
            if (activeAttackConfig == null ||
                currentPhase != EnemyMeleeExecutionPhase.DamageWindow ||
                targetsResolvedThisAttack >= activeAttackConfig.MaximumTargets)
            {
                return;
            }

            Transform origin = attackOrigin != null ? attackOrigin : transform;
            Transform forwardSource = facingReference != null ? facingReference : origin;
            // Falls back to this object's forward when the facing reference gives a zero vector.
            Vector3 forward = forwardSource.forward.sqrMagnitude > Mathf.Epsilon
                ? forwardSource.forward.normalized
                : transform.forward;

            // The capsule runs from the origin for Reach along the facing direction, with the
            // config's Radius around that segment, and triggers are ignored. With Reach 2 and
            // Radius 0.5, it covers up to 2.5 units ahead of the origin.
            Vector3 point0 = origin.position;
            Vector3 point1 = point0 + forward * activeAttackConfig.Reach;

            int count = Physics.OverlapCapsuleNonAlloc(
                point0,
                point1,
                activeAttackConfig.Radius,
                hitBuffer,
                activeAttackConfig.TargetLayers,
                QueryTriggerInteraction.Ignore);

            for (int index = 0; index < count; index++)
            {
                Collider candidate = hitBuffer[index];

                // Colliders with no target identity, or whose target was already resolved this
                // swing, are skipped and not counted.
                if (!TryGetTargetIdentity(candidate, out Component targetIdentity) ||
                    resolvedTargets.Contains(targetIdentity))
                {
                    continue;
                }

                resolvedTargets.Add(targetIdentity);
                targetsResolvedThisAttack++;
                ResolveHit(candidate, origin, forward);

                // Rechecked after every hit because ResolveHit raises HitResolved and calls
                // HitResolver, and either can leave DamageWindow, for example through
                // OnAttackParried or CancelAttack.
                if (currentPhase != EnemyMeleeExecutionPhase.DamageWindow ||
                    targetsResolvedThisAttack >= activeAttackConfig.MaximumTargets)
                {
                    break;
                }
            }
        }

        private void ResolveHit(Collider hitCollider, Transform origin, Vector3 fallbackDirection)
        {
            // The hit point is the collider's closest point to the origin. If the origin is inside
            // the collider, that point equals the origin and the direction would be zero, so the
            // capsule's forward is used instead.
            Vector3 hitPoint = hitCollider.ClosestPoint(origin.position);
            Vector3 attackDirection = hitPoint - origin.position;

            if (attackDirection.sqrMagnitude <= Mathf.Epsilon)
            {
                attackDirection = fallbackDirection;
            }
            else
            {
                attackDirection.Normalize();
            }

            // Damage is BaseDamage times the runtime multiplier, so 20 with a multiplier of 1.5
            // deals 30. Impact force is applied along the attack direction.
            var damage = new DamageInfo(
                activeAttackConfig.BaseDamage * runtimeDamageMultiplier,
                activeAttackConfig.DamageType,
                hitPoint,
                -attackDirection,
                attackDirection,
                origin.gameObject,
                gameObject,
                attackDirection * activeAttackConfig.ImpactForce,
                activeAttackConfig.PresentationType);

            HitResolver.ResolveHit(
                hitCollider,
                damage,
                out HitDefenseResult defenseResult);

            HitResolved?.Invoke(damage, defenseResult);
        }

        /// <summary>
        /// Identifies a target by the IDamageable component found on the collider or its parents,
        /// or failing that the IHitDefense one. Every collider under one such component therefore
        /// maps to one identity. This enemy's own hierarchy is excluded.
        /// </summary>
        private bool TryGetTargetIdentity(Collider hitCollider, out Component targetIdentity)
        {
            targetIdentity = null;

            if (hitCollider == null ||
                hitCollider.transform == transform ||
                hitCollider.transform.IsChildOf(transform))
            {
                return false;
            }

            if (hitCollider.GetComponentInParent<IDamageable>() is Component damageable)
            {
                targetIdentity = damageable;
                return true;
            }

            if (hitCollider.GetComponentInParent<IHitDefense>() is Component hitDefense)
            {
                targetIdentity = hitDefense;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A hit counts as this enemy's if its instigator is this object, or its source is this
        /// object or any child of it.
        /// </summary>
        private bool BelongsToThisAttack(DamageInfo damage)
        {
            if (damage.Instigator == gameObject)
            {
                return true;
            }

            if (damage.Source == null)
            {
                return false;
            }

            Transform sourceTransform = damage.Source.transform;
            return sourceTransform == transform || sourceTransform.IsChildOf(transform);
        }

        /// <summary>
        /// Only OnEnable leaves Disabled again; calling ResetHealth on EnemyHealth does not bring
        /// the swing back to Ready.
        /// </summary>
        private void OnEnemyDied(DamageInfo killingHit)
        {
            resolvedTargets.Clear();
            activeAttackConfig = null;
            EnterPhase(EnemyMeleeExecutionPhase.Disabled);
        }

        /// <summary>
        /// Re-entering the current phase only restarts the timer and raises no PhaseChanged.
        /// </summary>
        private void EnterPhase(EnemyMeleeExecutionPhase nextPhase)
        {
            if (currentPhase == nextPhase)
            {
                phaseElapsedTime = 0f;
                return;
            }

            currentPhase = nextPhase;
            phaseElapsedTime = 0f;
            PhaseChanged?.Invoke(currentPhase);
        }

        /// <summary>
        /// A 0.5 second startup at attack speed 2 lasts 0.25 seconds; at attack speed 0.5 it lasts
        /// 1 second.
        /// </summary>
        private float GetAttackPhaseDuration(float authoredDuration)
        {
            return authoredDuration / Mathf.Max(0.01f, runtimeAttackSpeedMultiplier);
        }

        private void OnDrawGizmosSelected()
        {
            // Previews the capsule in the editor using the active swing's config, or the fallback
            // if no swing is active. Red marks an open damage window.
            var config = activeAttackConfig == null ? fallbackAttackConfig : activeAttackConfig;

            if (config == null)
            {
                return;
            }

            Transform origin = attackOrigin != null ? attackOrigin : transform;
            Transform forwardSource = facingReference != null ? facingReference : origin;
            Vector3 point0 = origin.position;
            Vector3 point1 = point0 + forwardSource.forward.normalized * config.Reach;

            Color previousColor = Gizmos.color;
            Gizmos.color = currentPhase == EnemyMeleeExecutionPhase.DamageWindow
                ? Color.red
                : new Color(1f, 0.55f, 0f, 0.8f);

            Gizmos.DrawWireSphere(point0, config.Radius);
            Gizmos.DrawWireSphere(point1, config.Radius);
            Gizmos.DrawLine(point0 + forwardSource.up * config.Radius, point1 + forwardSource.up *
                config.Radius);
            Gizmos.DrawLine(point0 - forwardSource.up * config.Radius, point1 - forwardSource.up *
                config.Radius);
            Gizmos.color = previousColor;
        }

        /// <summary>
        /// Fills in the default references in the editor so they are serialized and visible before
        /// play.
        /// </summary>
        private void OnValidate()
        {
            if (attackOrigin == null)
            {
                attackOrigin = transform;
            }

            if (facingReference == null)
            {
                facingReference = attackOrigin;
            }
        }
    }
}
