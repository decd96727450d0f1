/*
 * Keeps a per-population memory of combat observations and a list of traits, and defines traits
 * that check and change an enemy's capabilities and stats. AlienCombatKnowledge stores one
 * clamped, decaying strength per AlienCombatObservationType. AlienEvolutionDirector feeds that
 * store through RecordObservation with its own ceiling, and publishes the trait list new aliens
 * inherit, raising PopulationTraitsChanged on each replacement. AlienEvolutionTrait is an asset:
 * CanApply tests capability flags, and Apply folds its stat modifiers and capability changes into
 * values the caller passes by ref.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    [Serializable]
    public sealed class AlienCombatKnowledge
    {
        /// <summary>
        /// Holds one slot per enum value, indexed by the value's integer cast. The length is
        /// rechecked before every access because a deserialized array may not match the enum's
        /// current count.
        /// </summary>
        [SerializeField] private float[] observationStrengths;

        /// <summary>
        /// Adds a non-negative strength and clamps the total to the range 0 to maximumStrength.
        /// With 95 stored, strength 10 and maximum 100, the slot becomes 100. A negative strength
        /// adds nothing, and a negative maximum is treated as 0.
        /// </summary>
        public void Record(AlienCombatObservationType observation, float strength, float maximumStrength)
        {
            EnsureCapacity();
            int index = (int)observation;
            observationStrengths[index] = Mathf.Clamp(
                observationStrengths[index] + Mathf.Max(0f, strength),
                0f,
                Mathf.Max(0f, maximumStrength));
        }

        public float Get(AlienCombatObservationType observation)
        {
            EnsureCapacity();
            return observationStrengths[(int)observation];
        }

        /// <summary>
        /// Lowers every slot by the same non-negative amount and floors at zero, so 3 minus 5
        /// leaves 0 rather than -2.
        /// </summary>
        public void Decay(float amount)
        {
            EnsureCapacity();
            amount = Mathf.Max(0f, amount);

            for (int index = 0; index < observationStrengths.Length; index++)
            {
                observationStrengths[index] = Mathf.Max(0f, observationStrengths[index] - amount);
            }
        }

        /// <summary>
        /// Resizes to the enum's count and keeps the leading values. If the stored array is longer,
        /// the extra values are dropped; if it is shorter, the new slots start at 0.
        /// </summary>
        private void EnsureCapacity()
        {
            int count = Enum.GetValues(typeof(AlienCombatObservationType)).Length;

            if (observationStrengths != null && observationStrengths.Length == count)
            {
                return;
            }

            var sized = new float[count];

            if (observationStrengths != null)
            {
                Array.Copy(
                    observationStrengths,
                    sized,
                    Mathf.Min(observationStrengths.Length, sized.Length));
            }

            observationStrengths = sized;
        }
    }

    [DisallowMultipleComponent]
    public sealed class AlienEvolutionDirector : MonoBehaviour
    {
        [SerializeField] private AlienCombatKnowledge knowledge = new AlienCombatKnowledge();

        [Tooltip("Traits currently inherited by new aliens in this population.")]
        [SerializeField] private List<AlienEvolutionTrait> activePopulationTraits = new List<AlienEvolutionTrait>();
        /// <summary>
        /// This ceiling is handed to each Record call, and OnValidate keeps it non-negative.
        /// </summary>
        [SerializeField, Min(0f)] private float maximumObservationStrength = 100f;

        public event Action PopulationTraitsChanged;

        public AlienCombatKnowledge Knowledge => knowledge;
        public IReadOnlyList<AlienEvolutionTrait> ActivePopulationTraits => activePopulationTraits;

        public void RecordObservation(
            AlienCombatObservationType observation,
            float strength = 1f)
        {
            knowledge.Record(observation, strength, maximumObservationStrength);
        }

        /// <summary>
        /// Replaces the whole list, skipping nulls and repeated traits; a null sequence leaves the
        /// list empty. PopulationTraitsChanged fires in every case, even when nothing differs.
        /// </summary>
        public void SetActivePopulationTraits(IEnumerable<AlienEvolutionTrait> traits)
        {
            activePopulationTraits.Clear();

            if (traits != null)
            {
                foreach (AlienEvolutionTrait trait in traits)
                {
                    if (trait != null && !activePopulationTraits.Contains(trait))
                    {
                        activePopulationTraits.Add(trait);
                    }
                }
            }

            PopulationTraitsChanged?.Invoke();
        }

        private void OnValidate()
        {
            maximumObservationStrength = Mathf.Max(0f, maximumObservationStrength);
        }
    }

    [CreateAssetMenu(
        fileName = "Alien Evolution Trait",
        menuName = "Enemies/Evolution/Alien Trait",
        order = 1)]
    public sealed class AlienEvolutionTrait : ScriptableObject
    {
        [Tooltip("Stable identifier saved instead of a direct asset reference.")]
        [SerializeField] private string stableId;
        [TextArea]
        [SerializeField] private string designerDescription;

        [Header("Eligibility")]
        [Tooltip("Capabilities that must already exist before this trait can be applied.")]
        [SerializeField] private EnemyCapability requiredCapabilities;
        [Tooltip("If any of these capabilities exist, the trait is incompatible.")]
        [SerializeField] private EnemyCapability incompatibleCapabilities;
        [Tooltip("Budget cost used by the future evolution selector.")]
        [SerializeField, Min(0)] private int evolutionCost = 1;

        [Header("Effects")]
        [SerializeField] private EnemyStatModifiers statModifiers;
        [SerializeField] private EnemyCapability grantedCapabilities;
        [SerializeField] private EnemyCapability removedCapabilities;
        [Tooltip("Actions learned when this trait is applied. Their own capability requirements must also be " +
            "satisfied before selection.")]
        [SerializeField] private EnemyCombatActionConfig[] grantedCombatActions;

        public string StableId => stableId;
        public int EvolutionCost => evolutionCost;
        public EnemyCombatActionConfig[] GrantedCombatActions => grantedCombatActions;

        /// <summary>
        /// Every required flag must be present and no incompatible flag may be. With required A|B
        /// and current A, the trait fails. A zero requirement mask always passes, and a zero
        /// incompatible mask never blocks.
        /// </summary>
        public bool CanApply(EnemyCapability currentCapabilities)
        {
            bool hasRequirements =
                (currentCapabilities & requiredCapabilities) == requiredCapabilities;
            bool hasIncompatibility =
                (currentCapabilities & incompatibleCapabilities) != 0;

            return hasRequirements && !hasIncompatibility;
        }

        /// <summary>
        /// Grants are applied before removals, so a flag listed in both ends up removed. Stats go
        /// through EnemyRuntimeStats.Apply, which re-floors them.
        /// </summary>
        public void Apply(
            ref EnemyRuntimeStats stats,
            ref EnemyCapability capabilities)
        {
            stats = stats.Apply(statModifiers);
            capabilities = capabilities | grantedCapabilities;
            capabilities = capabilities & ~removedCapabilities;
        }

        private void OnValidate()
        {
            evolutionCost = Mathf.Max(0, evolutionCost);
        }
    }
}
