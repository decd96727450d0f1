/*
 * Holds per-object Inspector settings that GloveHoldState reads while the object is held: the hold
 * animation pose, a position offset in the hold point's local space, an optional fixed local
 * rotation, and multipliers on the glove's hover spin and bob. Every value is exposed read-only
 * through a property.
 */
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Optional Inspector authoring for how a grabbed object is posed and moved while held by a glove.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class GloveHoldProfile : MonoBehaviour
    {
        [Header("Pose")]
        [SerializeField] private GloveHoldPose holdPose;

        [Header("Placement Relative To Hold Point")]
        [Tooltip("Local-space position adjustment used while this object is held.")]
        [SerializeField] private Vector3 localPositionOffset;

        [Tooltip("When enabled, the authored local rotation replaces the orientation captured when the object is grabbed.")]
        [SerializeField] private bool overrideRotation;

        [Tooltip("Euler rotation relative to the glove hold point when Override Rotation is enabled.")]
        [SerializeField] private Vector3 localHeldRotation;

        [Header("Suspended Motion")]
        [Tooltip("Multiplies the glove's normal hover spin. Set to 0 to keep the authored rotation locked.")]
        [SerializeField, Min(0f)] private float hoverSpinMultiplier = 1f;

        [Tooltip("Multiplies the glove's vertical hover bob amplitude. Set to 0 to suspend the object without bobbing.")]
        [SerializeField, Min(0f)] private float hoverBobMultiplier = 1f;

        public GloveHoldPose HoldPose => holdPose;
        public Vector3 LocalPositionOffset => localPositionOffset;
        public bool OverrideRotation => overrideRotation;
        /// <summary>
        /// The stored Euler angles are converted on each read, so (0, 90, 0) gives a quarter turn
        /// about the hold point's up axis; HoldObject uses this instead of the grab-time offset
        /// only when OverrideRotation is true.
        /// </summary>
        public Quaternion LocalHeldRotation => Quaternion.Euler(localHeldRotation);
        public float HoverSpinMultiplier => hoverSpinMultiplier;
        public float HoverBobMultiplier => hoverBobMultiplier;

        private void OnValidate()
        {
            // Clamps to zero or above whenever the editor validates the component, keeping
            // serialized values in the range the Min attribute shows.
            hoverSpinMultiplier = Mathf.Max(0f, hoverSpinMultiplier);
            hoverBobMultiplier = Mathf.Max(0f, hoverBobMultiplier);
        }
    }
}
