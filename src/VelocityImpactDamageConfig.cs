/*
 * Stores designer-tuned values for velocity impact damage in an asset: a speed gate, a full-damage
 * speed, a curve that shapes damage between the two, the full-speed damage to the target and to
 * itself, and limits on how long and for how many hits it stays armed. Callers check a speed with
 * MeetsDamageThreshold and multiply the full-speed damage values by EvaluateDamageScale.
 */
using UnityEngine;

namespace Sytatia {
    [CreateAssetMenu(
        fileName = "Velocity Impact Damage Config",
        menuName = "Combat/Velocity Impact Damage Config")]
    public sealed class VelocityImpactDamageConfig : ScriptableObject {
        [Header("Impact gate")]
        [InspectorName("Minimum Damage Speed")]
        [Tooltip("Source Rigidbody speed into the contact below which the collision remains harmless.")]
        [SerializeField, Min(0f)] private float minimumImpactSpeed = 6f;
        [Tooltip("Source closing speed at which the configured target and self-damage reach their full values.")]
        [SerializeField, Min(0f)] private float fullDamageSpeed = 25f;
        [Tooltip("Controls how damage grows from the minimum speed (0) to the full-damage speed (1).")]
        [SerializeField] private AnimationCurve damageBySpeed =
            AnimationCurve.Linear(0f, 0f, 1f, 1f);

        [Header("Authored damage")]
        [InspectorName("Damage At Full Speed")]
        [Tooltip("Damage dealt to the struck target at or above Full Damage Speed.")]
        [SerializeField, Min(0f)] private float damage = 20f;
        [InspectorName("Self-Damage At Full Speed")]
        [Tooltip("Impact damage this object receives at or above Full Damage Speed. Set to 0 to disable self-damage.")]
        [SerializeField, Min(0f)] private float damageTakenOnImpact = 20f;

        [Header("Armed-only behavior")]
        [Tooltip("Seconds before a thrown object becomes harmless. Set to 0 to remain armed until its impacts are spent.")]
        [SerializeField, Min(0f)] private float armedLifetime = 5f;
        [Tooltip("Number of above-threshold collisions that may produce damage/effects before the object disarms.")]
        [SerializeField, Min(1)] private int maximumImpacts = 1;

        public float MinimumImpactSpeed => minimumImpactSpeed;
        public float FullDamageSpeed => fullDamageSpeed;
        public float DamageAtFullSpeed => damage;
        public float SelfDamageAtFullSpeed => damageTakenOnImpact;
        public float ArmedLifetime => armedLifetime;
        public int MaximumImpacts => maximumImpacts;

        /// <summary>
        /// The gate is inclusive, so a speed exactly at the minimum passes.
        /// </summary>
        public bool MeetsDamageThreshold(float impactSpeed) =>
            impactSpeed >= minimumImpactSpeed;

        /// <summary>
        /// Returns a scale from 0 to 1. For example, with a minimum of 6, a full speed of 25 and a
        /// linear curve, a speed of 15.5 maps to 0.5, so the full-speed damage of 20 becomes 10,
        /// and 30 clamps to 1.
        /// </summary>
        public float EvaluateDamageScale(float impactSpeed) {
            if (!MeetsDamageThreshold(impactSpeed)) return 0f;
            // When the two speeds are equal, every speed at or above the gate gets full damage,
            // and this also avoids mapping across an empty range.
            if (fullDamageSpeed <= minimumImpactSpeed) return 1f;

            float normalized = Mathf.InverseLerp(
                minimumImpactSpeed, fullDamageSpeed, impactSpeed);
            // A missing or empty curve falls back to the linear mapping.
            if (damageBySpeed == null || damageBySpeed.length == 0) return normalized;
            // The clamp keeps a curve that overshoots from exceeding full damage or going
            // negative.
            return Mathf.Clamp01(damageBySpeed.Evaluate(normalized));
        }

        private void OnValidate() {
            minimumImpactSpeed = Mathf.Max(0f, minimumImpactSpeed);
            // This runs after the minimum is clamped, so the full-damage speed can never sit below
            // the gate.
            fullDamageSpeed = Mathf.Max(minimumImpactSpeed, fullDamageSpeed);
            if (damageBySpeed == null || damageBySpeed.length == 0) {
                // Replaces a missing or empty curve with the default linear one.
                damageBySpeed = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            }
            damage = Mathf.Max(0f, damage);
            damageTakenOnImpact = Mathf.Max(0f, damageTakenOnImpact);
            armedLifetime = Mathf.Max(0f, armedLifetime);
            maximumImpacts = Mathf.Max(1, maximumImpacts);
        }
    }
}
