/*
 * Combat action asset for a thrown projectile. It sets which Rigidbody prefab to launch, how fast
 * and for how long, whether the projectile follows a curved path with authored arc heights, and
 * how much random spin it gets. It reports itself as a Throw action and requires ThrowAttack
 * implicitly.
 */
using UnityEngine;

namespace Sytatia
{
    [CreateAssetMenu(
        fileName = "Enemy Projectile Throw Config",
        menuName = "Enemies/Combat/Projectile Throw Config",
        order = 1)]
    public sealed class EnemyProjectileThrowConfig : EnemyCombatActionConfig
    {
        [Header("Projectile")]
        [Tooltip("Rigidbody prefab launched by this action.")]
        [SerializeField] private GameObject projectilePrefab;
        [SerializeField, Min(0f)] private float launchSpeed = 12f;
        [SerializeField, Min(0.1f)] private float lifetime = 5f;

        [Header("Curved Flight")]
        [Tooltip("Launch toward the target using CurvedRigidbodyFlight. Disable for a direct straight-line shot.")]
        [SerializeField] private bool useCurvedFlight = true;
        [SerializeField, Min(0f)] private float arcHeightPerMeter = 0.12f;
        [SerializeField, Min(0f)] private float minimumArcHeight = 0.4f;
        [SerializeField, Min(0f)] private float maximumArcHeight = 2.5f;

        [Header("Launch Spin")]
        [Tooltip("Minimum random angular speed in radians per second. Heavier objects receive proportionally less spin.")]
        [SerializeField, Min(0f)] private float minimumLaunchSpin = 1f;
        [Tooltip("Maximum random angular speed in radians per second. Heavier objects receive proportionally less spin.")]
        [SerializeField, Min(0f)] private float maximumLaunchSpin = 4f;

        /// <summary>
        /// The category and implicit requirement are fixed by this type rather than authored per
        /// asset.
        /// </summary>
        public override EnemyCombatActionCategory Category => EnemyCombatActionCategory.Throw;

        protected override EnemyCapability ImplicitRequiredCapabilities => EnemyCapability.ThrowAttack;

        public GameObject ProjectilePrefab => projectilePrefab;
        public float LaunchSpeed => launchSpeed;
        public float Lifetime => lifetime;
        public bool UseCurvedFlight => useCurvedFlight;
        public float ArcHeightPerMeter => arcHeightPerMeter;
        public float MinimumArcHeight => minimumArcHeight;
        public float MaximumArcHeight => maximumArcHeight;
        public float MinimumLaunchSpin => minimumLaunchSpin;
        public float MaximumLaunchSpin => maximumLaunchSpin;

        /// <summary>
        /// Re-applies the inspector floors after the base class validates, then raises each maximum
        /// to at least its minimum. A minimum arc height of 1 with a maximum of 0.5 leaves both at
        /// 1. Minimums are floored first, so each pair check uses the corrected value.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            launchSpeed = Mathf.Max(0f, launchSpeed);
            lifetime = Mathf.Max(0.1f, lifetime);
            arcHeightPerMeter = Mathf.Max(0f, arcHeightPerMeter);
            minimumArcHeight = Mathf.Max(0f, minimumArcHeight);
            maximumArcHeight = Mathf.Max(minimumArcHeight, maximumArcHeight);
            minimumLaunchSpin = Mathf.Max(0f, minimumLaunchSpin);
            maximumLaunchSpin = Mathf.Max(minimumLaunchSpin, maximumLaunchSpin);
        }
    }
}
