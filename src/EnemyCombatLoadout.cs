/*
 * Holds the ordered action assets an enemy may choose from and exposes the serialized array
 * read-only for the selector to scan.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Prototype action list.
    /// </summary>
    [CreateAssetMenu(fileName = "Enemy Combat Loadout", menuName = "Enemies/Combat/Combat Loadout")]
    public sealed class EnemyCombatLoadout : ScriptableObject
    {
        [SerializeField] private EnemyCombatActionConfig[] actions;

        public IReadOnlyList<EnemyCombatActionConfig> Actions => actions;
    }
}
