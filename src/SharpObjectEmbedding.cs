/*
 * Lets a sharp thrown object stick into what it hits by listening to impacts resolved by the
 * VelocityImpactDamageSource on the same object. When an undefended, fast enough hit lands on an
 * eligible collider, the object becomes kinematic and its pose is stored in the struck transform's
 * local space. FixedUpdate and LateUpdate both reapply that pose, so the object rides along with a
 * moving target. Collisions between the object and the target are switched off while it is
 * embedded. Detach restores the saved Rigidbody settings, backs the object out along the surface
 * normal, re-enables those collisions and starts a short delay before it can embed again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Sytatia {
    [DisallowMultipleComponent]
    [RequireComponent(typeof(VelocityImpactDamageSource))]
    public sealed class SharpObjectEmbedding : MonoBehaviour {
        [Header("Eligibility")]
        [Tooltip("Additional embedding gate. The velocity damage config's speed gate must also pass.")]
        [SerializeField, Min(0f)] private float minimumEmbedSpeed = 6f;
        [Tooltip("Layer of the struck collider. Nothing is eligible until layers are selected.")]
        [SerializeField] private LayerMask embeddableLayers;

        [Header("Embedded Pose")]
        [Tooltip("Optional child at the cutting tip/edge. Its forward (+Z) is the penetration axis. Without this, use the actual collision contact and preserve orientation.")]
        [SerializeField] private Transform embeddingPoint;
        [Tooltip("Align the point's +Z axis to the incoming flight direction and keep its configured Up upright. Leave off to preserve incoming rotation.")]
        [FormerlySerializedAs("alignPointToSurface")]
        [SerializeField] private bool alignPointToThrow = true;
        [Tooltip("Up axis in the embedding point's local space. Usually (0,1,0). Controls roll around its unchanged +Z cutting axis. Must not be parallel to +Z.")]
        [SerializeField] private Vector3 localUpDirection = Vector3.up;
        [SerializeField, Min(0f)] private float penetrationDepth = 0.03f;

        [Header("Release")]
        [SerializeField, Min(0f)] private float releaseClearance = 0.02f;
        [Tooltip("Briefly prevent re-embedding after being pulled free.")]
        [SerializeField, Min(0f)] private float reembedDelay = 0.15f;

        /// <summary>
        /// Holds only the pairs this component switched off, so Detach re-enables exactly those and
        /// leaves pairs that were already ignored untouched.
        /// </summary>
        private readonly List<(Collider sharp, Collider target)> ignoredPairs =
            new List<(Collider, Collider)>();
        private Rigidbody body;
        private VelocityImpactDamageSource damageSource;
        private Breakable ownBreakable;
        private Collider targetCollider;
        private Transform target;
        private Breakable targetBreakable;
        /// <summary>
        /// These fields, localPosition through localOutwardNormal, are stored in the target's local
        /// space so the embedded pose follows the target's movement and rotation.
        /// </summary>
        private Vector3 localPosition;
        private Quaternion localRotation;
        private Vector3 localOutwardNormal;
        /// <summary>
        /// This is the world-space normal, refreshed on every follow, and Detach pushes the object
        /// out along it even after the target has turned.
        /// </summary>
        private Vector3 lastOutwardNormal;
        private float embeddedDepth;
        /// <summary>
        /// These are saved in Embed and restored in Detach.
        /// </summary>
        private bool previousUseGravity, previousIsKinematic;
        private RigidbodyInterpolation previousInterpolation;
        private CollisionDetectionMode previousCollisionMode;
        private float canEmbedAfter;
        /// <summary>
        /// Set by PrepareForAttraction; while that glove holds this object, impacts do not embed
        /// it.
        /// </summary>
        private GloveStateMachine controllingGlove;

        public bool IsEmbedded { get; private set; }

        private void Awake() {
            body = GetComponent<Rigidbody>();
            damageSource = GetComponent<VelocityImpactDamageSource>();
            ownBreakable = GetComponent<Breakable>();
        }

        /// <summary>
        /// The handler is subscribed here and removed in OnDisable, and disabling also detaches so
        /// the body gets its physics settings back.
        /// </summary>
        private void OnEnable() =>
            damageSource.ImpactResolved += OnImpactResolved;

        private void OnDisable() {
            if (damageSource != null) {
                damageSource.ImpactResolved -= OnImpactResolved;
            }
            Detach();
            controllingGlove = null;
        }

        private void OnImpactResolved(RigidbodyImpact impact, HitDefenseResult defense) {
            if (!isActiveAndEnabled || IsEmbedded || body == null || body.isKinematic
                || damageSource.Behavior != VelocityImpactBehavior.Sharp
                || Time.time < canEmbedAfter
                || ownBreakable != null && ownBreakable.IsBroken
                || controllingGlove != null && controllingGlove.heldObject == gameObject) {
                return;
            }
            // Blocked or parried hits, and hits whose defence already handled the source motion,
            // do not embed.
            if (defense.Outcome == HitDefenseOutcome.Blocked
                || defense.Outcome == HitDefenseOutcome.Parried
                || defense.SourceMotionHandled) {
                return;
            }

            var hitCollider = impact.HitCollider;
            if (hitCollider == null || !hitCollider.enabled
                || !hitCollider.gameObject.activeInHierarchy
                || hitCollider.isTrigger
                || hitCollider.attachedRigidbody == body
                || (embeddableLayers.value & (1 << hitCollider.gameObject.layer)) == 0
                || impact.SourceClosingSpeed < minimumEmbedSpeed
                || impact.Normal.sqrMagnitude < 0.0001f) {
                return;
            }

            var breakable = hitCollider.GetComponentInParent<Breakable>();
            if (breakable != null && breakable.IsBroken) return;
            Embed(impact, breakable);
        }

        private void Embed(RigidbodyImpact impact, Breakable breakable) {
            GetComponent<CurvedRigidbodyFlight>()?.CancelFlight();
            previousUseGravity = body.useGravity;
            previousIsKinematic = body.isKinematic;
            previousInterpolation = body.interpolation;
            previousCollisionMode = body.collisionDetectionMode;

            Vector3 outwardNormal = impact.Normal.normalized;
            var finalRotation = transform.rotation;
            // Offset from the body's origin to the point that must end up at the surface; without
            // an embedding point, the contact point itself is used and the rotation is kept.
            var cuttingPoint = impact.Point - transform.position;
            // IsChildOf is also true when embeddingPoint is this transform itself.
            if (embeddingPoint != null && embeddingPoint.IsChildOf(transform)) {
                cuttingPoint = embeddingPoint.position - transform.position;
                if (alignPointToThrow) {
                    // Aims along the flight direction, or straight into the surface if the object
                    // had almost no velocity.
                    var targetForward = impact.SourceVelocity.sqrMagnitude > 0.0001f
                        ? impact.SourceVelocity.normalized
                        : -outwardNormal;
                    // World up is flattened perpendicular to the forward direction, and when the
                    // object was flying straight up or down, world forward is used instead.
                    var targetUp = Vector3.ProjectOnPlane(Vector3.up, targetForward);
                    if (targetUp.sqrMagnitude < 0.0001f) {
                        targetUp = Vector3.ProjectOnPlane(Vector3.forward, targetForward);
                    }

                    // Removes any +Z component so the configured up is perpendicular to the
                    // cutting axis, and an up parallel to +Z falls back to local up.
                    var localUp = Vector3.ProjectOnPlane(
                        localUpDirection, Vector3.forward);
                    if (localUp.sqrMagnitude < 0.0001f) localUp = Vector3.up;

                    var currentPointRotation = Quaternion.LookRotation(
                        embeddingPoint.forward,
                        embeddingPoint.TransformDirection(localUp));
                    var desiredPointRotation = Quaternion.LookRotation(
                        targetForward, targetUp);
                    // Delta turns the point's current frame onto the desired one. It is applied to
                    // both the body's rotation and the offset because the body turns about its own
                    // origin, not about the point.
                    var delta = desiredPointRotation * Quaternion.Inverse(currentPointRotation);
                    finalRotation = delta * finalRotation;
                    cuttingPoint = delta * cuttingPoint;
                }
            }
            embeddedDepth = Mathf.Max(0f, penetrationDepth);
            // The contact is pushed inward along the normal by the depth, then shifted back by the
            // offset; for example, contact (0,1,0), normal (0,1,0), depth 0.03 and offset
            // (0,0,0.5) give (0,0.97,-0.5).
            var embedPosition = impact.Point - outwardNormal * embeddedDepth - cuttingPoint;

            targetCollider = impact.HitCollider;
            target = targetCollider.transform;
            targetBreakable = breakable;
            localPosition = target.InverseTransformPoint(embedPosition);
            localRotation = Quaternion.Inverse(target.rotation) * finalRotation;
            localOutwardNormal = target.InverseTransformDirection(outwardNormal);
            lastOutwardNormal = outwardNormal;

            // Velocities are cleared while the body is still dynamic, before it is made kinematic.
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            body.collisionDetectionMode = CollisionDetectionMode.Discrete;
            body.isKinematic = true;
            body.useGravity = false;
            body.interpolation = RigidbodyInterpolation.None;
            IsEmbedded = true;
            damageSource.Disarm();
            IgnoreTargetCollisions();
            // Snaps to the pose at once instead of waiting for the next update.
            FollowTarget();
        }

        /// <summary>
        /// Pairs only this body's own colliders, not those of child bodies, with every collider on
        /// the target's Rigidbody, or just the struck collider when the target has no Rigidbody;
        /// pairs already ignored are skipped so Detach will not re-enable them.
        /// </summary>
        private void IgnoreTargetCollisions() {
            var ourColliders = GetComponentsInChildren<Collider>();
            var targetBody = targetCollider.attachedRigidbody;
            var targetColliders = targetBody != null
                ? targetBody.GetComponentsInChildren<Collider>()
                : new[] { targetCollider };
            foreach (var ours in ourColliders) {
                if (ours.attachedRigidbody != body) continue;
                foreach (var theirs in targetColliders) {
                    if (theirs == ours || theirs.attachedRigidbody != targetBody
                        || Physics.GetIgnoreCollision(ours, theirs)) {
                        continue;
                    }
                    Physics.IgnoreCollision(ours, theirs, true);
                    ignoredPairs.Add((ours, theirs));
                }
            }
        }

        private void FixedUpdate() => UpdateAttachment();
        /// <summary>
        /// The LateUpdate pass also tracks targets moved by Update or animation during the frame,
        /// not only by physics.
        /// </summary>
        private void LateUpdate() => UpdateAttachment();

        private void UpdateAttachment() {
            if (!IsEmbedded) return;
            // The object releases when the target is destroyed, disabled or inactive, or when
            // either side's Breakable has broken.
            if (target == null || targetCollider == null
                || !targetCollider.enabled || !target.gameObject.activeInHierarchy
                || targetBreakable != null && targetBreakable.IsBroken
                || ownBreakable != null && ownBreakable.IsBroken) {
                Detach();
                return;
            }
            FollowTarget();
        }

        private void FollowTarget() {
            // Interpolation is off while embedded, so setting the pose directly moves the body
            // with no smoothing lag.
            body.position = target.TransformPoint(localPosition);
            body.rotation = target.rotation * localRotation;
            lastOutwardNormal = target.TransformDirection(localOutwardNormal).normalized;
        }

        /// <summary>
        /// Detaches first and then remembers the glove, so the attraction that follows is not
        /// turned into a new embed while the glove holds the object.
        /// </summary>
        public void PrepareForAttraction(GloveStateMachine glove) {
            Detach();
            controllingGlove = glove;
        }

        public void Detach() {
            if (!IsEmbedded) return;
            if (body != null) {
                // Backs the object out by the penetration depth plus the clearance, for example
                // 0.03 + 0.02 = 0.05 along the latest normal, so it does not start inside the
                // target.
                body.position += lastOutwardNormal * (embeddedDepth + releaseClearance);
                body.isKinematic = previousIsKinematic;
                body.useGravity = previousUseGravity;
                body.interpolation = previousInterpolation;
                body.collisionDetectionMode = previousCollisionMode;
                // Velocities are reset only for a body that is dynamic again, and WakeUp makes
                // gravity act at once.
                if (!body.isKinematic) {
                    body.linearVelocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                    body.WakeUp();
                }
            }
            foreach (var pair in ignoredPairs) {
                // Either collider may have been destroyed while the object was embedded.
                if (pair.sharp != null && pair.target != null) {
                    Physics.IgnoreCollision(pair.sharp, pair.target, false);
                }
            }
            ignoredPairs.Clear();
            IsEmbedded = false;
            target = null;
            targetCollider = null;
            targetBreakable = null;
            canEmbedAfter = Time.time + Mathf.Max(0f, reembedDelay);
        }
    }
}
