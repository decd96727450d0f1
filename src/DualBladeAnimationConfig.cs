/*
 * Supplies Animator state names and timings for the dual blade as an editable asset, so combat
 * code can query it instead of hard-coding strings. Plain poses are State entries looked up by
 * DualBladeAnimationType through GetState. Directional slashes are SlashState entries looked up by
 * DualBladeSlashDirection through GetSlashState. Light slashes are an indexed array read with
 * LightSlashCount and GetLightSlash. SlashState also works out how far into its clip a chained
 * slash may start, using the clip's damage-window events.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Animator state names for the dual blade states, light and directional slashes and heavy-attack presentation.
    /// Keeping the names here prevents Animator strings from being hard-coded across combat scripts.
    /// </summary>
    [CreateAssetMenu(fileName = "DualBlade Animation Config", menuName = "DualBlade/Animation Config", order = 4)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaAnimationConfig")]
    public sealed class DualBladeAnimationConfig : ScriptableObject
    {
        [Serializable]
        public sealed class State
        {
            [SerializeField] private string animatorStateName;
            [SerializeField, Min(0f)] private float crossFadeDuration;
            [Tooltip("Seconds into the clip to begin playback. Idle reuses the settled part of equip until a dedicated idle clip is available.")]
            [SerializeField, Min(0f)] private float startTime;

            public string AnimatorStateName => animatorStateName;
            public float CrossFadeDuration => crossFadeDuration;
            public float StartTime => startTime;

            public State(string animatorStateName, float crossFadeDuration, float startTime = 0f)
            {
                this.animatorStateName = animatorStateName;
                this.crossFadeDuration = crossFadeDuration;
                this.startTime = startTime;
            }

            /// <summary>
            /// Clamps negative crossfade and start times to zero. The owning asset's OnValidate
            /// calls this for each State field it holds.
            /// </summary>
            public void Validate()
            {
                crossFadeDuration = Mathf.Max(0f, crossFadeDuration);
                startTime = Mathf.Max(0f, startTime);
            }
        }

        [Serializable]
        public sealed class SlashState
        {
            [SerializeField] private string animatorStateName;
            [Tooltip("The clip assigned to this Animator state. Used to keep chain entry before its first damage-opening event.")]
            [SerializeField] private AnimationClip clip;

            [Tooltip("Seconds to skip when chaining. Capped just before OpenDamageWindow so the event still fires. No assigned clip means no skipping.")]
            [SerializeField, Min(0f)] private float chainStartTime;

            public string AnimatorStateName => animatorStateName;
            /// <summary>
            /// Both blend durations are clamped when read, so a negative serialized value acts as
            /// zero without any validation pass.
            /// </summary>
            public float BlendDuration => Mathf.Max(0f, blendDuration);
            public float ChainBlendDuration => Mathf.Max(0f, chainBlendDuration);

            [SerializeField, Min(0f)] private float blendDuration = 0.035f;
            [SerializeField, Min(0f)] private float chainBlendDuration = 0.035f;

            /// <summary>
            /// Sets only the name and the requested chain skip. The blend durations keep their
            /// 0.035 s field defaults, and no clip is assigned.
            /// </summary>
            public SlashState(string stateName, float chainStart)
            {
                animatorStateName = stateName;
                chainStartTime    = chainStart;
            }

            /// <summary>
            /// Returns the effective chain start time for this state, capped just before the clip's first
            /// OpenDamageWindow event so the event still fires.
            /// Returns 0 when no clip is assigned or the clip has no such event.
            /// </summary>
            public float GetChainStartTime()
            {
                if (clip == null)
                    return 0f;

                // Positive infinity means no OpenDamageWindow event has been found yet. The loop
                // keeps the earliest matching time, whatever order the events are stored in.
                float firstOpenTime = float.PositiveInfinity;
                foreach (AnimationEvent evt in clip.events)
                {
                    if (evt.functionName == "OpenDamageWindow")
                        firstOpenTime = Mathf.Min(firstOpenTime, evt.time);
                }

                // Caps the skip 1 ms before the first damage-opening event so playback never
                // starts past it. Example: chainStartTime 0.06 with the event at 0.04 gives 0.039.
                // With the event at 0.0005 the cap becomes max(0, -0.0005) = 0, so there is no
                // skip.
                if (!float.IsPositiveInfinity(firstOpenTime))
                    return Mathf.Clamp(chainStartTime, 0f, Mathf.Max(0f, firstOpenTime - 0.001f));

                // A clip without the event gets no skip, even when chainStartTime is set.
                return 0f;
            }
        }

        /// <summary>
        /// GetLightSlash does no bounds check, so the index must be between 0 and LightSlashCount -
        /// 1, or the array access throws.
        /// </summary>
        [Header("Light Slashes")]
        [SerializeField] private LightSlashEntry[] lightSlashes = Array.Empty<LightSlashEntry>();
        public int LightSlashCount => lightSlashes.Length;
        public LightSlashEntry GetLightSlash(int index) => lightSlashes[index];

        /// <summary>
        /// The constructor arguments set the default name and chain skip for each direction. The
        /// upward diagonals skip furthest (0.075 s) and the downward slashes least (0.045 s).
        /// </summary>
        [Header("Heavy Directional Slashes")]
        [SerializeField] private SlashState left      = new SlashState("left_slash_DualBlade",       0.06f);
        [SerializeField] private SlashState right     = new SlashState("right_slash_DualBlade",      0.06f);
        [SerializeField] private SlashState upLeft    = new SlashState("up_left_slash_DualBlade",    0.075f);
        [SerializeField] private SlashState upRight   = new SlashState("up_right_slash_DualBlade",   0.075f);
        [SerializeField] private SlashState downLeft  = new SlashState("down_left_slash_DualBlade",  0.045f);
        [SerializeField] private SlashState downRight = new SlashState("down_right_slash_DualBlade", 0.045f);
        [SerializeField] private SlashState down      = new SlashState("down_slash_DualBlade",       0.045f);

        [Header("Animator Layer")]
        [Tooltip("Animator layer containing the dualBlade states.")]
        [SerializeField] private string animatorLayerName = "Default Layer";
        public string AnimatorLayerName => animatorLayerName;

        [Header("DualBlade States")]
        [SerializeField] private State equip = new State("equip_DualBlade", 0.05f);
        public State Equip => equip;

        [SerializeField] private State ready = new State("ready_DualBlade", 0.05f);
        public State Ready => ready;

        [SerializeField] private State parry = new State("parry_DualBlade", 0.04f);
        public State Parry => parry;

        [SerializeField] private State stow = new State("stow_DualBlade", 0.05f);
        public State Stow => stow;

        /// <summary>
        /// Idle, heavyCharge and parriedRecoil reuse the equip and ready Animator states and differ
        /// only in crossfade and start offset.
        /// </summary>
        [SerializeField] private State idle = new State("equip_DualBlade", 0.15f, 0.275f);

        [SerializeField] private State heavyCharge = new State("ready_DualBlade", 0.05f);

        [Tooltip("Temporary resting-pose fallback. Replace the state name when a recoil animation is available.")]
        [SerializeField] private State parriedRecoil = new State("equip_DualBlade", 0.05f, 0.275f);

        /// <summary>
        /// Returns null for any animation type not listed, so callers must handle a missing state.
        /// </summary>
        public State GetState(DualBladeAnimationType animationType)
        {
            return animationType switch
            {
                DualBladeAnimationType.Equip => equip,
                DualBladeAnimationType.Ready => ready,
                DualBladeAnimationType.Parry => parry,
                DualBladeAnimationType.Stow => stow,
                DualBladeAnimationType.Idle => idle,
                DualBladeAnimationType.HeavyCharge => heavyCharge,
                DualBladeAnimationType.ParriedRecoil => parriedRecoil,
                _ => null
            };
        }

        /// <summary>
        /// Unlisted directions fall back to the right slash rather than null.
        /// </summary>
        public SlashState GetSlashState(DualBladeSlashDirection direction)
        {
            return direction switch
            {
                DualBladeSlashDirection.Left => left,
                DualBladeSlashDirection.Right => right,
                DualBladeSlashDirection.UpLeft => upLeft,
                DualBladeSlashDirection.UpRight => upRight,
                DualBladeSlashDirection.DownLeft => downLeft,
                DualBladeSlashDirection.DownRight => downRight,
                DualBladeSlashDirection.Down => down,
                _ => right
            };
        }

        /// <summary>
        /// Returns the names the slash fields start with. It reads no asset data, so it does not
        /// reflect names edited in the Inspector.
        /// </summary>
        public static string GetDefaultSlashName(DualBladeSlashDirection direction)
        {
            return direction switch
            {
                DualBladeSlashDirection.Left => "left_slash_DualBlade",
                DualBladeSlashDirection.UpLeft => "up_left_slash_DualBlade",
                DualBladeSlashDirection.UpRight => "up_right_slash_DualBlade",
                DualBladeSlashDirection.DownLeft => "down_left_slash_DualBlade",
                DualBladeSlashDirection.DownRight => "down_right_slash_DualBlade",
                DualBladeSlashDirection.Down => "down_slash_DualBlade",
                _ => "right_slash_DualBlade"
            };
        }

        /// <summary>
        /// Resets a blank layer name to "Default Layer". The null-conditional calls skip any State
        /// field that is null.
        /// </summary>
        private void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(animatorLayerName))
                animatorLayerName = "Default Layer";

            equip?.Validate();
            ready?.Validate();
            parry?.Validate();
            stow?.Validate();
            idle?.Validate();
            heavyCharge?.Validate();
            parriedRecoil?.Validate();
        }

        /// <summary>
        /// Wraps one SlashState per light slash. A new entry starts with an empty state name and
        /// zero chain skip.
        /// </summary>
        [Serializable]
        public sealed class LightSlashEntry
        {
            public SlashState Animation => animation;

            [SerializeField] private SlashState animation = new SlashState("", 0f);
        }
    }
}
