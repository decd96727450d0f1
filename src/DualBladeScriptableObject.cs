/*
 * Asset that groups one blade pair's save ID, its shared combat configs, its animation and
 * feedback profiles, and its dash tuning. GetAnimationConfig chooses the right-only animation
 * profile when both blades are not in use and that profile is assigned.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;

namespace Sytatia
{
    [MovedFrom(true, sourceNamespace: "Sytatia", sourceAssembly: "Sytatia.Core", sourceClassName: "KatanaScriptableObject")]
    [CreateAssetMenu(fileName = DisplayName, menuName = "DualBlade/Wakizashi")]
    public class DualBladeScriptableObject : ScriptableObject
    {
        [Tooltip("Stable save/load ID for this blade pair. Preserve existing IDs.")]
        public int ID;
        /// <summary>
        /// Also used as the default file name for new assets created from the menu.
        /// </summary>
        public const string DisplayName = "Wakizashi";

        [Header("Shared Combat Configs")]
        [Tooltip("Damage per target per attack, shared by both blades, not damage per blade.")]
        public DualBladeDamageConfig DamageConfig;
        public DualBladeImpactConfig ImpactConfig;
        public DualBladeParryConfig ParryConfig;
        public DualBladeGestureConfig GestureConfig;

        [Header("Animation")]
        [Tooltip("Default profile for the pair. Existing clips can remain here during migration.")]
        public DualBladeAnimationConfig AnimationConfig;
        [Tooltip("Optional profile for right-only actions during glove use. Falls back to Animation Config.")]
        public DualBladeAnimationConfig RightBladeOnlyAnimationConfig;

        [Header("Feedback")]
        [FormerlySerializedAs("AudioConfig")]
        public DualBladeCombatFeedbackConfig FeedbackConfig;
        public DualBladeCrosshairConfig CrosshairConfig;

        public DualBladeAnimationConfig GetAnimationConfig(bool useBothBlades)
        {
            // The default profile wins when useBothBlades is true, or when no right-only profile
            // is assigned. Only false combined with an assigned right-only profile selects it.
            return useBothBlades || RightBladeOnlyAnimationConfig == null
                ? AnimationConfig
                : RightBladeOnlyAnimationConfig;
        }

        [Header("Blade Pair")]
        [Tooltip("Use the assigned left model when the glove is not occupying that hand.")]
        public bool UseLeftBlade = true;

        [Header("Dash")]
        [Min(1)] public int MaxDashCharges = 3;
        [Min(0)] public float DashSpeed = 20f;
        [Min(0.01f)] public float DashDuration = 0.2f;
        [Min(0.01f)] public float DashRechargeDuration = 2f;
    }
}
