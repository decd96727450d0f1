/*
 * Immutable description of one hit: the amount, a damage type and a separate type for
 * presentation, the contact point, normal and direction, a physical impulse, and the objects that
 * caused it. Every constructor passes into the last one. It clamps the amount to zero or more,
 * normalizes the normal and direction (a zero vector stays zero) and stores the impulse as given.
 */
using UnityEngine;

namespace Sytatia
{
    public readonly struct DamageInfo
    {
        public float Amount { get; }
        public DamageType Type { get; }
        public DamageType PresentationType { get; }
        public Vector3 Point { get; }
        public Vector3 Normal { get; }
        public Vector3 Direction { get; }
        public Vector3 Impulse { get; }
        public GameObject Source { get; }
        public GameObject Instigator { get; }

        /// <summary>
        /// The shorter overloads pass a zero impulse and reuse the damage type for presentation.
        /// </summary>
        public DamageInfo(
            float amount,
            DamageType type,
            Vector3 point,
            Vector3 normal,
            Vector3 direction,
            GameObject source,
            GameObject instigator)
            : this(amount, type, point, normal, direction, source, instigator, Vector3.zero, type)
        {
        }

        public DamageInfo(
            float amount,
            DamageType type,
            Vector3 point,
            Vector3 normal,
            Vector3 direction,
            GameObject source,
            GameObject instigator,
            Vector3 impulse)
            : this(amount, type, point, normal, direction, source, instigator, impulse, type)
        {
        }

        public DamageInfo(
            float amount,
            DamageType type,
            Vector3 point,
            Vector3 normal,
            Vector3 direction,
            GameObject source,
            GameObject instigator,
            Vector3 impulse,
            DamageType presentationType)
        {
            Amount = Mathf.Max(0f, amount);
            Type = type;
            // A presentation type of None falls back to the damage type.
            PresentationType = presentationType != DamageType.None
                ? presentationType
                : type;
            Point = point;
            Normal = normal.sqrMagnitude > 0f ? normal.normalized : Vector3.zero;
            Direction = direction.sqrMagnitude > 0f ? direction.normalized : Vector3.zero;
            Source = source;
            Instigator = instigator;
            Impulse = impulse;
        }

        /// <summary>
        /// Returns a new value. Negative multipliers count as zero, so amount 40 with multiplier
        /// 0.5 gives 20, and with -1 gives 0. The presentation type carries over unchanged.
        /// </summary>
        public DamageInfo ScaleDamageAndImpulse(float damageMultiplier, float impulseMultiplier)
        {
            return new DamageInfo(
                Amount * Mathf.Max(0f, damageMultiplier),
                Type,
                Point,
                Normal,
                Direction,
                Source,
                Instigator,
                Impulse * Mathf.Max(0f, impulseMultiplier),
                PresentationType);
        }
    }
}
