/*
 * Plays swing and parried-attack cues for the dual blade, each made of an optional VFX spawn plus
 * one randomly chosen audio clip. PlaySwing picks the light or heavy profile by attack strength
 * and places the cue at the supplied origin. PlayAttackParried builds a position and facing from
 * the hit's normal. When a profile has neither clips nor a prefab, both methods fall back to
 * hidden legacy clip arrays that share one volume. Audio goes through the given AudioSource if
 * there is one; otherwise it plays at the cue position.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Defines the combat audio and visual cues that originate with this local dual blade.
    /// </summary>
    [CreateAssetMenu(fileName = "DualBlade Combat Feedback Config", menuName = "DualBlade/Combat Feedback Config", order = 5)]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaCombatFeedbackConfig")]
    public sealed class DualBladeCombatFeedbackConfig : ScriptableObject
    {
        /// <summary>
        /// One cue: a prefab plus a clip pool with its own volume. HasPresentation is true when the
        /// prefab or at least one array slot exists, even if every slot is empty.
        /// </summary>
        [Serializable]
        private sealed class FeedbackProfile
        {
            [Tooltip("One clip is chosen randomly when this cue plays.")]
            [SerializeField] private AudioClip[] audioClips;
            [SerializeField, Range(0f, 1f)] private float volume = 1f;

            [Tooltip("Optional one-shot effect spawned at the supplied cue origin.")]
            [SerializeField] private GameObject vfxPrefab;

            [Tooltip("Seconds before the spawned VFX root is destroyed. Set to 0 when the prefab cleans itself up.")]
            [SerializeField, Min(0f)] private float vfxLifetime = 2f;

            [Tooltip("Keep the spawned effect attached to the moving sword origin.")]
            [SerializeField] private bool attachVfxToOrigin;

            public bool HasPresentation => vfxPrefab != null || (audioClips != null && audioClips.Length > 0);

            /// <summary>
            /// The VFX spawns even when playAudio is false. Parenting to origin keeps the effect
            /// moving with the blade, and a lifetime of 0 leaves destruction to the prefab.
            /// </summary>
            public void Play(Vector3 position, Quaternion rotation, Transform origin, AudioSource audioSource, bool playAudio = true)
            {
                if (vfxPrefab != null)
                {
                    Transform parent = attachVfxToOrigin ? origin : null;
                    GameObject effect = Instantiate(vfxPrefab, position, rotation, parent);
                    if (vfxLifetime > 0f)
                        Destroy(effect, vfxLifetime);
                }

                if (!playAudio)
                    return;

                AudioClip clip = GetRandomClip(audioClips);
                if (clip == null)
                    return;

                if (audioSource != null)
                    audioSource.PlayOneShot(clip, volume);
                else
                    AudioSource.PlayClipAtPoint(clip, position, volume);
            }

            /// <summary>
            /// Starts at a random index and walks forward, wrapping around, to the first non-null
            /// clip. Example: [null, A, null] with start 2 checks slots 2, 0 and then 1, and
            /// returns A. An all-null array returns null.
            /// </summary>
            private static AudioClip GetRandomClip(AudioClip[] clips)
            {
                if (clips == null || clips.Length == 0)
                    return null;

                int start = UnityEngine.Random.Range(0, clips.Length);
                for (int i = 0; i < clips.Length; i++)
                {
                    AudioClip candidate = clips[(start + i) % clips.Length];
                    if (candidate != null)
                        return candidate;
                }

                return null;
            }
        }

        [Header("Slash Swing")]
        [SerializeField] private FeedbackProfile lightSwing = new FeedbackProfile();
        [SerializeField] private FeedbackProfile heavySwing = new FeedbackProfile();
        [SerializeField, HideInInspector] private AudioClip[] slashClips;
        [SerializeField, HideInInspector] private float volume = 1f;

        [Header("Attacker Reaction")]
        [Tooltip("Local cue for this dualBlade when its active slash is perfectly parried by another defender.")]
        [SerializeField] private FeedbackProfile attackParried = new FeedbackProfile();
        [SerializeField, HideInInspector] private AudioClip[] parryClips;

        public void PlaySwing(
            DualBladeAttackStrength strength,
            Transform origin,
            AudioSource audioSource,
            bool playAudio = true)
        {
            FeedbackProfile swing = strength == DualBladeAttackStrength.Heavy ? heavySwing : lightSwing;
            // A null origin places the cue at world zero with no rotation, and the VFX is then not
            // parented.
            Vector3 position = origin != null ? origin.position : Vector3.zero;
            Quaternion rotation = origin != null ? origin.rotation : Quaternion.identity;

            if (swing != null && swing.HasPresentation)
            {
                swing.Play(position, rotation, origin, audioSource, playAudio);
                return;
            }

            // Legacy clips are used only when the selected profile is unset or has nothing to
            // present.
            if (playAudio)
                PlayLegacyClip(slashClips, position, audioSource);
        }

        public void PlayAttackParried(DamageInfo parriedHit, AudioSource audioSource)
        {
            // Facing comes from the hit normal, or else the reverse of the hit direction, or else
            // world up. The cue sits 1 cm off the surface along that vector.
            Vector3 normal = parriedHit.Normal.sqrMagnitude > Mathf.Epsilon
                ? parriedHit.Normal.normalized
                : parriedHit.Direction.sqrMagnitude > Mathf.Epsilon
                    ? -parriedHit.Direction.normalized
                    : Vector3.up;
            Vector3 position = parriedHit.Point + normal * 0.01f;
            Quaternion rotation = Quaternion.LookRotation(normal);

            if (attackParried != null && attackParried.HasPresentation)
            {
                // No origin is passed, so the parried VFX is never parented. This path has no
                // playAudio switch.
                attackParried.Play(position, rotation, origin: null, audioSource);
                return;
            }

            PlayLegacyClip(parryClips, position, audioSource);
        }

        private void PlayLegacyClip(AudioClip[] clips, Vector3 position, AudioSource audioSource)
        {
            if (clips == null || clips.Length == 0)
                return;

            // Unlike the profile picker, this takes one random slot as it is. If that slot is
            // null, nothing plays for that call.
            AudioClip clip = clips[UnityEngine.Random.Range(0, clips.Length)];
            if (clip == null)
                return;

            if (audioSource != null)
                audioSource.PlayOneShot(clip, volume);
            else
                AudioSource.PlayClipAtPoint(clip, position, volume);
        }

        /// <summary>
        /// Clamps the shared legacy volume to 0..1 and replaces null legacy arrays with empty ones.
        /// </summary>
        private void OnValidate()
        {
            volume = Mathf.Clamp01(volume);

            if (slashClips == null)
                slashClips = Array.Empty<AudioClip>();

            if (parryClips == null)
                parryClips = Array.Empty<AudioClip>();
        }
    }
}
