/*
 * Computes the knockback impulse of a dual blade hit from authored light and heavy magnitudes.
 * GetImpulse adds a horizontal push away from the attacker to a push along the slash direction,
 * taken relative to the attacker's flattened right. Attack strength chooses both magnitudes.
 */
using UnityEngine;

namespace Sytatia
{
    [CreateAssetMenu(fileName = "DualBlade Impact Config", menuName = "DualBlade/Impact Config", order = 2)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaImpactConfig")]
    public sealed class DualBladeImpactConfig : ScriptableObject
    {
        [Header("Light Attack Impulse")]
        [Min(0f)] public float lightAwayImpulse = 4f;
        [Min(0f)] public float lightDirectionalImpulse = 3f;

        [Header("Heavy Attack Impulse")]
        [Min(0f)] public float heavyAwayImpulse = 8f;
        [Min(0f)] public float heavyDirectionalImpulse = 6f;

        public Vector3 GetImpulse(
            DualBladeAttackStrength attackStrength,
            DualBladeSlashDirection slashDirection,
            Transform attacker,
            Vector3 hitPoint)
        {
            // No attacker means no impulse at all.
            if (attacker == null)
                return Vector3.zero;

            bool isHeavy = attackStrength == DualBladeAttackStrength.Heavy;
            float awayMagnitude = isHeavy
                ? heavyAwayImpulse
                : lightAwayImpulse;
            float directionalMagnitude = isHeavy
                ? heavyDirectionalImpulse
                : lightDirectionalImpulse;

            // This is the horizontal push from attacker to hit point. If the hit is straight above
            // or below, the attacker's flattened forward is used, and if that is vertical too,
            // world forward.
            Vector3 awayFromAttacker = Vector3.ProjectOnPlane(hitPoint - attacker.position, Vector3.up);
            if (awayFromAttacker.sqrMagnitude <= Mathf.Epsilon)
                awayFromAttacker = Vector3.ProjectOnPlane(attacker.forward, Vector3.up);

            awayFromAttacker = awayFromAttacker.sqrMagnitude > Mathf.Epsilon
                ? awayFromAttacker.normalized
                : Vector3.forward;

            Vector3 attackerRight = Vector3.ProjectOnPlane(attacker.right, Vector3.up);
            attackerRight = attackerRight.sqrMagnitude > Mathf.Epsilon
                ? attackerRight.normalized
                : Vector3.right;

            // Example: a light Right slash, with the attacker at the origin facing +Z and the hit
            // at (0, 1, 2). Away is (0, 0, 1) and right is (1, 0, 0), so the result is 4·(0,0,1) +
            // 3·(1,0,0) = (3, 0, 4).
            Vector3 direction = GetDirectionalVector(slashDirection, attackerRight);
            return (awayFromAttacker * awayMagnitude) + (direction * directionalMagnitude);
        }

        private static Vector3 GetDirectionalVector(
            DualBladeSlashDirection slashDirection,
            Vector3 attackerRight)
        {
            // Diagonals mix the horizontal side with world up or down at equal weight and
            // normalize to unit length. Down ignores the attacker's side, and any unlisted
            // direction adds no directional push.
            switch (slashDirection)
            {
                case DualBladeSlashDirection.Left:
                    return -attackerRight;
                case DualBladeSlashDirection.Right:
                    return attackerRight;
                case DualBladeSlashDirection.UpLeft:
                    return (-attackerRight + Vector3.up).normalized;
                case DualBladeSlashDirection.UpRight:
                    return (attackerRight + Vector3.up).normalized;
                case DualBladeSlashDirection.DownLeft:
                    return (-attackerRight + Vector3.down).normalized;
                case DualBladeSlashDirection.DownRight:
                    return (attackerRight + Vector3.down).normalized;
                case DualBladeSlashDirection.Down:
                    return Vector3.down;
                default:
                    return Vector3.zero;
            }
        }
    }
}
