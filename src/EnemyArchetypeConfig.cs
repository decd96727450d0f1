/*
 * Asset holding an enemy family's starting stats, capability flags and combat loadout, before
 * evolution traits or per-spawn changes are applied.
 */
using UnityEngine;

namespace Sytatia
{
    [CreateAssetMenu(
        fileName = "Enemy Archetype",
        menuName = "Enemies/Evolution/Enemy Archetype")]
    public sealed class EnemyArchetypeConfig : ScriptableObject
    {
        [Tooltip("Stable identifier used by future save and spawn systems.")]
        [SerializeField] private string stableId;
        [SerializeField] private EnemyRuntimeStats baseStats = EnemyRuntimeStats.Default;
        [SerializeField] private EnemyCapability baseCapabilities =
            EnemyCapability.GroundMovement | EnemyCapability.MeleeAttack;
        [Tooltip("Combat actions this enemy family knows before evolution or per-spawn overrides.")]
        [SerializeField] private EnemyCombatLoadout baseCombatLoadout;

        public string StableId => stableId;
        /// <summary>
        /// Returns a sanitized copy on every read, so values that bypassed OnValidate still come
        /// out within EnemyRuntimeStats' floors.
        /// </summary>
        public EnemyRuntimeStats BaseStats => baseStats.Sanitized();
        public EnemyCapability BaseCapabilities => baseCapabilities;
        public EnemyCombatLoadout BaseCombatLoadout => baseCombatLoadout;

        private void OnValidate()
        {
            baseStats = baseStats.Sanitized();
        }
    }
}
