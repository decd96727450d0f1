/*
 * Base asset for one enemy combat action, holding the data a selector reads to decide whether the
 * action may be chosen and which Animator state to cross-fade into. That data covers required
 * capabilities, target range and angle, cooldown, priority and weight. Subclasses supply Category
 * and can add built-in requirements through ImplicitRequiredCapabilities, which
 * RequiredCapabilities merges with the authored flags. OnValidate keeps the authored values
 * consistent after Inspector edits.
 */
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Abstract prototype action. Its serialized parameters describe whether it can run, when it is selectable,
    /// and which animation plays; concrete subclasses own their execution behavior.
    /// </summary>
    public abstract class EnemyCombatActionConfig : ScriptableObject
    {
        [Header("Identity")]
        [Tooltip("Stable identifier used by save, evolution, and debugging systems.")]
        [SerializeField] private string stableId;

        [Header("Availability")]
        [Tooltip("Extra capabilities required in addition to the action type's built-in requirement.")]
        [InspectorName("Additional Required Capabilities")]
        [SerializeField] private EnemyCapability requiredCapabilities;

        [Header("Selection")]
        [Tooltip("Closest target distance at which this action may be selected.")]
        [SerializeField, Min(0f)] private float minimumRange = 0f;
        [Tooltip("Farthest target distance at which this action may be selected.")]
        [SerializeField, Min(0f)] private float maximumRange = 2f;
        [Tooltip("Maximum angle from the enemy's forward direction to the target.")]
        [SerializeField, Range(0f, 180f)] private float maximumStartAngle = 40f;
        [Tooltip("Minimum time after this action begins before it may be selected again.")]
        [SerializeField, Min(0f)] private float cooldown = 0.6f;
        [Tooltip("Only actions at the highest currently eligible priority participate in weighted selection.")]
        [SerializeField] private int selectionPriority = 0;
        [Tooltip("Relative chance among eligible actions sharing the highest priority.")]
        [SerializeField, Min(0f)] private float selectionWeight = 1f;

        [Header("Animation")]
        [Tooltip("Animator state played when this action starts. Short names are expanded to the selected Animator layer.")]
        [SerializeField] private string animationStateName;
        [Tooltip("Animator layer containing the action state. Layer 0 is normally the Base Layer.")]
        [SerializeField, Min(0)] private int animationLayer = 0;
        [Tooltip("Fixed time, in seconds, used to blend into this action.")]
        [SerializeField, Min(0f)] private float crossFadeDuration = 0.1f;

        /// <summary>
        /// Action family, matched against the categories the enemy supports during selection.
        /// </summary>
        public abstract EnemyCombatActionCategory Category { get; }

        /// <summary>
        /// Blank or whitespace-only ids fall back to the asset name.
        /// </summary>
        public string StableId => string.IsNullOrWhiteSpace(stableId) ? name : stableId;
        public EnemyCapability RequiredCapabilities => ImplicitRequiredCapabilities | requiredCapabilities;
        public float MinimumRange => minimumRange;
        public float MaximumRange => maximumRange;
        public float MaximumStartAngle => maximumStartAngle;
        public float Cooldown => cooldown;
        public int SelectionPriority => selectionPriority;
        public float SelectionWeight => selectionWeight;
        public string AnimationStateName => animationStateName;
        public int AnimationLayer => animationLayer;
        public float CrossFadeDuration => crossFadeDuration;

        /// <summary>
        /// Empty by default; subclasses override it to add requirements that authors cannot remove.
        /// </summary>
        protected virtual EnemyCapability ImplicitRequiredCapabilities => EnemyCapability.None;

        protected virtual void OnValidate()
        {
            // Unity serializes ranges independently; keep the authored invariants true.
            minimumRange = Mathf.Max(0f, minimumRange);
            // Raises the maximum instead of lowering the minimum, so min 3 and max 2 become a
            // window of the single distance 3.
            maximumRange = Mathf.Max(minimumRange, maximumRange);
            maximumStartAngle = Mathf.Clamp(maximumStartAngle, 0f, 180f);
            cooldown = Mathf.Max(0f, cooldown);
            selectionWeight = Mathf.Max(0f, selectionWeight);
            animationLayer = Mathf.Max(0, animationLayer);
            crossFadeDuration = Mathf.Max(0f, crossFadeDuration);
        }
    }
}
