/*
 * Plays feedback for this player's defense outcomes, where each outcome maps to a profile holding
 * an optional VFX prefab and a clip pool. Play derives a surface-facing position and rotation from
 * the incoming hit and spawns both. PlayAudio plays only the sound, at a given position. Outcomes
 * without a profile produce nothing.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Presentation for outcomes that begin with this local player's own defensive action.
    /// </summary>
    [CreateAssetMenu(fileName = "DualBlade Defense Feedback Config", menuName = "DualBlade/Defense Feedback Config", order = 6)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaDefenseFeedbackConfig")]
    public sealed class DualBladeDefenseFeedbackConfig : ScriptableObject
    {
        [Serializable]
        private sealed class FeedbackProfile
        {
            [Tooltip("VFX spawned at the incoming hit point.")]
            [SerializeField] private GameObject vfxPrefab;

            [Tooltip("One clip is chosen randomly whenever this outcome occurs.")]
            [SerializeField] private AudioClip[] audioClips;
            [SerializeField, Range(0f, 1f)] private float volume = 1f;

            /// <summary>
            /// The spawned effect is not parented, and this code sets no lifetime for it.
            /// </summary>
            public void Play(Vector3 position, Quaternion rotation, AudioSource audioSource)
            {
                if (vfxPrefab != null)
                    Instantiate(vfxPrefab, position, rotation);
                PlayAudio(position, audioSource);
            }

            /// <summary>
            /// Picks one random slot; a null slot means no sound for that call. Uses the given
            /// AudioSource, or a positional one-shot when the source is null.
            /// </summary>
            public void PlayAudio(Vector3 position, AudioSource audioSource)
            {
                if (audioClips == null || audioClips.Length == 0)
                    return;

                var clip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
                if (clip == null)
                    return;

                if (audioSource != null)
                    audioSource.PlayOneShot(clip, volume);
                else
                    AudioSource.PlayClipAtPoint(clip, position, volume);
            }
        }

        [Header("Defense Outcomes")]
        [SerializeField] private FeedbackProfile blocked = new FeedbackProfile();
        [SerializeField] private FeedbackProfile perfectParry = new FeedbackProfile();
        [SerializeField] private FeedbackProfile guardBroken = new FeedbackProfile();

        public void Play(HitDefenseOutcome outcome, DamageInfo incomingHit, AudioSource audioSource)
        {
            var profile = GetProfile(outcome);
            if (profile == null)
                return;

            // Uses the hit normal, or else the reversed hit direction, or else world up. The
            // vector is not normalized here, so the 0.01 offset is 1 cm only when it has unit
            // length.
            Vector3 normal = incomingHit.Normal;
            if (normal.sqrMagnitude <= Mathf.Epsilon)
                normal = incomingHit.Direction.sqrMagnitude > Mathf.Epsilon
                    ? -incomingHit.Direction
                    : Vector3.up;

            var position = incomingHit.Point + normal * 0.01f;
            var rotation = Quaternion.LookRotation(normal);
            profile.Play(position, rotation, audioSource);
        }

        public void PlayAudio(HitDefenseOutcome outcome, Vector3 position, AudioSource audioSource)
        {
            // Plays sound only, with no VFX and no hit data needed.
            GetProfile(outcome)?.PlayAudio(position, audioSource);
        }

        /// <summary>
        /// Maps Blocked, Parried and GuardBroken to their profiles. Any other outcome returns null,
        /// and Play and PlayAudio then do nothing.
        /// </summary>
        private FeedbackProfile GetProfile(HitDefenseOutcome outcome)
        {
            switch (outcome)
            {
                case HitDefenseOutcome.Blocked:
                    return blocked;
                case HitDefenseOutcome.Parried:
                    return perfectParry;
                case HitDefenseOutcome.GuardBroken:
                    return guardBroken;
                default:
                    return null;
            }
        }
    }
}
