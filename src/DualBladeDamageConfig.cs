/*
 * Stores authored damage for each attack strength and returns the value matching a given strength.
 */
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Authored light and heavy attack damage values.
    /// </summary>
    [CreateAssetMenu(fileName = "DualBlade Damage Config", menuName = "DualBlade/Damage Config", order = 1)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaDamageConfig")]
    public class DualBladeDamageConfig : ScriptableObject
    {
        [Header("Attack Damage")]
        [Min(0f)] public float lightAttackDamage = 20f;
        [Min(0f)] public float heavyAttackDamage = 40f;

        /// <summary>
        /// Every strength other than Heavy gets the light damage. Values are returned as authored.
        /// </summary>
        public float GetDamage(DualBladeAttackStrength attackStrength)
        {
            return attackStrength == DualBladeAttackStrength.Heavy
                ? heavyAttackDamage
                : lightAttackDamage;
        }
    }
}
