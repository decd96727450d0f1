/*
 * An asset for a Melee-category combat action that requires the MeleeAttack capability. It holds
 * the attack's damage and damage types, fallback phase timings and the stagger applied when the
 * attack is perfectly parried. It also defines a capsule hit volume with a layer mask and a cap on
 * targets. Every value is exposed as a read-only property, and OnValidate reapplies the minimums
 * declared on the fields.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Sytatia
{
    /// <summary>
    /// Concrete enemy melee attack.
    /// </summary>
    [CreateAssetMenu(fileName = "Enemy Melee Attack Config", menuName = "Enemies/Combat/Melee Attack Config", order = 0)]
    public sealed class EnemyMeleeAttackConfig : EnemyCombatActionConfig
    {
        [Header("Damage")]
        [SerializeField, Min(0f)] private float baseDamage = 10f;
        [Tooltip("Gameplay categories carried by this attack, such as Impact for a punch or Slash for a claw or blade.")]
        [SerializeField] private DamageType damageType = DamageType.Impact;
        [Tooltip("Category used for surface audio and VFX. None falls back to Damage Type.")]
        [SerializeField] private DamageType presentationType = DamageType.Impact;
        [Tooltip("Impulse magnitude directed from the attack source toward the target.")]
        [SerializeField, Min(0f)] private float impactForce = 2f;

        /// <summary>
        /// Both FormerlySerializedAs attributes below let assets that stored these values under the
        /// listed names still load them; removing one would leave such assets at the field default.
        /// </summary>
        [Header("Fallback Timing")]
        [Tooltip("Used by automatic timing. Animation events can open the same combat phases instead.")]
        [FormerlySerializedAs("windupDuration")]
        [SerializeField, Min(0f)] private float startupDuration = 0.4f;
        /// <summary>
        /// The damage window keeps a 0.01-second floor, while the other durations in this group may
        /// be zero.
        /// </summary>
        [Tooltip("Used by automatic timing. Animation events can define the exact hit window instead.")]
        [FormerlySerializedAs("activeDuration")]
        [SerializeField, Min(0.01f)] private float damageWindowDuration = 0.15f;
        [Tooltip("Used by automatic timing. An animation event can finish recovery instead.")]
        [SerializeField, Min(0f)] private float recoveryDuration = 0.6f;
        [Tooltip("How long the attacker remains unable to act after this attack is perfectly parried.")]
        [SerializeField, Min(0f)] private float parriedStaggerDuration = 0.8f;

        [Header("Hit Volume")]
        [Tooltip("Forward distance covered by the basic capsule hit volume. Animation-driven traces can replace only the detector later.")]
        [SerializeField, Min(0f)] private float reach = 1.5f;
        [Tooltip("Radius of the basic capsule hit volume.")]
        [SerializeField, Min(0.01f)] private float radius = 0.35f;
        [Tooltip("Layers this attack is allowed to query for targets.")]
        [SerializeField] private LayerMask targetLayers = ~0;
        [Tooltip("Maximum unique actors hit by one attack. Use 1 for focused attacks and larger values for sweeping attacks.")]
        [SerializeField, Min(1)] private int maximumTargets = 1;

        public override EnemyCombatActionCategory Category => EnemyCombatActionCategory.Melee;
        protected override EnemyCapability ImplicitRequiredCapabilities => EnemyCapability.MeleeAttack;
        public float BaseDamage => baseDamage;
        public DamageType DamageType => damageType;
        /// <summary>
        /// For example, presentationType None with damageType Slash yields Slash, and any other
        /// value is returned as set.
        /// </summary>
        public DamageType PresentationType => presentationType == DamageType.None
            ? damageType : presentationType;
        public float ImpactForce => impactForce;
        public float StartupDuration => startupDuration;
        public float DamageWindowDuration => damageWindowDuration;
        public float RecoveryDuration => recoveryDuration;
        public float ParriedStaggerDuration => parriedStaggerDuration;
        public float Reach => reach;
        public float Radius => radius;
        public LayerMask TargetLayers => targetLayers;
        public int MaximumTargets => maximumTargets;

        /// <summary>
        /// Mirrors each Min attribute in code: radius and the damage window have a floor of 0.01,
        /// maximumTargets a floor of 1, and the rest a floor of 0.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();
            baseDamage = Mathf.Max(0f, baseDamage);
            impactForce = Mathf.Max(0f, impactForce);
            startupDuration = Mathf.Max(0f, startupDuration);
            damageWindowDuration = Mathf.Max(0.01f, damageWindowDuration);
            recoveryDuration = Mathf.Max(0f, recoveryDuration);
            parriedStaggerDuration = Mathf.Max(0f, parriedStaggerDuration);
            reach = Mathf.Max(0f, reach);
            radius = Mathf.Max(0.01f, radius);
            maximumTargets = Mathf.Max(1, maximumTargets);
        }
    }
}
