/*
 * Routes one hit through defense, presentation, impulse and damage, in that order. An IHitDefense
 * on the collider or its parents may replace the hit or cancel it. A parry first notifies a parry
 * receiver found from the hit's source, or failing that from its instigator. A hit that is not
 * cancelled plays a surface impact when the singleton exists, applies the impulse, then applies
 * damage. The result is true only when an IDamageable received the hit.
 */
using UnityEngine;

namespace Sytatia
{
    public static class HitResolver
    {
        public static bool ResolveHit(
            Collider hitCollider,
            DamageInfo damage,
            bool playImpactAudio = true,
            bool playSurfaceImpact = true)
        {
            return ResolveHit(hitCollider, damage, out _, playImpactAudio, playSurfaceImpact);
        }

        public static bool ResolveHit(
            Collider hitCollider,
            DamageInfo damage,
            out HitDefenseResult defenseResult,
            bool playImpactAudio = true,
            bool playSurfaceImpact = true)
        {
            // The out value starts as a pass, so callers get a usable result even for a null
            // collider or a target with no defense.
            defenseResult = HitDefenseResult.Pass(damage);
            if (hitCollider == null)
                return false;

            IHitDefense defense = hitCollider.GetComponentInParent<IHitDefense>();
            if (defense != null)
            {
                defenseResult = defense.EvaluateHit(hitCollider, damage);
                if (defenseResult.Outcome == HitDefenseOutcome.Parried)
                    NotifyParriedAttackSource(damage, hitCollider);
                if (defenseResult.CancelsHit)
                    return false;

                // From here on, a blocked hit's reduced values replace the original for effects,
                // impulse and damage.
                damage = defenseResult.ResolvedHit;
            }

            if (playSurfaceImpact)
            {
                SurfaceImpactSystem.Instance?.PlayImpact(
                    hitCollider,
                    damage,
                    playImpactAudio);
            }

            ImpactResolver.TryApplyImpact(hitCollider, damage);
            return DamageResolver.TryApplyDamage(hitCollider, damage);
        }

        private static void NotifyParriedAttackSource(
            DamageInfo parriedHit,
            Collider defenderCollider)
        {
            IParryReactionReceiver receiver =
                FindParryReactionReceiver(parriedHit.Source);
            if (receiver == null)
                receiver = FindParryReactionReceiver(parriedHit.Instigator);

            receiver?.OnAttackParried(parriedHit, defenderCollider);
        }

        private static IParryReactionReceiver FindParryReactionReceiver(
            GameObject candidate)
        {
            return candidate != null
                ? candidate.GetComponentInParent<IParryReactionReceiver>()
                : null;
        }
    }
}
