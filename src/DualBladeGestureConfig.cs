/*
 * Holds tuning for sorting mouse flicks into light or heavy slashes. It covers the velocity
 * sampling window, the speed that qualifies an initial flick, and the speed and opposing alignment
 * a reversal needs to become heavy. Values are exposed read-only.
 */
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Authored tuning for heavy-attack gesture velocity calculation and motion thresholds.
    /// </summary>
    [CreateAssetMenu(fileName = "DualBlade Gesture Config", menuName = "DualBlade/Gesture Config", order = 3)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaGestureConfig")]
    public sealed class DualBladeGestureConfig : ScriptableObject
    {
        [Header("Velocity Sampling")]
        [Tooltip("Seconds of recent mouse movement used to calculate velocity. A short window filters frame spikes without allowing slow movement to accumulate indefinitely.")]
        [SerializeField, Range(0.02f, 0.15f)] private float velocitySampleWindow = 0.05f;

        [Header("Initial Flick")]
        [Tooltip("Minimum processed look speed per unscaled second required to qualify an attack. Releasing after qualification performs a light slash.")]
        [SerializeField, Min(0f)] private float minimumInitialSlashSpeed = 60f;

        [Header("Heavy Reversal")]
        [Tooltip("Minimum processed look speed per unscaled second required for the held reversal to become a heavy slash.")]
        [SerializeField, Min(0f)] private float minimumHeavyReversalSpeed = 120f;

        [Tooltip("How directly the reversal must move away from the initial flick: 0 allows perpendicular; 1 requires exactly opposite.")]
        [SerializeField, Range(0f, 1f)] private float minimumReversalAlignment = 0.1f;

        public float VelocitySampleWindow => velocitySampleWindow;
        public float MinimumInitialSlashSpeed => minimumInitialSlashSpeed;
        public float MinimumHeavyReversalSpeed => minimumHeavyReversalSpeed;
        public float MinimumReversalAlignment => minimumReversalAlignment;

        /// <summary>
        /// Repeats the attribute ranges in code so out-of-range serialized values are pulled back
        /// when the editor validates the asset. The window is kept in 0.02..0.15 s, the speeds at
        /// zero or more, and the alignment in 0..1.
        /// </summary>
        private void OnValidate()
        {
            velocitySampleWindow = Mathf.Clamp(velocitySampleWindow, 0.02f, 0.15f);
            minimumInitialSlashSpeed = Mathf.Max(0f, minimumInitialSlashSpeed);
            minimumHeavyReversalSpeed = Mathf.Max(0f, minimumHeavyReversalSpeed);
            minimumReversalAlignment = Mathf.Clamp01(minimumReversalAlignment);
        }
    }
}
