/*
 * A scene singleton: Awake publishes itself as Instance and OnDestroy clears it only if it is
 * still this one. PlayImpact looks up the first entry whose damage type equals the hit's
 * presentation type, spawns that entry's effect at the hit point facing along the normal, and when
 * asked plays a random clip there; a hit with no matching entry produces nothing.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Scene-wide presentation of hits on surfaces: the effect and sound chosen by the hit's
    /// presentation damage type.
    /// </summary>
    [DisallowMultipleComponent]
    public class SurfaceImpactSystem : MonoBehaviour
    {
        [Serializable]
        public sealed class SurfaceImpactEntry
        {
            [Tooltip("Presentation damage type this entry answers. Matched exactly against DamageInfo.PresentationType.")]
            [SerializeField] private DamageType damageType;

            [SerializeField] private GameObject effectPrefab;
            [Tooltip("Seconds before the spawned effect root is destroyed. Set to 0 if the prefab cleans itself up.")]
            [SerializeField, Min(0f)] private float effectLifetime = 2f;

            [Tooltip("One clip is chosen randomly when the impact plays audio.")]
            [SerializeField] private AudioClip[] clips;
            [SerializeField, Range(0f, 1f)] private float volume = 1f;

            public DamageType DamageType => damageType;
            public GameObject EffectPrefab => effectPrefab;
            public float EffectLifetime => effectLifetime;
            public AudioClip[] Clips => clips;
            public float Volume => volume;
        }

        public static SurfaceImpactSystem Instance;

        [SerializeField] private SurfaceImpactEntry[] entries;

        private void Awake()
        {
            // The last system to wake wins if the scene holds more than one.
            Instance = this;
        }

        private void OnDestroy()
        {
            // The check keeps an older instance's destruction from clearing a newer one.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void PlayImpact(Collider hitCollider, DamageInfo impact, bool playAudio)
        {
            SurfaceImpactEntry entry = FindEntry(impact.PresentationType);
            if (entry == null)
            {
                return;
            }

            if (entry.EffectPrefab != null)
            {
                // A hit without a normal keeps the prefab's own orientation.
                Quaternion rotation = impact.Normal.sqrMagnitude > 0f
                    ? Quaternion.LookRotation(impact.Normal)
                    : Quaternion.identity;
                // LookRotation points the effect's forward axis out of the surface along the
                // normal.
                GameObject effect = Instantiate(entry.EffectPrefab, impact.Point, rotation);
                if (entry.EffectLifetime > 0f)
                {
                    // The delayed Destroy removes the whole spawned root, two seconds later with
                    // the default.
                    Destroy(effect, entry.EffectLifetime);
                }
            }

            if (!playAudio)
            {
                return;
            }

            AudioClip clip = ExplosionResolver.GetRandomClip(entry.Clips);
            if (clip != null)
            {
                // PlayClipAtPoint plays from a temporary object of its own at the point, so the
                // sound is not tied to the hit collider.
                AudioSource.PlayClipAtPoint(clip, impact.Point, entry.Volume);
            }
        }

        private SurfaceImpactEntry FindEntry(DamageType presentationType)
        {
            if (entries == null)
            {
                return null;
            }

            // The first match wins, so a later entry with the same damage type is never used; null
            // slots are skipped.
            foreach (SurfaceImpactEntry entry in entries)
            {
                if (entry != null && entry.DamageType == presentationType)
                {
                    return entry;
                }
            }

            return null;
        }
    }
}
