/*
 * Builds the stats, capability flags and combat actions for one enemy. The sources are applied in
 * order: an authored archetype, optional population traits from an AlienEvolutionDirector,
 * per-enemy traits, then difficulty modifiers. Awake builds once, and the build runs again when
 * difficulty modifiers are set or, if enabled, when the director raises PopulationTraitsChanged.
 * Each build starts from scratch, so traits never stack across rebuilds. The result is pushed into
 * EnemyHealth as its maximum, and then ProfileRebuilt is raised.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Direct, ordinary numeric bonuses for one enemy instance.
    /// Zero means no change. Negative bonuses are clamped to -100% (0x multiplier).
    /// </summary>
    [System.Serializable]
    public struct EnemyStatModifiers
    {
        [Header("Health")]
        [SerializeField] private float maximumHealthAdditive;
        [SerializeField] private float maximumHealthMultiplierBonus;

        [Header("Movement percentage bonuses")]
        [SerializeField] private float groundMoveSpeedMultiplierBonus;
        [SerializeField] private float sprintSpeedMultiplierBonus;
        [SerializeField] private float turnSpeedMultiplierBonus;

        [Header("Combat percentage bonuses")]
        [SerializeField] private float meleeDamageMultiplierBonus;
        [SerializeField] private float attackSpeedMultiplierBonus;
        [SerializeField] private float staggerDurationMultiplierBonus;

        /// <summary>
        /// The additive is applied before the multiplier: 100 health with +20 additive and a 0.5
        /// bonus gives 120 × 1.5 = 180. The 0.01 floor keeps maximum health positive even at a
        /// -100% bonus.
        /// </summary>
        public float ApplyMaximumHealth(float value) => Mathf.Max(0.01f, ApplyPercentage(value + maximumHealthAdditive, maximumHealthMultiplierBonus));
        public float ApplyGroundMoveSpeed(float value) => Mathf.Max(0f, ApplyPercentage(value, groundMoveSpeedMultiplierBonus));
        public float ApplySprintSpeed(float value) => Mathf.Max(0f, ApplyPercentage(value, sprintSpeedMultiplierBonus));
        public float ApplyTurnSpeed(float value) => Mathf.Max(0f, ApplyPercentage(value, turnSpeedMultiplierBonus));
        public float ApplyMeleeDamage(float value) => Mathf.Max(0f, ApplyPercentage(value, meleeDamageMultiplierBonus));
        /// <summary>
        /// Attack speed shares the 0.01 floor, while the other stats may reach zero.
        /// </summary>
        public float ApplyAttackSpeed(float value) => Mathf.Max(0.01f, ApplyPercentage(value, attackSpeedMultiplierBonus));
        public float ApplyStaggerDuration(float value) => Mathf.Max(0f, ApplyPercentage(value, staggerDurationMultiplierBonus));

        /// <summary>
        /// The bonus is a fraction, not a percent, so 0.25 means ×1.25. Bonuses below -1 are
        /// clamped, so -3 gives ×0 and never a negative value.
        /// </summary>
        private static float ApplyPercentage(float value, float bonus) => value * (1f + Mathf.Max(-1f, bonus));
    }

    /// <summary>
    /// Resolves this enemy's current body without making them aware of lineage.
    ///
    /// Ordinary aliens inherit population evolution and are rebuilt when spawned,
    /// which cannot alter already-active lifecycle, animation, or emission subscribers.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(EnemyHealth))]
    public sealed class EnemyRuntimeProfile : MonoBehaviour
    {
        [Header("Base")]
        [SerializeField] private EnemyArchetypeConfig archetype;

        [Header("Alien Population Evolution")]
        [SerializeField] private bool inheritPopulationEvolution;
        [SerializeField] private AlienEvolutionDirector evolutionDirector;
        [Tooltip("Leave disabled for normal aliens: population changes affect future spawns. Enable only for an enemy designed to evolve while already alive.")]
        [SerializeField] private bool rebuildWhenPopulationChanges;

        [Header("Per-enemy Variation")]
        [Tooltip("Traits unique to this spawn, applied after population traits.")]
        [SerializeField] private AlienEvolutionTrait[] individualTraits;

        [Header("Difficulty Composition")]
        [Tooltip("Neutral by default. A future difficulty service sets these modifiers independently from alien evolution.")]
        [SerializeField] private EnemyStatModifiers difficultyModifiers;

        [Header("Runtime (read-only)")]
        [SerializeField] private EnemyRuntimeStats resolvedStats = EnemyRuntimeStats.Default;
        [SerializeField] private EnemyCapability resolvedCapabilities;
        [SerializeField] private List<string> appliedTraitIds = new List<string>();
        [SerializeField] private List<EnemyCombatActionConfig> resolvedCombatActions = new List<EnemyCombatActionConfig>();

        private EnemyHealth health;
        /// <summary>
        /// Stops the same trait asset from applying twice within one build. A trait listed both as
        /// a population trait and as an individual trait applies once, at its population position.
        /// </summary>
        private readonly HashSet<AlienEvolutionTrait> appliedTraits = new HashSet<AlienEvolutionTrait>();
        private bool hasBuiltProfile;
        /// <summary>
        /// Holds EnemyHealth's original maximum for the fallback path. It is captured before the
        /// first SetMaximumHealth call overwrites that maximum.
        /// </summary>
        private float authoredMaximumHealth;

        public event System.Action ProfileRebuilt;
        public EnemyRuntimeStats Stats => resolvedStats;
        public EnemyCapability Capabilities => resolvedCapabilities;
        public IReadOnlyList<EnemyCombatActionConfig> CombatActions => resolvedCombatActions;

        private void Awake()
        {
            health = GetComponent<EnemyHealth>();
            ResolveEvolutionDirector();
            // The rebuild runs in Awake, before OnEnable subscribes, so the profile is ready even
            // without a director.
            RebuildRuntimeProfile();
        }

        private void OnEnable()
        {
            ResolveEvolutionDirector();
            // Subscribes only when live rebuilding is enabled. OnEnable runs on each enable, and
            // the matching unsubscribe in OnDisable keeps handlers from piling up.
            if (evolutionDirector != null && rebuildWhenPopulationChanges)
            {
                evolutionDirector.PopulationTraitsChanged += RebuildRuntimeProfile;
            }
        }

        private void OnDisable()
        {
            if (evolutionDirector != null)
            {
                // Removes the handler unconditionally; removing a handler that was never added
                // leaves a C# event unchanged.
                evolutionDirector.PopulationTraitsChanged -= RebuildRuntimeProfile;
            }
        }

        /// <summary>
        /// Every requested bit must be present, so asking for Melee | Aim fails if only Melee is
        /// set. A value of zero always returns true.
        /// </summary>
        public bool HasCapability(EnemyCapability capability) => (resolvedCapabilities & capability) == capability;

        public void RebuildRuntimeProfile()
        {
            /*
             * Rebuild order:
             * 1. Authored archetype body.
             * 2. Population traits, supplied by a director.
             * 3. Per-enemy traits.
             * 4. Runtime difficulty modifiers.
             *
             * Geometry, particles, timers, subscriptions, and animation are not altered.
             * Health's maximum is changed directly.
             */
            resolvedStats = archetype != null ? archetype.BaseStats : BuildFallbackStats();
            // Without an archetype, the enemy gets fallback stats and the Locomotion, Melee and
            // Aim capabilities.
            resolvedCapabilities = archetype != null ? archetype.BaseCapabilities : EnemyCapability.Locomotion | EnemyCapability.Melee | EnemyCapability.Aim;
            // Clearing first makes each rebuild start from the base body, so trait ids and combat
            // actions never accumulate across rebuilds.
            appliedTraits.Clear();
            appliedTraitIds.Clear();
            resolvedCombatActions.Clear();

            if (archetype != null && archetype.BaseCombatLoadout != null) AddCombatActions(archetype.BaseCombatLoadout.Actions);
            if (inheritPopulationEvolution && evolutionDirector != null) ApplyTraits(evolutionDirector.ActivePopulationTraits);
            ApplyTraits(individualTraits);

            resolvedStats = resolvedStats.Apply(difficultyModifiers);
            resolvedStats = resolvedStats.Sanitized();

            // firstBuild is true only on this component's first rebuild and is passed to
            // SetMaximumHealth. ProfileRebuilt fires after health has been updated.
            bool firstBuild = !hasBuiltProfile;
            hasBuiltProfile = true;
            if (health != null) health.SetMaximumHealth(resolvedStats.MaximumHealth, firstBuild);
            ProfileRebuilt?.Invoke();
        }

        /// <summary>The future difficulty service must use this path.</summary>
        public void SetDifficultyModifiers(EnemyStatModifiers modifiers)
        {
            // Triggers a full rebuild, so the new modifiers replace the old ones rather than
            // stacking on them.
            difficultyModifiers = modifiers;
            RebuildRuntimeProfile();
        }

        private void ApplyTraits(IEnumerable<AlienEvolutionTrait> traits)
        {
            if (traits == null) return;
            foreach (AlienEvolutionTrait trait in traits)
            {
                // Skips null traits, duplicates, and traits whose CanApply rejects the
                // capabilities built so far. Because Apply can change capabilities by ref, an
                // earlier trait can decide whether a later one qualifies.
                if (trait == null || appliedTraits.Contains(trait) || !trait.CanApply(resolvedCapabilities)) continue;
                trait.Apply(ref resolvedStats, ref resolvedCapabilities);
                appliedTraits.Add(trait);
                appliedTraitIds.Add(trait.StableId);
                // A trait's granted combat actions are added only when the trait itself applied.
                AddCombatActions(trait.GrantedCombatActions);
            }
        }

        private void AddCombatActions(IEnumerable<EnemyCombatActionConfig> actions)
        {
            if (actions == null) return;
            foreach (EnemyCombatActionConfig action in actions)
            {
                // Keeps first-seen order and drops repeats, so an action granted by both the
                // loadout and a trait appears once.
                if (action != null && !resolvedCombatActions.Contains(action)) resolvedCombatActions.Add(action);
            }
        }

        private EnemyRuntimeStats BuildFallbackStats()
        {
            EnemyRuntimeStats defaults = EnemyRuntimeStats.Default;
            // Captured once, while authoredMaximumHealth is still unset. Later fallback rebuilds
            // reuse it instead of the maximum that SetMaximumHealth already replaced, so the same
            // bonuses are not applied on top of an earlier result.
            if (health != null && authoredMaximumHealth <= 0f) authoredMaximumHealth = health.MaxHealth;
            return new EnemyRuntimeStats(
                health != null ? authoredMaximumHealth : defaults.MaximumHealth,
                defaults.GroundMoveSpeed,
                defaults.SprintSpeed,
                defaults.TurnSpeed,
                defaults.MeleeDamageMultiplier,
                defaults.AttackSpeedMultiplier,
                defaults.StaggerDurationMultiplier);
        }

        private void ResolveEvolutionDirector()
        {
            // Searches only when evolution is inherited and no director is assigned.
            // FindAnyObjectByType returns null when no director exists, and every use of the field
            // checks for null.
            if (!inheritPopulationEvolution || evolutionDirector != null) return;

            // Development/test fallback. Production should inject the director through bootstrap.
            evolutionDirector = FindAnyObjectByType<AlienEvolutionDirector>();
        }
    }
}
