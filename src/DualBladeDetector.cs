/*
 * Detects what the blade touches while the state machine reports an open damage window for this
 * hand, and turns each newly hit object into a slash DamageInfo for HitResolver. Each LateUpdate
 * overlaps capsules between adjacent blade points. It then sphere-casts each point and each
 * segment midpoint from last frame's position to the current one, so that fast swings between
 * frames still connect. The stored positions are restarted whenever the window opens or the attack
 * sequence changes. The state machine's TryRegisterBladeHit limits each target to one hit per
 * attack. Parry reactions are only forwarded to the state machine.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [DisallowMultipleComponent]
    [MovedFrom(true, sourceNamespace: "Sytatia", sourceAssembly: "Sytatia.Core", sourceClassName: "KatanaBladeDetector")]
    public sealed class DualBladeDetector : MonoBehaviour, IParryReactionReceiver
    {
        /// <summary>
        /// The NonAlloc physics queries fill at most this many entries per call. Further colliders
        /// in the same query are not reported.
        /// </summary>
        private const int MaximumResultsPerCheck = 64;

        [Header("References")]
        [SerializeField] private DualBladeStateMachine stateMachine;
        [SerializeField] private DualBladeHand hand;
        /// <summary>
        /// Needs at least two entries. With fewer, LateUpdate and the gizmos do nothing.
        /// </summary>
        [Tooltip("Ordered from the base of the cutting edge to its tip.")]
        [SerializeField] private Transform[] bladePoints;

        [Header("Detection")]
        [SerializeField, Min(0.001f)] private float bladeRadius = 0.04f;
        [SerializeField] private LayerMask hittableLayers = ~0;
        [SerializeField] private QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Collide;

        [Header("Debug")]
        [SerializeField] private bool logDetections = true;

        /// <summary>
        /// Both buffers are reused by every query, so detection allocates nothing per frame.
        /// </summary>
        private readonly Collider[] overlapResults = new Collider[MaximumResultsPerCheck];
        private readonly RaycastHit[] sweepResults = new RaycastHit[MaximumResultsPerCheck];

        private GloveStateMachine gloveStateMachine;
        /// <summary>
        /// Indexed in parallel with bladePoints. EnsurePositionBuffer keeps the two lengths equal,
        /// and CaptureCurrentPositions fills the entries at the end of each checked frame.
        /// </summary>
        private Vector3[] previousPointPositions;
        /// <summary>
        /// Cleared when the window closes, on Configure and on OnDisable. Each of these forces the
        /// next active frame to restart from fresh positions instead of sweeping from stale ones.
        /// </summary>
        private bool wasDamageWindowActive;
        /// <summary>
        /// A change in the state machine's AttackSequence while the window stays open is treated
        /// like a newly opened window.
        /// </summary>
        private uint observedAttackSequence;
        /// <summary>
        /// Recomputed by UpdateHitContext before any query in a frame, then read by
        /// RegisterDetection to build the impact point and damage direction.
        /// </summary>
        private Vector3 currentBladeCenter;
        private Vector3 currentSwingDirection;

        public DualBladeStateMachine Owner => stateMachine;

        /// <summary>
        /// Attaches the detector to a runtime-spawned or bound blade hand.
        /// </summary>
        public void Configure(DualBladeStateMachine owner, DualBladeHand bladeHand)
        {
            stateMachine = owner;
            hand = bladeHand;
            gloveStateMachine = owner.GetComponent<GloveStateMachine>();
            // Makes the next active LateUpdate capture new starting positions for the newly
            // attached hand.
            wasDamageWindowActive = false;
        }

        public void OnAttackParried(DamageInfo parriedHit, Collider defenderCollider)
        {
            stateMachine?.OnAttackParried(parriedHit, defenderCollider);
        }

        private void Awake()
        {
            // Used when no state machine was assigned in the inspector.
            if (stateMachine == null)
            {
                stateMachine = GetComponentInParent<DualBladeStateMachine>();
            }
            if (stateMachine != null)
            {
                gloveStateMachine = stateMachine.GetComponent<GloveStateMachine>();
            }

            EnsurePositionBuffer();
        }

        private void LateUpdate()
        {
            if (stateMachine == null || !HasEnoughBladePoints())
                return;

            // Runs every frame so that a bladePoints array replaced or resized at runtime gets a
            // matching buffer before any index is read.
            EnsurePositionBuffer();

            if (!stateMachine.CanBladeDealDamage(hand))
            {
                // A closed window also discards the observed sequence relationship, because the
                // next open frame takes the restart branch.
                wasDamageWindowActive = false;
                return;
            }

            // A new damage window and a newly-started swing establish the right
            // starting positions. Their segments are checked immediately so the
            // active first frame is not skipped waiting for another movement step.
            if (!wasDamageWindowActive || observedAttackSequence != stateMachine.AttackSequence)
            {
                observedAttackSequence = stateMachine.AttackSequence;
                CaptureCurrentPositions();
                UpdateHitContext();
                CheckCurrentBladeSegments();
                wasDamageWindowActive = true;
                // Sweeps are skipped on this frame because the previous and current positions are
                // identical.
                return;
            }

            // UpdateHitContext must run before CaptureCurrentPositions, because it derives the
            // swing direction from the positions of the previous frame.
            UpdateHitContext();
            CheckCurrentBladeSegments();
            SweepBladePoints();
            SweepSegmentMidpoints();

            CaptureCurrentPositions();
        }

        private void CheckCurrentBladeSegments()
        {
            // A blade with n points has n-1 segments. A segment with a null endpoint is skipped
            // without affecting its neighbours.
            for (int i = 0; i < bladePoints.Length - 1; i++)
            {
                Transform a = bladePoints[i];
                Transform b = bladePoints[i + 1];
                if (a == null || b == null)
                    continue;

                int count = Physics.OverlapCapsuleNonAlloc(
                    a.position,
                    b.position,
                    bladeRadius,
                    overlapResults,
                    hittableLayers,
                    triggerInteraction);

                for (int resultIndex = 0; resultIndex < count; resultIndex++)
                {
                    RegisterDetection(overlapResults[resultIndex]);
                }
            }
        }

        private void SweepBladePoints()
        {
            for (int i = 0; i < bladePoints.Length; i++)
            {
                if (bladePoints[i] == null)
                    continue;

                // Sweeps each point along its straight path since last frame. Contacts that
                // happened between two frames are found this way.
                SweepSphere(previousPointPositions[i], bladePoints[i].position);
            }
        }

        private void SweepSegmentMidpoints()
        {
            for (int i = 0; i < bladePoints.Length - 1; i++)
            {
                if (bladePoints[i] == null || bladePoints[i + 1] == null)
                    continue;

                // The midpoint sweeps cover ground between the paths of neighbouring points. With
                // points 0.5 m apart and a 0.04 m radius, a thin object passing between two point
                // paths would otherwise be missed.
                Vector3 previousMidpoint = (previousPointPositions[i] + previousPointPositions[i + 1]) * 0.5f;
                Vector3 currentMidpoint = (bladePoints[i].position + bladePoints[i + 1].position) * 0.5f;
                SweepSphere(previousMidpoint, currentMidpoint);
            }
        }

        private void SweepSphere(Vector3 start, Vector3 end)
        {
            Vector3 offset = end - start;
            float distance = offset.magnitude;
            // Movement of 0.1 mm or less is ignored. This also protects the division by distance
            // below from a zero divisor.
            if (distance <= 0.0001f)
                return;

            int count = Physics.SphereCastNonAlloc(
                start,
                bladeRadius,
                offset / distance,
                sweepResults,
                distance,
                hittableLayers,
                triggerInteraction);

            for (int i = 0; i < count; i++)
            {
                RegisterDetection(sweepResults[i].collider);
            }
        }

        private void RegisterDetection(Collider detectedCollider)
        {
            if (detectedCollider == null)
                return;
            // Checked again for every result, because an earlier registration in the same frame
            // may have changed the state machine's window.
            if (!stateMachine.CanBladeDealDamage(hand))
                return;

            // Colliders under the player's root, or under the state machine's root when there is
            // no player, are never treated as targets.
            Transform selfRoot = stateMachine.player != null ? stateMachine.player.transform.root : stateMachine.transform.root;
            if (detectedCollider.transform.root == selfRoot)
                return;
            // The glove state machine is looked up lazily in case it was added after Awake or
            // Configure ran.
            if (gloveStateMachine == null && stateMachine != null)
            {
                gloveStateMachine = stateMachine.GetComponent<GloveStateMachine>();
            }
            // Objects controlled by the glove can sit outside the player's root,
            // so they are excluded separately.
            if (gloveStateMachine != null && gloveStateMachine.OwnsControlledObject(detectedCollider))
                return;

            // Normalise the hit target to the damageable parent, the attached Rigidbody,
            // or the root, so every collider of one object maps to the same target.
            Component damagedReceiver = detectedCollider.GetComponentInParent<IDamageable>() as Component;
            GameObject normalisedTarget = damagedReceiver != null
                ? damagedReceiver.gameObject
                : detectedCollider.attachedRigidbody != null
                    ? detectedCollider.attachedRigidbody.gameObject
                    : detectedCollider.transform.root.gameObject;

            // An object can be touched by several blade points/segments during one swing.
            // Apply only once for that attack.
            if (!stateMachine.TryRegisterBladeHit(normalisedTarget))
                return;

            bool didResolveHit = false;
            DualBladeScriptableObject activeDualBladeScriptable = stateMachine.ActiveDualBladeScriptable;
            DualBladeDamageConfig damageConfig = activeDualBladeScriptable != null ? activeDualBladeScriptable.DamageConfig : null;
            // Without a DamageConfig the detection is still logged, but no damage is sent and
            // didResolveHit stays false.
            if (damageConfig != null)
            {
                // Use the collider's actual surface point, not an arbitrary point near the
                // receiving object's pivot. This is important for large destructible props.
                Vector3 impactPoint = detectedCollider.ClosestPoint(currentBladeCenter);
                // ClosestPoint returns the query point itself when the blade centre is inside the
                // collider. That makes this offset zero, and the negated swing direction is used
                // instead.
                Vector3 hitDirection = impactPoint - currentBladeCenter;
                if (hitDirection.sqrMagnitude <= Mathf.Epsilon)
                    hitDirection = -currentSwingDirection;

                GameObject attacker = stateMachine.player != null ? stateMachine.player : stateMachine.gameObject;
                // No ImpactConfig means a zero impulse; damage is still applied.
                Vector3 impulse = activeDualBladeScriptable.ImpactConfig != null
                    ? activeDualBladeScriptable.ImpactConfig.GetImpulse(
                        stateMachine.CurrentAttackStrength,
                        stateMachine.CurrentSlashDirection,
                        attacker.transform,
                        impactPoint)
                    : Vector3.zero;

                // Damage is chosen by the current attack strength. The source is this detector's
                // GameObject and the attacker is the player, falling back to the state machine's
                // GameObject.
                var bladeDamage = new DamageInfo(
                    damageConfig.GetDamage(stateMachine.CurrentAttackStrength),
                    DamageType.Slash,
                    impactPoint,
                    hitDirection,
                    currentSwingDirection,
                    gameObject,
                    attacker,
                    impulse
                );

                didResolveHit = HitResolver.ResolveHit(detectedCollider, bladeDamage);
            }

            if (logDetections)
            {
                Debug.Log(
                    $"[{nameof(DualBladeDetector)}] Detected {normalisedTarget.name} " +
                    $"(damage applied: {didResolveHit})",
                    normalisedTarget);
            }
        }

        private void UpdateHitContext()
        {
            Vector3 sum = Vector3.zero;
            Vector3 movement = Vector3.zero;
            int validPoints = 0;

            // Null points add nothing to the centre or to the movement, and validPoints counts
            // only the points that were used.
            for (int i = 0; i < bladePoints.Length; i++)
            {
                if (bladePoints[i] == null)
                    continue;

                Vector3 position = bladePoints[i].position;
                sum += position;
                // Sums the displacements of all points, so their directions are averaged by
                // length. For example, two points each moving (0, 0.1, 0) give (0, 0.2, 0), which
                // normalises to straight up.
                movement += position - previousPointPositions[i];
                validPoints++;
            }

            // When every blade point is null, the detector's own position stands in as the centre.
            currentBladeCenter = validPoints > 0 ? sum / validPoints : transform.position;
            if (movement.sqrMagnitude > Mathf.Epsilon)
            {
                currentSwingDirection = movement.normalized;
            }
            else
            {
                // A stationary blade falls back to the forward vector of the player, or of the
                // state machine when there is no player.
                currentSwingDirection = stateMachine.player != null
                    ? stateMachine.player.transform.forward
                    : stateMachine.transform.forward;
            }
        }

        private bool HasEnoughBladePoints()
        {
            return bladePoints != null && bladePoints.Length >= 2;
        }

        private void EnsurePositionBuffer()
        {
            int count = bladePoints != null ? bladePoints.Length : 0;
            // Reallocating discards all stored positions. The new entries stay at zero until
            // CaptureCurrentPositions runs, which happens before any sweep because the restart
            // branch is taken first.
            if (previousPointPositions == null || previousPointPositions.Length != count)
            {
                previousPointPositions = new Vector3[count];
            }
        }

        private void CaptureCurrentPositions()
        {
            for (int i = 0; i < bladePoints.Length; i++)
            {
                // A null point keeps its last stored position, and both sweeps skip it.
                if (bladePoints[i] != null)
                {
                    previousPointPositions[i] = bladePoints[i].position;
                }
            }
        }

        private void OnDisable()
        {
            // Re-enabling while a window is still open restarts from current positions instead of
            // sweeping across the time the component was disabled.
            wasDamageWindowActive = false;
        }

        private void OnDrawGizmosSelected()
        {
            if (!HasEnoughBladePoints())
                return;

            Gizmos.color = Color.cyan;
            for (int i = 0; i < bladePoints.Length; i++)
            {
                if (bladePoints[i] == null)
                    continue;

                // Draws the detection radius at each point and a line along each segment, showing
                // the volume that the capsule checks cover.
                Gizmos.DrawWireSphere(bladePoints[i].position, bladeRadius);

                if (i < bladePoints.Length - 1 && bladePoints[i + 1] != null)
                {
                    Gizmos.DrawLine(bladePoints[i].position, bladePoints[i + 1].position);
                }
            }
        }
    }
}
