/*
 * Applies an explosion at a point. It plays the configured effect and sound, gathers non-trigger
 * colliders within the radius, and sends each qualifying target one scaled hit through
 * HitResolver, with that resolver's impact audio and surface effects turned off. Colliders of the
 * source are skipped. Several colliders of one object merge into a single target, which is the
 * owner of an IDamageable or else the object with the attached Rigidbody; colliders with neither
 * are ignored. Damage and impulse fall off with the distance from the center to the collider's
 * closest point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    public static class ExplosionResolver
    {
        private const float DirectionEpsilon = 0.0001f;
        private const float LineOfSightPadding = 0.05f;

        public static void Explode(Vector3 center, ExplosionConfig config, GameObject source, GameObject instigator = null)
        {
            if (config == null)
            {
                Debug.LogWarning("An explosion was requested without an ExplosionConfig.");
                return;
            }

            // Effects play before any target is checked, so they appear even when nothing is hit.
            PlayPresentation(center, config);

            Collider[] candidates = Physics.OverlapSphere(
                center,
                config.Radius,
                config.AffectedLayers,
                QueryTriggerInteraction.Ignore);

            HashSet<EntityId> impactedTargets = new HashSet<EntityId>();

            foreach (Collider hitCollider in candidates)
            {
                if (hitCollider == null) continue;
                if (IsPartOfSource(hitCollider, source)) continue;

                GameObject logicalTarget = GetLogicalTarget(hitCollider);
                if (logicalTarget == null || impactedTargets.Contains(logicalTarget.GetEntityId()))
                    continue;

                Vector3 impactPoint = hitCollider.ClosestPoint(center);
                Vector3 fromCenter = impactPoint - center;

                // If the center is inside or on the boundary, resolve safely.
                if (fromCenter.sqrMagnitude <= DirectionEpsilon)
                {
                    // ClosestPoint returns the query point itself when the center is inside the
                    // collider, so the bounds center is used to get a direction; if that also
                    // coincides, the outward direction below falls back to straight up.
                    impactPoint = hitCollider.bounds.center;
                    fromCenter = impactPoint - center;
                }

                float distance = fromCenter.magnitude;
                Vector3 outward = distance > DirectionEpsilon
                    ? fromCenter / distance
                    : Vector3.up;

                if (config.RequireLineOfSight &&
                    !HasLineOfSight(center, outward, distance, logicalTarget, source, config.ObstructionLayers))
                {
                    continue;
                }

                // A target is recorded only after line of sight passes, so another collider of a
                // target that was blocked can still hit it.
                impactedTargets.Add(logicalTarget.GetEntityId());

                // A target 3 units from the center of a radius-6 explosion gets normalized
                // distance 0.5.
                float normalizedDistance = Mathf.Clamp01(distance / config.Radius);
                float damage = config.EvaluateDamage(normalizedDistance);
                float impulseMagnitude = config.EvaluateImpulse(normalizedDistance);

                // The impulse leans upward by the configured bias before normalizing, while the
                // hit's normal faces back toward the center and its direction points away from it.
                Vector3 impulseDirection = (outward + Vector3.up * config.UpwardBias).normalized;
                DamageInfo impact = new DamageInfo(
                    damage,
                    DamageType.Explosion,
                    impactPoint,
                    -outward,
                    outward,
                    source,
                    instigator,
                    impulseDirection * impulseMagnitude,
                    DamageType.Explosion);

                HitResolver.ResolveHit(hitCollider, impact, playImpactAudio: false, playSurfaceImpact: false);
            }
        }

        private static void PlayPresentation(Vector3 center, ExplosionConfig config)
        {
            if (config.VfxPrefab != null)
            {
                GameObject vfx = UnityEngine.Object.Instantiate(config.VfxPrefab, center, Quaternion.identity);
                if (config.VfxLifetime > 0f)
                    UnityEngine.Object.Destroy(vfx, config.VfxLifetime);
            }

            AudioClip clip = GetRandomClip(config.ExplosionSounds);
            if (clip != null)
                AudioSource.PlayClipAtPoint(clip, center, config.Volume);
        }

        internal static AudioClip GetRandomClip(AudioClip[] clips)
        {
            if (clips == null || clips.Length == 0) return null;

            // Starts at a random slot and walks forward with wraparound, so empty slots are
            // skipped and null is returned only when every slot is empty.
            int startIndex = UnityEngine.Random.Range(0, clips.Length);
            for (int offset = 0; offset < clips.Length; offset++)
            {
                AudioClip clip = clips[(startIndex + offset) % clips.Length];
                if (clip != null) return clip;
            }

            return null;
        }

        private static bool HasLineOfSight(
            Vector3 center,
            Vector3 direction,
            float distance,
            GameObject target,
            GameObject source,
            LayerMask obstructionLayers)
        {
            if (distance <= DirectionEpsilon) return true;

            RaycastHit[] hits = Physics.RaycastAll(
                center,
                direction,
                distance + LineOfSightPadding,
                obstructionLayers,
                QueryTriggerInteraction.Ignore);

            // RaycastAll returns hits in no set order, so they are sorted nearest first.
            Array.Sort(hits, (left, right) => left.distance.CompareTo(right.distance));

            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == null || IsPartOfSource(hit.collider, source))
                    continue;

                // The first hit that is not part of the source decides: line of sight exists only
                // if that hit belongs to the target. With no such hit the path counts as clear,
                // and the padding lets the ray reach the target's surface.
                return GetLogicalTarget(hit.collider) == target;
            }

            return true;
        }

        private static GameObject GetLogicalTarget(Collider hitCollider)
        {
            var damageable = hitCollider.GetComponentInParent<IDamageable>() as Component;
            if (damageable != null)
                return damageable.gameObject;

            Rigidbody body = hitCollider.attachedRigidbody;
            return body != null ? body.gameObject : null;
        }

        private static bool IsPartOfSource(Collider hitCollider, GameObject source)
        {
            return source != null &&
                   (hitCollider.gameObject == source || hitCollider.transform.IsChildOf(source.transform));
        }
    }
}
