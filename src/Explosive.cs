/*
 * Adds a fuse and a blast to a Breakable: qualifying hits prime it, a coroutine waits fuseDuration
 * and then breaks it, and every break runs ExplosionResolver.Explode. State goes from Idle to
 * Primed to Exploded, and priming only starts from Idle. primingCause is kept so the delayed break
 * reports the hit that lit the fuse. OnBreak stops the countdown and removes the fuse effect, so a
 * break during the wait explodes once.
 */
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Breakable object that emits an immediate radial explosion when it breaks.
    /// </summary>
    [DisallowMultipleComponent]
    public class Explosive : Breakable
    {
        [Header("Explosion")]
        [SerializeField] private ExplosionConfig explosionConfig;
        [Tooltip("Optional position used as the explosion center. Uses this object's position when unassigned.")]
        [SerializeField] private Transform explosionOrigin;

        [Header("Primed Fuse")]
        [Tooltip("Seconds a primed explosive burns before it explodes automatically.")]
        [SerializeField, Min(0f)] private float fuseDuration = 2f;
        [Tooltip("Optional fire effect spawned while the explosive is primed.")]
        [SerializeField] private GameObject fuseVfxPrefab;
        [Tooltip("Optional fire-effect attachment point. Uses this object's transform when unassigned.")]
        [SerializeField] private Transform fuseVfxOrigin;

        private DamageInfo primingCause;
        private Coroutine fuseRoutine;
        private GameObject activeFuseVfx;

        public ExplosiveState State { get; private set; }

        public override void ApplyDamage(DamageInfo damage)
        {
            if (IsBroken) return;

            // An Explosion hit lights the fuse directly, without spending health.
            if (State == ExplosiveState.Idle && (damage.Type & DamageType.Explosion) != 0)
            {
                Prime(damage);
                return;
            }

            // A hit that spends health and leaves no more than another such hit's worth lights the fuse.
            float healthBefore = CurrentHealth;
            base.ApplyDamage(damage);
            // While primed, damage still spends health through the base call and can break the
            // object before the fuse ends.
            if (IsBroken || State != ExplosiveState.Idle) return;

            bool healthWasSpent = CurrentHealth < healthBefore;
            // With 15 health, a 10-point hit leaves 5, which is at most 10, so it primes; a
            // 3-point hit leaves 12 and does not.
            bool damageCanReachZero = CurrentHealth <= damage.Amount;
            if (healthWasSpent && damageCanReachZero)
                Prime(damage);
        }

        private void Prime(DamageInfo cause)
        {
            if (IsBroken || State != ExplosiveState.Idle) return;

            State = ExplosiveState.Primed;
            primingCause = cause;
            SpawnFuseVfx();

            // A zero fuse explodes within the same call, with no coroutine started.
            if (fuseDuration <= 0f)
            {
                Break(primingCause);
                return;
            }

            fuseRoutine = StartCoroutine(FuseCountdown());
        }

        private System.Collections.IEnumerator FuseCountdown()
        {
            yield return new WaitForSeconds(fuseDuration);
            fuseRoutine = null;
            if (!IsBroken) Break(primingCause);
        }

        private void SpawnFuseVfx()
        {
            if (fuseVfxPrefab == null) return;

            Transform attachment = fuseVfxOrigin != null ? fuseVfxOrigin : transform;
            // Parented to the attachment so the flame follows the object as it moves.
            activeFuseVfx = Instantiate(fuseVfxPrefab, attachment.position, attachment.rotation, attachment);
        }

        protected override void OnBreak(DamageInfo cause)
        {
            // Runs for every break path, including Destruct or a break that was never primed, so
            // the blast does not depend on the fuse.
            State = ExplosiveState.Exploded;
            if (fuseRoutine != null)
            {
                StopCoroutine(fuseRoutine);
                fuseRoutine = null;
            }
            if (activeFuseVfx != null)
            {
                Destroy(activeFuseVfx);
                activeFuseVfx = null;
            }
            Vector3 center = explosionOrigin != null ? explosionOrigin.position : transform.position;
            // Passes the instigator of the breaking hit so the blast is credited to whoever caused
            // it.
            ExplosionResolver.Explode(center, explosionConfig, gameObject, cause.Instigator);
        }

        private void OnDrawGizmosSelected()
        {
            if (explosionConfig == null) return;
            Vector3 center = explosionOrigin != null ? explosionOrigin.position : transform.position;
            var previousColor = Gizmos.color;
            Gizmos.color = new Color(1f, 0.35f, 0f, 0.8f);
            Gizmos.DrawWireSphere(center, explosionConfig.Radius);
            Gizmos.color = previousColor;
        }

        private void OnValidate()
        {
            fuseDuration = Mathf.Max(0f, fuseDuration);
        }
    }
}
