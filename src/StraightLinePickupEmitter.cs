/*
 * Spawns a projectile prefab from a launch point and sends it toward a target, either along a
 * curved path when the config asks for it or straight at LaunchSpeed. TryEmit picks the origin and
 * facing, instantiates, launches and spins the Rigidbody, and arms any VelocityImpactDamageSource
 * with a resolved owner. It also schedules destruction after the config's Lifetime. A prefab
 * without a Rigidbody is still spawned and timed out, with a warning logged once per emitter.
 */
using UnityEngine;

namespace Sytatia
{
    public sealed class StraightLinePickupEmitter : MonoBehaviour
    {
        [Header("Launch References")]
        [Tooltip("Optional launch origin. Uses this transform when unassigned.")]
        [SerializeField] private Transform spawnPoint;

        [Tooltip("Optional actor credited with each throw. When empty, the state-machine actor or nearest parent CombatAimTarget is used.")]
        [SerializeField] private GameObject instigator;

        private bool missingRigidbodyReported;

        /// <summary>
        /// Returns false only when config or its prefab is null, and true otherwise, even if the
        /// prefab has no Rigidbody.
        /// </summary>
        public bool TryEmit(EnemyProjectileThrowConfig config, Transform target, GameObject requestedInstigator = null)
        {
            if (config == null || config.ProjectilePrefab == null)
            {
                return false;
            }

            Transform origin = spawnPoint != null ? spawnPoint : transform;
            Vector3 launchDirection = GetLaunchDirection(origin, target);
            Quaternion rotation = launchDirection.sqrMagnitude > Mathf.Epsilon
                ? Quaternion.LookRotation(launchDirection, origin.up)
                : origin.rotation;

            GameObject projectile = Instantiate(config.ProjectilePrefab, origin.position, rotation);
            if (projectile.TryGetComponent(out Rigidbody body))
            {
                LaunchBody(body, target, launchDirection, config);
                RigidbodySpinUtility.ApplyMassWeightedRandomSpin(
                    body,
                    config.MinimumLaunchSpin,
                    config.MaximumLaunchSpin);

                VelocityImpactDamageSource impactSource = projectile.GetComponent<VelocityImpactDamageSource>();
                GameObject owner = ResolveInstigator(requestedInstigator);
                if (impactSource != null && owner != null)
                {
                    impactSource.Arm(owner);
                }
            }
            else if (!missingRigidbodyReported)
            {
                missingRigidbodyReported = true;
                Debug.LogWarning(
                    $"[{nameof(StraightLinePickupEmitter)}] Projectile prefab '{config.ProjectilePrefab.name}' has no Rigidbody on its root.",
                    this);
            }

            // The lifetime applies whether or not the projectile was launched.
            Destroy(projectile, config.Lifetime);
            return true;
        }

        private static void LaunchBody(
            Rigidbody body,
            Transform target,
            Vector3 launchDirection,
            EnemyProjectileThrowConfig config)
        {
            if (target != null && config.UseCurvedFlight)
            {
                Vector3 targetPoint = target.position;
                // Arc height grows with distance and is clamped, with the upper bound lifted to
                // MinimumArcHeight so a smaller MaximumArcHeight can't invert the range. Example:
                // 10 m at 0.2 per meter, min 1, max 3 gives 2.
                float arcHeight = Mathf.Clamp(
                    Vector3.Distance(body.worldCenterOfMass, targetPoint) * config.ArcHeightPerMeter,
                    config.MinimumArcHeight,
                    Mathf.Max(config.MinimumArcHeight, config.MaximumArcHeight));
                // If the curved launch reports failure, execution falls through to the straight
                // velocity below.
                if (CurvedRigidbodyFlight.Launch(
                        body,
                        targetPoint,
                        config.LaunchSpeed,
                        arcHeight,
                        false,
                        true))
                {
                    return;
                }
            }

            body.linearVelocity = launchDirection * config.LaunchSpeed;
        }

        private static Vector3 GetLaunchDirection(Transform origin, Transform target)
        {
            if (target != null)
            {
                Vector3 toTarget = target.position - origin.position;
                // A target sitting on the origin gives no direction, so the origin's forward is
                // used instead, or world forward if that is zero too.
                if (toTarget.sqrMagnitude > Mathf.Epsilon)
                {
                    return toTarget.normalized;
                }
            }

            return origin.forward.sqrMagnitude > Mathf.Epsilon
                ? origin.forward.normalized
                : Vector3.forward;
        }

        /// <summary>
        /// Priority is the serialized instigator, then the caller's, then the nearest
        /// CombatAimTarget in the parents, and finally this emitter's own GameObject, so the result
        /// is never null.
        /// </summary>
        private GameObject ResolveInstigator(GameObject requestedInstigator)
        {
            if (instigator != null)
            {
                return instigator;
            }

            if (requestedInstigator != null)
            {
                return requestedInstigator;
            }

            CombatAimTarget nearestTarget = GetComponentInParent<CombatAimTarget>();
            return nearestTarget != null ? nearestTarget.gameObject : gameObject;
        }

        /// <summary>
        /// This editor gizmo shows the origin's forward as a 2-unit cyan ray, not the direction to
        /// the target.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Transform origin = spawnPoint != null ? spawnPoint : transform;
            Gizmos.color = Color.cyan;
            Gizmos.DrawRay(origin.position, origin.forward * 2f);
        }
    }
}
