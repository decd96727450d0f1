/*
 * Outcome of a defense check on an incoming hit, built only through the four factory methods. Pass
 * and GuardBreak keep the hit unchanged, with full collision impulse and no rebound. Block carries
 * a reduced hit. Parry keeps the original hit and can report that the attacker's motion is already
 * handled. Only a parry cancels the hit. The constructor clamps the collision impulse multiplier
 * to 0..1 and the rebound speed multiplier to zero or more.
 */
using UnityEngine;

namespace Sytatia
{
    public readonly struct HitDefenseResult
    {
        public HitDefenseOutcome Outcome { get; }
        public DamageInfo ResolvedHit { get; }
        /// <summary>
        /// A multiplier of 1.5 is stored as 1, so a defense can weaken the collision impulse but
        /// never strengthen it.
        /// </summary>
        public float CollisionImpulseMultiplier { get; }
        public float SourceReboundSpeedMultiplier { get; }
        public bool SourceMotionHandled { get; }
        public bool CancelsHit => Outcome == HitDefenseOutcome.Parried;

        private HitDefenseResult(
            HitDefenseOutcome outcome,
            DamageInfo resolvedHit,
            float collisionImpulseMultiplier,
            float sourceReboundSpeedMultiplier,
            bool sourceMotionHandled)
        {
            Outcome = outcome;
            ResolvedHit = resolvedHit;
            CollisionImpulseMultiplier = Mathf.Clamp01(
                collisionImpulseMultiplier);
            SourceReboundSpeedMultiplier = Mathf.Max(
                0f,
                sourceReboundSpeedMultiplier);
            SourceMotionHandled = sourceMotionHandled;
        }

        public static HitDefenseResult Pass(DamageInfo incomingHit)
        {
            return new HitDefenseResult(
                HitDefenseOutcome.Passed,
                incomingHit,
                collisionImpulseMultiplier: 1f,
                sourceReboundSpeedMultiplier: 0f,
                sourceMotionHandled: false);
        }

        public static HitDefenseResult Block(
            DamageInfo reducedHit,
            float collisionImpulseMultiplier = 1f,
            float sourceReboundSpeedMultiplier = 0f)
        {
            return new HitDefenseResult(
                HitDefenseOutcome.Blocked,
                reducedHit,
                collisionImpulseMultiplier,
                sourceReboundSpeedMultiplier,
                sourceMotionHandled: false);
        }

        public static HitDefenseResult Parry(
            DamageInfo incomingHit,
            float collisionImpulseMultiplier = 1f,
            float sourceReboundSpeedMultiplier = 0f,
            bool sourceMotionHandled = false)
        {
            return new HitDefenseResult(
                HitDefenseOutcome.Parried,
                incomingHit,
                collisionImpulseMultiplier,
                sourceReboundSpeedMultiplier,
                sourceMotionHandled);
        }

        public static HitDefenseResult GuardBreak(DamageInfo incomingHit)
        {
            return new HitDefenseResult(
                HitDefenseOutcome.GuardBroken,
                incomingHit,
                collisionImpulseMultiplier: 1f,
                sourceReboundSpeedMultiplier: 0f,
                sourceMotionHandled: false);
        }
    }
}
