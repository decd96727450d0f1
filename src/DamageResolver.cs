/*
 * Forwards a hit to the first IDamageable on the collider or its parents and returns true when one
 * was found, whatever that receiver then does with the damage.
 */
using UnityEngine;

namespace Sytatia
{
    public static class DamageResolver
    {
        public static bool TryApplyDamage(Collider hitCollider, DamageInfo damage)
        {
            if (hitCollider == null) return false;

            var damageable = hitCollider.GetComponentInParent<IDamageable>();
            if (damageable == null) return false;

            damageable.ApplyDamage(damage);
            return true;
        }
    }
}
