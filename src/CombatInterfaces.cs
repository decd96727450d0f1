/*
 * Declares combat contracts for checking whether a hit on a collider is passed, blocked, parried
 * or guard-broken, for taking damage and impacts, and for reacting when a hit is parried.
 */
using UnityEngine;

namespace Sytatia
{
    public enum HitDefenseOutcome
    {
        Passed,
        Blocked,
        Parried,
        GuardBroken
    }

    public interface IDamageable
    {
        void ApplyDamage(DamageInfo damage);
    }

    public interface IHitDefense
    {
        HitDefenseResult EvaluateHit(Collider hitCollider, DamageInfo incomingHit);
    }

    public interface IImpactReceiver
    {
        void ReceiveImpact(DamageInfo impact);
    }

    public interface IParryReactionReceiver
    {
        void OnAttackParried(DamageInfo parriedHit, Collider defenderCollider);
    }
}
