/*
 * Decides what happens to a hit on the player while the dual blade is in its Parry state.
 * EvaluateHit lets a hit through unless the guard stance is active, the damage type is defendable
 * and the attacker lies inside the defense arc. When the parry window is open it returns a perfect
 * parry and may launch the projectile back. Otherwise it blocks with scaled damage and counts
 * consecutive blocks, breaking the guard once the count reaches the configured maximum. That count
 * is exposed to the HUD as a resource, and Update recovers blocks after a delay outside the
 * stance.
 */
using System;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [DisallowMultipleComponent]
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaParryDefense")]
    public sealed class DualBladeParryDefense : MonoBehaviour, IHitDefense, IPlayerResourceSource
    {
        [Header("Resource")]
        [Tooltip("HUD identity for the dualBlade's remaining safe blocks.")]
        [SerializeField] private PlayerResourceDefinition blockResourceDefinition;

        [Header("References")]
        [Tooltip("DualBlade state machine that owns the active dualBlade and parry window.")]
        [SerializeField] private DualBladeStateMachine stateMachine;
        [Tooltip("Transform whose forward direction defines the defense arc. Defaults to the player transform.")]
        [SerializeField] private Transform facingReference;
        [Tooltip("Audio source used for local defense sounds. Defaults to the player's AudioSource.")]
        [SerializeField] private AudioSource feedbackAudioSource;

        [Header("Debug (read-only)")]
        [SerializeField] private HitDefenseOutcome lastOutcome;
        [SerializeField] private DamageType lastIncomingTypes;
        [SerializeField] private float lastIncomingAngle;
        [SerializeField] private int consecutiveBlocks;
        [SerializeField] private bool guardExhausted;

        public event Action<DamageInfo, HitDefenseOutcome> Defended;
        public event Action<IPlayerResourceSource> ResourceChanged;
        public int ConsecutiveBlocks => consecutiveBlocks;
        public bool GuardExhausted => guardExhausted;
        public PlayerResourceDefinition ResourceDefinition => blockResourceDefinition;
        /// <summary>
        /// This is remaining blocks. For example, a maximum of 3 with 1 block used gives 2, and it
        /// is clamped at 0.
        /// </summary>
        public float CurrentValue => Mathf.Max(0f, MaximumValue - consecutiveBlocks);
        public float MaximumValue
        {
            get
            {
                // This prefers the active scriptable and falls back to DualBladeScriptable, so the
                // HUD maximum shows before the blade is active. It is 0 with no config.
                DualBladeScriptableObject scriptable =
                    stateMachine != null
                        ? (stateMachine.ActiveDualBladeScriptable != null
                            ? stateMachine.ActiveDualBladeScriptable
                            : stateMachine.DualBladeScriptable)
                        : null;
                DualBladeParryConfig config = scriptable != null ? scriptable.ParryConfig : null;
                return config != null ? config.MaximumConsecutiveBlocks : 0f;
            }
        }
        public bool IsResourceAvailable => stateMachine != null && stateMachine.IsDualBladeEquipped;

        /// <summary>
        /// A value of -1 means no recovery timer is running. Otherwise it holds the Time.time when
        /// the current wait began.
        /// </summary>
        private float guardRecoveryStartTime = -1f;
        /// <summary>
        /// This default applies until the first blocked or broken hit copies GuardRecoveryDelay
        /// from the config.
        /// </summary>
        private float activeGuardRecoveryDelay = 1.5f;

        private void Awake()
        {
            ResolveReferences();
        }

        private void Update()
        {
            TickGuardRecovery();
        }

        public HitDefenseResult EvaluateHit(Collider hitCollider, DamageInfo incomingHit)
        {
            // These are overwritten on every call, so the debug fields describe the last hit even
            // when it passed.
            lastOutcome = HitDefenseOutcome.Passed;
            lastIncomingTypes = incomingHit.Type;

            if (!TryGetActiveDefense(out DualBladeParryConfig config))
                return HitDefenseResult.Pass(incomingHit);

            if (!config.CanDefend(incomingHit.Type) || !IsInsideDefenseArc(incomingHit, config.DefenseArc))
                return HitDefenseResult.Pass(incomingHit);

            // A perfect parry ignores and does not raise the block count, and it reports zero
            // damage. It optionally gives back one guard use.
            if (stateMachine.isParryWindowActive)
            {
                if (config.PerfectParryRestoresGuard)
                    RecoverOneGuardUse();

                lastOutcome = HitDefenseOutcome.Parried;
                stateMachine.camStateMachine?.PlayPerfectParryFovKick();
                bool parryReturnLaunched = TryLaunchPerfectParryReturn(incomingHit, config);
                PlayDefenseFeedback(config, incomingHit, lastOutcome);
                Defended?.Invoke(incomingHit, lastOutcome);
                return HitDefenseResult.Parry(incomingHit,
                    0f,
                    config.PerfectParryReboundSpeedMultiplier,
                    parryReturnLaunched);
            }

            activeGuardRecoveryDelay = config.GuardRecoveryDelay;

            // The break comes on the hit after the count is full. With a maximum of 3, three hits
            // are blocked and the fourth breaks the guard without being reduced or counted.
            if (consecutiveBlocks >= config.MaximumConsecutiveBlocks)
            {
                guardExhausted = true;
                lastOutcome = HitDefenseOutcome.GuardBroken;
                PlayDefenseFeedback(config, incomingHit, lastOutcome);
                Defended?.Invoke(incomingHit, lastOutcome);
                return HitDefenseResult.GuardBreak(incomingHit);
            }

            DamageInfo reducedHit = incomingHit.ScaleDamageAndImpulse(
                config.GuardDamageMultiplier,
                config.GuardImpulseMultiplier);

            consecutiveBlocks++;
            // Exhaustion is flagged as soon as the last block is spent, one hit before the break.
            guardExhausted = consecutiveBlocks >= config.MaximumConsecutiveBlocks;
            NotifyGuardResourceChanged();
            lastOutcome = HitDefenseOutcome.Blocked;
            PlayDefenseFeedback(config, incomingHit, lastOutcome);
            Defended?.Invoke(incomingHit, lastOutcome);

            return HitDefenseResult.Block(
                reducedHit,
                config.GuardCollisionImpulseMultiplier,
                config.GuardReboundSpeedMultiplier);
        }

        private void PlayDefenseFeedback(DualBladeParryConfig config,
                                         DamageInfo incomingHit,
                                         HitDefenseOutcome outcome)
        {
            config.DefenseFeedback?.Play(outcome, incomingHit, feedbackAudioSource);
        }

        /// <summary>
        /// This plays the Parried audio at a given position. Unlike EvaluateHit, it does not need
        /// the guard stance and uses the same scriptable fallback as MaximumValue.
        /// </summary>
        public void PlayBaseballPerfectParryAudio(Vector3 position)
        {
            if (stateMachine == null)
                ResolveReferences();

            DualBladeScriptableObject scriptable =
                stateMachine != null
                    ? (stateMachine.ActiveDualBladeScriptable != null
                        ? stateMachine.ActiveDualBladeScriptable
                        : stateMachine.DualBladeScriptable)
                    : null;

            DualBladeParryConfig config =
                scriptable != null
                    ? scriptable.ParryConfig
                    : null;

            if (config is null)
                return;

            config.DefenseFeedback?.PlayAudio(
                HitDefenseOutcome.Parried,
                position,
                feedbackAudioSource);
        }

        /// <summary>
        /// This needs the hit's source to have a VelocityImpactDamageSource above it and a
        /// Rigidbody above that. It returns true only if a velocity or curved flight was actually
        /// applied.
        /// </summary>
        private bool TryLaunchPerfectParryReturn(
            DamageInfo incomingHit,
            DualBladeParryConfig config)
        {
            if (incomingHit.Source == null)
                return false;

            VelocityImpactDamageSource impactSource =
                incomingHit.Source.GetComponentInParent<VelocityImpactDamageSource>();

            if (impactSource == null)
                return false;

            Rigidbody body = impactSource.GetComponentInParent<Rigidbody>();

            if (body == null)
                return false;

            // Speed prefers the last impact speed and otherwise uses the closing speed. For
            // example, 0 and 20 with a multiplier of 1.5 gives 30.
            float returnSpeed =
                (impactSource.LastImpactSpeed > 0f
                    ? impactSource.LastImpactSpeed
                    : impactSource.LastImpactClosingSpeed)
                * config.PerfectParryReturnSpeedMultiplier;

            if (returnSpeed <= Mathf.Epsilon)
                return false;

            // The body is made dynamic so the applied velocity or flight can move it.
            body.isKinematic = false;

            // With a recorded shooter point the body flies back along an arc; otherwise
            // it falls back to a straight return along the main camera's forward axis.
            bool returnLaunched;
            Vector3 returnDirection;

            if (TryGetRecordedReturnPoint(impactSource, out Vector3 returnPoint))
            {
                // The height grows with distance and is clamped. For example, 20 m at 0.1 per
                // meter gives 2. The Max keeps the upper bound at least the minimum, so a minimum
                // of 3 and maximum of 1 gives 3.
                float arcHeight = Mathf.Clamp(
                    Vector3.Distance(body.worldCenterOfMass, returnPoint)
                    * config.PerfectParryArcHeightPerMeter,
                    config.PerfectParryMinimumArcHeight,
                    Mathf.Max(
                        config.PerfectParryMinimumArcHeight,
                        config.PerfectParryMaximumArcHeight));

                returnLaunched = CurvedRigidbodyFlight.Launch(
                    body,
                    returnPoint,
                    returnSpeed,
                    arcHeight,
                    true,
                    true);

                if (!returnLaunched)
                {
                    // If the curved launch fails, the body is sent straight at the same point
                    // instead.
                    returnDirection = returnPoint - body.worldCenterOfMass;
                    returnLaunched = TryApplyStraightVelocity(
                        body,
                        returnDirection,
                        returnSpeed);
                }
            }
            else
            {
                // Any curved flight already on the body is cancelled before a straight velocity is
                // set.
                CurvedRigidbodyFlight flightController =
                    body.GetComponent<CurvedRigidbodyFlight>();

                if (flightController != null)
                    flightController.CancelFlight();

                Camera mainCamera = Camera.main;

                returnDirection = mainCamera != null
                    ? mainCamera.transform.forward
                    : (facingReference != null
                        ? facingReference.forward
                        : transform.forward);

                returnLaunched = TryApplyStraightVelocity(
                    body,
                    returnDirection,
                    returnSpeed);
            }

            // Spin and re-arming happen only after a successful launch.
            if (!returnLaunched)
                return false;

            RigidbodySpinUtility.ApplyMassWeightedRandomSpin(
                body,
                config.PerfectParryMinimumSpin,
                config.PerfectParryMaximumSpin);

            GameObject parryInstigator =
                stateMachine != null
                    ? stateMachine.player
                    : gameObject;

            // The projectile is re-armed with the player as instigator, so its next impact is
            // credited to the player.
            impactSource.ArmAfterCurrentImpact(parryInstigator);
            return true;
        }

        /// <summary>
        /// A return point exists only when the last armed shooter is still active, is not the
        /// player or a child of the player, and has a CombatAimTarget that reports a position.
        /// </summary>
        private bool TryGetRecordedReturnPoint(
            VelocityImpactDamageSource impactSource,
            out Vector3 returnPoint)
        {
            returnPoint = default;

            GameObject shooter = impactSource.LastArmedInstigator;

            if (shooter == null || !shooter.activeInHierarchy)
                return false;

            GameObject player =
                stateMachine != null
                    ? stateMachine.player
                    : gameObject;

            // A previous stray parry is not a friendly marker. Do not chain returns
            // through stale player state when resolving a new incoming bullet.
            if (shooter == player ||
                (player != null && shooter.transform.IsChildOf(player.transform)))
                return false;

            CombatAimTarget aimTarget =
                shooter.GetComponentInChildren<CombatAimTarget>();

            return aimTarget != null && aimTarget.TryGetPosition(out returnPoint);
        }

        /// <summary>
        /// This rejects a null body, near-zero speed or a near-zero direction. The direction is
        /// normalized so only speed sets the magnitude.
        /// </summary>
        private static bool TryApplyStraightVelocity(
            Rigidbody body,
            Vector3 direction,
            float speed)
        {
            if (body == null ||
                speed <= Mathf.Epsilon ||
                direction.sqrMagnitude <= Mathf.Epsilon)
                return false;

            body.linearVelocity = direction.normalized * speed;
            return true;
        }

        /// <summary>
        /// Recovery runs only outside the stance. For example, with a 1.5 s delay and 2 blocks
        /// used, the count drops to 1 after 1.5 s and to 0 after another 1.5 s. Re-entering the
        /// stance resets the wait.
        /// </summary>
        private void TickGuardRecovery()
        {
            if (consecutiveBlocks <= 0)
            {
                guardRecoveryStartTime = -1f;
                return;
            }

            if (IsGuardStanceActive())
            {
                guardRecoveryStartTime = -1f;
                return;
            }

            if (guardRecoveryStartTime < 0f)
                guardRecoveryStartTime = Time.time;

            if (Time.time - guardRecoveryStartTime < activeGuardRecoveryDelay)
                return;

            RecoverOneGuardUse();
        }

        /// <summary>
        /// This clears exhaustion and restarts the timer only if blocks remain.
        /// </summary>
        private void RecoverOneGuardUse()
        {
            if (consecutiveBlocks <= 0)
                return;

            consecutiveBlocks--;
            guardExhausted = false;
            guardRecoveryStartTime = consecutiveBlocks > 0
                ? Time.time
                : -1f;

            NotifyGuardResourceChanged();
        }

        /// <summary>
        /// This notifies listeners only when something actually changed.
        /// </summary>
        private void RestoreGuardCapacity()
        {
            bool wasChanged = consecutiveBlocks != 0 || guardExhausted;
            consecutiveBlocks = 0;
            guardExhausted = false;
            guardRecoveryStartTime = -1f;
            if (wasChanged)
                NotifyGuardResourceChanged();
        }

        private void NotifyGuardResourceChanged()
        {
            ResourceChanged?.Invoke(this);
        }

        /// <summary>
        /// State machine resource changes are forwarded so listeners re-read values such as
        /// MaximumValue, which depends on the active scriptable.
        /// </summary>
        private void OnDualBladeResourceChanged(IPlayerResourceSource source)
        {
            NotifyGuardResourceChanged();
        }

        /// <summary>
        /// References are resolved lazily here. This uses only the active scriptable's ParryConfig,
        /// with no fallback to DualBladeScriptable.
        /// </summary>
        private bool TryGetActiveDefense(out DualBladeParryConfig config)
        {
            config = null;

            if (stateMachine == null)
                ResolveReferences();

            if (!IsGuardStanceActive())
                return false;

            DualBladeScriptableObject scriptable = stateMachine.ActiveDualBladeScriptable;
            config = scriptable != null ? scriptable.ParryConfig : null;
            return config != null;
        }

        /// <summary>
        /// The stance is active when the blade is equipped and the current state is, by reference,
        /// the object returned by states.Parry().
        /// </summary>
        private bool IsGuardStanceActive()
        {
            return stateMachine != null &&
                   stateMachine.IsDualBladeEquipped &&
                   stateMachine.states != null &&
                   stateMachine.CurrentState == stateMachine.states.Parry();
        }

        /// <summary>
        /// The defense arc is the full angle, so half applies on each side. For example, 120
        /// accepts attackers within 60 degrees of forward. When no direction can be found, the hit
        /// counts as inside.
        /// </summary>
        private bool IsInsideDefenseArc(DamageInfo incomingHit, float defenseArc)
        {
            Transform facing =
                facingReference != null
                    ? facingReference
                    : stateMachine != null && stateMachine.player != null
                        ? stateMachine.player.transform
                        : transform;

            Vector3 directionToAttacker = GetDirectionToAttack(incomingHit, facing.position);

            if (directionToAttacker.sqrMagnitude <= Mathf.Epsilon)
            {
                lastIncomingAngle = 0f;
                return true;
            }

            lastIncomingAngle = Vector3.Angle(facing.forward, directionToAttacker);
            return lastIncomingAngle <= defenseArc * 0.5f;
        }

        /// <summary>
        /// This prefers the instigator's position, then the source's position, and then the
        /// reversed hit direction. It returns zero when none give a direction.
        /// </summary>
        private static Vector3 GetDirectionToAttack(DamageInfo incomingHit, Vector3 defenderPosition)
        {
            GameObject attacker = incomingHit.Instigator != null
                ? incomingHit.Instigator
                : incomingHit.Source;

            if (attacker != null)
            {
                Vector3 towardAttacker =
                    attacker.transform.position - defenderPosition;

                if (towardAttacker.sqrMagnitude > Mathf.Epsilon)
                    return towardAttacker.normalized;
            }

            if (incomingHit.Direction.sqrMagnitude > Mathf.Epsilon)
                return -incomingHit.Direction;

            return Vector3.zero;
        }

        /// <summary>
        /// Only references still missing are filled, so inspector assignments are kept. The audio
        /// source comes from the player first, then from a parent.
        /// </summary>
        private void ResolveReferences()
        {
            if (stateMachine == null)
                stateMachine = GetComponentInChildren<DualBladeStateMachine>(true);

            if (facingReference == null &&
                stateMachine != null &&
                stateMachine.player != null)
                facingReference = stateMachine.player.transform;

            if (feedbackAudioSource == null)
            {
                if (stateMachine != null && stateMachine.player != null)
                    feedbackAudioSource = stateMachine.player.GetComponent<AudioSource>();

                if (feedbackAudioSource == null)
                    feedbackAudioSource = GetComponentInParent<AudioSource>();
            }
        }

        /// <summary>
        /// The subscription needs a resolved state machine, so a missing one only logs a warning.
        /// </summary>
        private void OnEnable()
        {
            ResolveReferences();
            if (stateMachine != null)
                stateMachine.ResourceChanged += OnDualBladeResourceChanged;

            if (stateMachine == null)
                Debug.LogWarning($"[DualBladeParryDefense] '{name}' has no dualBlade state machine assigned.", this);
        }

        /// <summary>
        /// Disabling unsubscribes and returns the guard to full capacity.
        /// </summary>
        private void OnDisable()
        {
            if (stateMachine != null)
                stateMachine.ResourceChanged -= OnDualBladeResourceChanged;

            RestoreGuardCapacity();
        }
    }
}
