/*
 * Runs a charged energy shot that moves by rigidbody velocity without gravity. Each physics step
 * it sweeps its own sphere ahead to find world hits, and two child trigger spheres act on whatever
 * the shot passes. Launch stores the stats, scales both field radii by charge, sets the velocity
 * and schedules destruction. Entering the outer field pushes a target with no damage; entering the
 * inner field damages and pushes it. Each target is affected at most once per tier. On a world hit
 * the shot snaps to the contact point, applies the inner effect to the hit collider, plays a
 * surface impact and destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Sytatia
{
    [RequireComponent(typeof(Rigidbody), typeof(SphereCollider))]
    public class GloveBlastProjectile : MonoBehaviour
    {
        /// <summary>
        /// Outer only pushes; Inner damages and pushes.
        /// </summary>
        public enum Tier { Outer, Inner }

        public float Damage { get; private set; }
        public float Force { get; private set; }
        public float Charge { get; private set; }

        [Header("Fields (world-space radii)")]
        [SerializeField] private float outerRadius = 4f;
        [SerializeField] private float innerRadius = 1.5f;
        [Tooltip("How much the radii grow from 0% to 100% charge.")]
        [SerializeField] private float radiusChargeBonus = 1.5f;

        [Header("Trigger fields (auto-created if empty)")]
        [SerializeField] private BlastField outerField;
        [SerializeField] private BlastField innerField;

        [Header("Lifetime")]
        [SerializeField] private float lifetime = 5f;

        [Header("World collision")]
        [SerializeField] private LayerMask collisionLayers = ~0;
        [SerializeField, Min(0f)] private float collisionSkin = 0.01f;

        private Rigidbody rb;
        private SphereCollider collisionCollider;
        /// <summary>
        /// Reused buffer for the sweep, so at most 16 hits are reported per step.
        /// </summary>
        private readonly RaycastHit[] sweepHits = new RaycastHit[MaxSweepHits];
        private GameObject instigator;
        /// <summary>
        /// One entry per target object and tier, so a target with several colliders, or one that
        /// re-enters a field, is affected once per tier.
        /// </summary>
        private readonly HashSet<GameObject> outerPushTargets = new HashSet<GameObject>();
        private readonly HashSet<GameObject> innerDamageTargets = new HashSet<GameObject>();
        /// <summary>
        /// Set on world impact. It stops further sweeps and field events until the deferred destroy
        /// completes.
        /// </summary>
        private bool isTerminating;
        private const int MaxSweepHits = 16;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            rb.useGravity = false;
            // Collision detection is Discrete and the collider is a trigger because world contact
            // is found by the manual sweep in FixedUpdate rather than by physics collisions.
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;

            collisionCollider = GetComponent<SphereCollider>();
            if (collisionCollider == null)
                collisionCollider = gameObject.AddComponent<SphereCollider>();
            collisionCollider.isTrigger = true;

            if (outerField == null)
                outerField = CreateField("BlastOuterField", Tier.Outer, outerRadius);
            if (innerField == null)
                innerField = CreateField("BlastInnerField", Tier.Inner, innerRadius);
        }

        public void Launch(Vector3 velocity, float chargeNormalized, float damage, float force, GameObject instigator)
        {
            Charge = chargeNormalized;
            Damage = damage;
            Force = force;
            this.instigator = instigator;

            // Radii grow linearly with charge. Example: bonus 1.5 and charge 0.5 give scale 1.75,
            // so outer 4 becomes 7 and inner 1.5 becomes 2.625.
            float radiusScale = 1f + radiusChargeBonus * chargeNormalized;
            if (outerField != null) outerField.SetRadius(outerRadius * radiusScale);
            if (innerField != null) innerField.SetRadius(innerRadius * radiusScale);

            rb.linearVelocity = velocity;
            // Lifetime counts from launch; a world impact destroys the shot earlier.
            Destroy(gameObject, lifetime);
        }

        private void FixedUpdate()
        {
            if (isTerminating || rb == null || collisionCollider == null)
                return;

            // Sweeps the distance the body will travel this step; a stationary shot does no sweep.
            Vector3 displacement = rb.linearVelocity * Time.fixedDeltaTime;
            float distance = displacement.magnitude;
            if (distance <= Mathf.Epsilon)
                return;

            Vector3 direction = displacement / distance;
            Vector3 currentWorldCenter = transform.TransformPoint(collisionCollider.center);
            float castRadius = GetWorldCollisionRadius();
            // Triggers are ignored, so the shot's own trigger fields and other trigger volumes
            // never stop it.
            int hitCount = Physics.SphereCastNonAlloc(
                currentWorldCenter,
                castRadius,
                direction,
                sweepHits,
                distance,
                collisionLayers,
                QueryTriggerInteraction.Ignore);

            // Hits come in no guaranteed order, so the nearest is picked by distance, skipping the
            // instigator's own colliders.
            int earliestIndex = -1;
            float earliestDistance = Mathf.Infinity;
            for (int i = 0; i < hitCount; i++)
            {
                Collider candidate = sweepHits[i].collider;
                if (candidate == null || IsInstigatorCollider(candidate))
                    continue;

                if (sweepHits[i].distance < earliestDistance)
                {
                    earliestIndex = i;
                    earliestDistance = sweepHits[i].distance;
                }
            }

            if (earliestIndex >= 0)
                ResolveWorldImpact(
                    sweepHits[earliestIndex],
                    direction,
                    castRadius,
                    currentWorldCenter);
        }

        private float GetWorldCollisionRadius()
        {
            // Uses the largest absolute axis of the world scale. Example: radius 0.5 at scale 0.5
            // gives a cast radius of 0.25.
            Vector3 scale = transform.lossyScale;
            float largestScale = Mathf.Max(
                Mathf.Abs(scale.x),
                Mathf.Abs(scale.y),
                Mathf.Abs(scale.z));
            return collisionCollider.radius * largestScale;
        }

        private void ResolveWorldImpact(
            RaycastHit hit,
            Vector3 travelDirection,
            float radius,
            Vector3 currentWorldCenter)
        {
            isTerminating = true;
            rb.linearVelocity = Vector3.zero;

            // A sweep that starts inside a collider reports no point: the impact is where the projectile is.
            Vector3 hitPoint = hit.distance > 0f ? hit.point : currentWorldCenter;
            // Moves the sphere centre out along the normal by its radius plus collisionSkin so it
            // rests just off the surface. Example: radius 0.25 and skin 0.01 place the centre 0.26
            // from the hit point.
            Vector3 contactCenter = hitPoint + hit.normal * (radius + collisionSkin);
            transform.position += contactCenter - currentWorldCenter;

            // Called directly rather than through OnFieldEnter, which would return because
            // isTerminating is already set.
            ApplyFieldEnter(Tier.Inner, hit.collider);

            // Zero damage: this info only drives the surface impact effect.
            DamageInfo impactInfo = new DamageInfo(
                0f,
                DamageType.Impact | DamageType.Energy,
                hitPoint,
                hit.normal,
                travelDirection,
                gameObject,
                instigator,
                Vector3.zero);

            SurfaceImpactSystem.Instance?.PlayImpact(
                hit.collider,
                impactInfo,
                true);

            // Destroy is deferred, so the trigger is disabled now to stop further contacts in the
            // meantime.
            collisionCollider.enabled = false;
            Destroy(gameObject);
        }

        private bool IsInstigatorCollider(Collider other)
        {
            return instigator != null
                && other != null
                && (other.gameObject == instigator
                    || other.transform.IsChildOf(instigator.transform));
        }

        private BlastField CreateField(string childName, Tier tier, float radius)
        {
            GameObject childGO = new GameObject(childName);
            childGO.transform.SetParent(transform, false);
            SphereCollider col = childGO.AddComponent<SphereCollider>();
            col.isTrigger = true;
            col.radius = radius;

            BlastField field = childGO.AddComponent<BlastField>();
            field.Init(this, tier);
            return field;
        }

        public void OnFieldEnter(Tier tier, Collider other)
        {
            if (isTerminating)
                return;

            ApplyFieldEnter(tier, other);
        }

        private void ApplyFieldEnter(Tier tier, Collider other)
        {
            if (other == null)
                return;

            Rigidbody body = other.attachedRigidbody;
            // The affected object is the IDamageable's object, else the attached rigidbody's, else
            // the collider's own. All colliders of one target therefore map to a single set entry.
            Component damageableHit = other.GetComponentInParent<IDamageable>() as Component;
            GameObject targetObject = damageableHit != null
                ? damageableHit.gameObject
                : body != null
                    ? body.gameObject
                    : other.gameObject;
            if (instigator != null
                && (targetObject == instigator || targetObject.transform.IsChildOf(instigator.transform)))
                return;

            // With no instigator, anything under a PlayerStateMachine is left alone.
            if (instigator == null && targetObject.GetComponentInParent<PlayerStateMachine>() != null)
                return;

            // The push points from the shot to the target; when the two positions coincide, the
            // shot's forward is used.
            Vector3 radial = (targetObject.transform.position - transform.position).normalized;
            if (radial == Vector3.zero) radial = transform.forward;

            if (tier == Tier.Inner)
            {
                if (!innerDamageTargets.Add(targetObject))
                    return;

                // A target already pushed by the outer field gets half the force here, so outer
                // then inner adds up to the full Force. Marking the target in the outer set also
                // blocks a later outer push after a direct inner hit.
                float pushScale = outerPushTargets.Contains(targetObject) ? 0.5f : 1f;
                outerPushTargets.Add(targetObject);

                DamageInfo info = new DamageInfo(
                    Damage,
                    DamageType.Impact | DamageType.Energy,
                    other.ClosestPoint(transform.position),
                    -radial,
                    radial,
                    gameObject,
                    instigator,
                    radial * (Force * pushScale));

                HitResolver.ResolveHit(other, info, false, false);
            }
            else
            {
                // The outer push deals no damage and half the force, once per target.
                if (!outerPushTargets.Add(targetObject))
                    return;

                DamageInfo info = new DamageInfo(
                    0f,
                    DamageType.Impact | DamageType.Energy,
                    other.ClosestPoint(transform.position),
                    -radial,
                    radial,
                    gameObject,
                    instigator,
                    radial * (Force * 0.5f));

                ImpactResolver.TryApplyImpact(other, info);
            }
        }
    }

    /// <summary>
    /// Child trigger that passes each entering collider, with its tier, to the owning projectile.
    /// Until Init runs it has no owner and ignores entries.
    /// </summary>
    [RequireComponent(typeof(SphereCollider))]
    public class BlastField : MonoBehaviour
    {
        private GloveBlastProjectile owner;
        private GloveBlastProjectile.Tier tier;
        private SphereCollider col;

        public void Init(GloveBlastProjectile owner, GloveBlastProjectile.Tier tier)
        {
            this.owner = owner;
            this.tier = tier;
            col = GetComponent<SphereCollider>();
            col.isTrigger = true;
        }

        public void SetRadius(float r)
        {
            // Fetched lazily because SetRadius can run before Init has assigned the collider.
            if (col == null) col = GetComponent<SphereCollider>();
            col.radius = r;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (owner != null) owner.OnFieldEnter(tier, other);
        }
    }
}
