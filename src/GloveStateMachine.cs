/*
 * Runs a player's glove ability as a MonoBehaviour. Each frame it picks an attractable object
 * under the camera's aim and tints it, lets the current state object advance, blends an animator
 * layer and the left-hand IK weight toward the equipped value, then consumes glove gestures from
 * the input singleton. The state objects come from a factory built with this component in Awake,
 * and they call back into its public helpers to play animations, pull nearby bodies, shake the
 * camera, fire blasts, and hold, drop or launch the held object. Holding is tracked in shared
 * fields: the object is reparented under restPos with its old parent and sibling index remembered,
 * and its contacts with the player's colliders are switched off with their prior state recorded.
 * After a drop, detection stays off until a delayed coroutine restores those contacts.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Serialization;

namespace Sytatia
{
    [DisallowMultipleComponent]
    public class GloveStateMachine : MonoBehaviour
    {
        /// <summary>
        /// Rewritten every unsuppressed Update with the current state's class name and its
        /// substate's class name ("None" when there is no substate), so edits made in the Inspector
        /// do not last.
        /// </summary>
        [Header("Debug (read-only)")]
        public string currentStateText;
        public string currentSubstateText;

        [Header("Arm Override")]
        [SerializeField] private string gloveLayerName = "Glove";
        [Tooltip("Default fixed-time blend, in seconds, between glove animation states.")]
        [SerializeField, Min(0f)] private float animationCrossFadeDuration = 0.08f;
        [Tooltip("Raise/lower speed in normalized layer weight per second.")]
        [SerializeField] private float raiseSpeed = 6f;

        [Header("References")]
        [SerializeField] private PlayerStateMachine player;
        [SerializeField] private CamStateMachine camStateMachine;
        [SerializeField] private Animator armsAnimator;
        [SerializeField] private TwoBoneIKConstraint leftHandIK;
        [FormerlySerializedAs("katanaParryDefense")]
        [SerializeField] private DualBladeParryDefense dualBladeParryDefense;
        [Range(0, 1)]
        [SerializeField] private float raiseAmount;
        [SerializeField] private bool enterAttract;
        [SerializeField] private bool enterCharge;
        /// <summary>
        /// Opened by StartBlast, closed by EndBlast, and forced closed when gameplay is suppressed.
        /// </summary>
        public bool BlastWindow { get; private set; }

        [Header("States")]
        [SerializeField] private float equipWaitTime = 1f;

        [Header("Detection")]
        public GameObject detectedObject;
        /// <summary>
        /// Overwritten each Update with ObjectDetection's result, so a value assigned through
        /// CanAttractObject only lasts until the next frame.
        /// </summary>
        [SerializeField] private bool canAttract;
        /// <summary>
        /// One value serves as the ray and sphere-cast length, the radius of the secondary-pull
        /// overlap, and the distance at which secondary falloff reaches zero.
        /// </summary>
        [SerializeField] private float detectDistance = 9f;
        [SerializeField] private float castRadius = 0.6f;
        [SerializeField] private LayerMask attractableLayer;
        [Tooltip("Colour the primary target is tinted toward while the glove is equipped.")]
        [SerializeField] private Color detectionTint = new Color(0f, 1f, 1f);
        [Tooltip("How far the primary target is tinted toward Detection Tint (0 = none).")]
        [SerializeField, Range(0f, 1f)] private float detectionTintStrength = 0.35f;
        [Tooltip("Animator state used for objects with the Small hold pose or no GloveHoldProfile.")]
        [SerializeField] private string smallHoldAnimationState = "hold_Glove";
        [Tooltip("Animator state used for objects with the Large hold pose. Falls back to the small state when missing.")]
        [SerializeField] private string largeHoldAnimationState = "hold_large_Glove";

        [Header("Holding")]
        public GameObject heldObject;
        /// <summary>
        /// Parent transform for the held object, and the point drops start from.
        /// </summary>
        public GameObject restPos;

        [Header("Attraction")]
        [Tooltip("How strongly the object corrects toward the arc.")]
        [SerializeField, Min(0f)] private float attractionSteeringAcceleration = 35f;
        [Tooltip("Closest-range attraction speed. Prevents nearby objects from becoming permanently slow if the player moves away.")]
        [SerializeField, Min(0f)] private float minimumAttractionVelocity = 3f;
        [Tooltip("Instantaneous mass-independent launch speed applied when attraction begins.")]
        [SerializeField, Min(0f)] private float initialAttractionVelocity = 18f;
        [Tooltip("Objects at this starting distance or farther use full attraction velocity. Closer objects are proportionally slower.")]
        [SerializeField, Min(0.01f)] private float fullAttractionVelocityDistance = 8f;
        [Tooltip("Lower speed the object settles toward after the initial launch.")]
        [SerializeField, Min(0f)] private float attractionCruiseVelocity = 9f;
        [Tooltip("How quickly attraction speed adapts when the object's distance changes.")]
        [SerializeField, Min(0f)] private float attractionSlowdownRate = 10f;

        [Header("Attraction Arc")]
        [Tooltip("Where the arc reaches full height. Higher values keep the object rising for longer.")]
        [SerializeField, Range(0.05f, 0.95f)] private float arcPeakPosition = 0.6f;
        [SerializeField, Min(0f)] private float arcHeightPerMeter = 0.18f;
        [SerializeField, Min(0f)] private float minimumArcHeight = 0.35f;
        [SerializeField, Min(0f)] private float maximumArcHeight = 1.5f;

        [Header("Attraction Spin")]
        [Tooltip("Minimum random angular speed in radians per second while an object is being attracted.")]
        [SerializeField, Min(0f)] private float minimumAttractionSpin = 1f;
        [Tooltip("Maximum random angular speed in radians per second while an object is being attracted.")]
        [SerializeField, Min(0f)] private float maximumAttractionSpin = 4f;
        [SerializeField] private float restDistance = 0.8f;
        [SerializeField] private float holdLerpSpeed = 18f;
        [Tooltip("Spin speed (deg/sec) of the object while it orbits in the hand.")]
        [SerializeField] private float holdSpinSpeed = 90f;

        [Header("Hold Bob")]
        [Tooltip("Vertical bob height (metres) of the held object, so it reads as suspended in a field rather than pinned to a point. Per-object scaled by GloveHoldProfile.")]
        [Range(0f, 0.5f)]
        [SerializeField] private float holdBobAmplitude = 0.04f;
        [Tooltip("Bob cycles per second of the held object.")]
        [Range(0f, 5f)]
        [SerializeField] private float holdBobFrequency = 0.8f;

        [Header("Secondary Attraction")]
        [Tooltip("Pull applied to non-primary consumables in reach. Scaled down by distance from the primary.")]
        [SerializeField, Min(0f)] private float secondaryAttractionForce = 12f;
        [Tooltip("Fraction of momentum kept by tugged non-primary objects once the pull ends. Lower = they settle faster instead of rushing the player.")]
        [SerializeField, Range(0f, 1f)] private float secondarySettleDamping = 0.25f;

        [Header("Dropping")]
        [SerializeField, Min(0f)] private float dropForwardOffset = 0.4f;
        [SerializeField, Min(0f)] private float dropForwardVelocity = 1.5f;
        [SerializeField, Range(0f, 1f)] private float playerVelocityInheritance = 1f;
        [Tooltip("How long a dropped object continues ignoring only the player's colliders.")]
        [SerializeField, Min(0f)] private float postDropCollisionDelay = 0.35f;

        [Header("DualBlade Launch")]
        [Tooltip("Speed the attracted object is hurled along the camera aim direction by the dualBlade baseball interaction.")]
        [FormerlySerializedAs("katanaLaunchSpeed")]
        [SerializeField, Min(0f)] private float dualBladeLaunchSpeed = 20f;
        [Tooltip("Random tumble applied to the launched object.")]
        [FormerlySerializedAs("katanaLaunchSpin")]
        [SerializeField, Min(0f)] private float dualBladeLaunchSpin = 6f;
        [Tooltip("Maximum distance from the glove rest point at which a perfectly timed parry can bat an attracting object.")]
        [SerializeField, Min(0f)] private float baseballBatDistance = 2f;
        [Tooltip("Brief grace period after an attracting object enters Hold during which a perfect parry can still bat it.")]
        [SerializeField, Min(0f)] private float baseballHoldForgivenessDuration = 0.25f;

        [Header("Physical Projectile Aiming")]
        [Tooltip("Maximum distance checked from the camera center when aiming a launched held object.")]
        [SerializeField, Min(0.1f)] private float physicalProjectileAimDistance = 100f;
        [Tooltip("Layers the camera-center aim ray can target.")]
        [SerializeField] private LayerMask physicalProjectileAimLayers = ~0;

        [Header("Charge Blast")]
        [Range(0f, 1f)]
        [SerializeField] private float minChargeSpeed = 0.45f;
        [Tooltip("Optional. If empty, a runtime emissive sphere is spawned so the blast is testable without art.")]
        [SerializeField] private GloveBlastProjectile blastPrefab;
        [Tooltip("Launch speed of the plasma blast along the camera forward.")]
        [SerializeField] private float blastSpeed = 45f;
        /// <summary>
        /// Each min/max pair is lerped by the clamped charge. At charge 0.5 the defaults give
        /// damage 24, force 18 and shake 0.9.
        /// </summary>
        [SerializeField] private float blastMinDamage = 8f;
        [SerializeField] private float blastMaxDamage = 40f;
        [SerializeField] private float blastMinForce = 6f;
        [SerializeField] private float blastMaxForce = 30f;
        [SerializeField] private float blastMinShake = 0.4f;
        [SerializeField] private float blastMaxShake = 1.4f;
        [Tooltip("Camera kick on fire. Auto-fetched from this object if left empty.")]
        [SerializeField] private CinemachineImpulseSource blastShake;

        [Header("Attract / Repulse Shake")]
        [Tooltip("Camera kick when an object latches onto the pull or is hurled off the glove. Auto-fetched from this object if left empty.")]
        [SerializeField] private CinemachineImpulseSource attractShake;
        [Tooltip("Shake for the lightest objects (Playground: ammo ~0.5 mass).")]
        [SerializeField] private float minShake = 0.35f;
        [Tooltip("Shake cap. Objects at or above Shake Mass For Max use this, so huge objects don't over-shake.")]
        [SerializeField] private float maxShake = 1.3f;
        [Tooltip("Object mass that reaches the maximum shake. Anything heavier is clamped to Max Shake (Playground: barrel = 6).")]
        [SerializeField, Min(0.01f)] private float shakeMassForMax = 6f;

        /// <summary>
        /// Created from the factory and entered in Awake. Update and FixedUpdate forward to it
        /// while gameplay is not suppressed.
        /// </summary>
        public GloveBaseState CurrentState;
        public GloveStateFactory states;
        private Camera playerCamera;
        /// <summary>
        /// Set only through SetEquipped. It is the raise target and a precondition for the
        /// detection tint.
        /// </summary>
        private bool gloveEquipped;
        /// <summary>
        /// Set on unequip. It is cleared once the layer weight reaches exactly 0 and the empty
        /// animation has been played.
        /// </summary>
        private bool unequippedAnimationPending;
        /// <summary>
        /// Holds one record per held-collider and player-collider pair, together with that pair's
        /// prior ignore flag. Restoring therefore leaves pairs that were already ignored still
        /// ignored instead of re-enabling them.
        /// </summary>
        private readonly List<CollisionIgnoreRecord> heldPlayerCollisionIgnores = new List<CollisionIgnoreRecord>();
        private struct CollisionIgnoreRecord
        {
            public Collider heldCollider;
            public Collider playerCollider;
            public bool wasIgnored;
        }

        private bool gameplaySuppressed;
        private Arsenal arsenal;
        /// <summary>
        /// Reused for every tint. tintedRenderer is the single renderer currently carrying the
        /// override, or null.
        /// </summary>
        private MaterialPropertyBlock detectionMpb;
        private Renderer tintedRenderer;
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        /// <summary>
        /// -1 means no glove layer was found. Every animator call here checks this before acting.
        /// </summary>
        private int gloveLayerIndex = -1;
        /// <summary>
        /// Captured from the IK constraint at startup. The IK weight is lerped from this value down
        /// to 0 as the glove rises.
        /// </summary>
        private float baseLeftHandWeight = 1f;
        private Coroutine restorePlayerCollisionsCoroutine;
        /// <summary>
        /// True during the post-drop delay. It blocks detection so the dropped object is not picked
        /// again while it still passes through the player.
        /// </summary>
        private bool waitingToRestorePlayerCollisions;
        /// <summary>
        /// The object currently reparented under restPos, plus the parent and sibling index needed
        /// to put it back.
        /// </summary>
        private Transform gloveParentedObject;
        private Transform heldObjectOriginalParent;
        private int heldObjectOriginalSiblingIndex;

        /// <summary>
        /// These hashes are public so state objects can pass them to PlayGloveAnimation. The two
        /// hold hashes stay private and are chosen through PlayHoldAnimation.
        /// </summary>
        [HideInInspector] public int emptyHash;
        [HideInInspector] public int idleHash;
        [HideInInspector] public int chargeHash;
        [HideInInspector] public int attractHash;
        [HideInInspector] public int blastHash;
        [HideInInspector] public int blastProjectileHash;
        private int holdHash;
        private int largeHoldHash;
        /// <summary>
        /// Fixed buffers of 16 for the non-allocating physics queries. Hits beyond 16 are not
        /// reported.
        /// </summary>
        private readonly RaycastHit[] detectionHits = new RaycastHit[16];
        private readonly Collider[] secondaryBuffer = new Collider[16];
        private readonly HashSet<Rigidbody> pulledSecondaryBodies = new HashSet<Rigidbody>();
        /// <summary>
        /// Records state hashes already warned about, so each missing state logs once per component
        /// lifetime.
        /// </summary>
        private readonly HashSet<int> warnedMissingAnimationStates = new HashSet<int>();
        private readonly RaycastHit[] physicalProjectileAimHits = new RaycastHit[16];

        public bool CanAttractObject { get => canAttract; set => canAttract = value; }
        public bool EnterAttract { get => enterAttract; set => enterAttract = value; }
        public bool EnterCharge { get => enterCharge; set => enterCharge = value; }
        public float EquipWaitTime => equipWaitTime;
        public float AttractionSteeringAcceleration => attractionSteeringAcceleration;
        public float MinimumAttractionVelocity => minimumAttractionVelocity;
        public float InitialAttractionVelocity => initialAttractionVelocity;
        public float FullAttractionVelocityDistance => fullAttractionVelocityDistance;
        public float AttractionCruiseVelocity => attractionCruiseVelocity;
        public float AttractionSlowdownRate => attractionSlowdownRate;
        public float ArcPeakPosition => arcPeakPosition;
        public float ArcHeightPerMeter => arcHeightPerMeter;
        public float MinimumArcHeight => minimumArcHeight;
        public float MaximumArcHeight => maximumArcHeight;
        public float MinimumAttractionSpin => minimumAttractionSpin;
        public float MaximumAttractionSpin => maximumAttractionSpin;
        public float RestDistance => restDistance;
        public float HoldLerpSpeed => holdLerpSpeed;
        public float HoldSpinSpeed => holdSpinSpeed;
        public float HoldBobAmplitude => holdBobAmplitude;
        public float HoldBobFrequency => holdBobFrequency;
        /// <summary>
        /// An inactive held object counts as unusable even though heldObject is still set.
        /// </summary>
        public bool HasUsableHeldObject => heldObject != null && heldObject.activeInHierarchy;
        public bool DualBladeEquipped =>
            arsenal != null && arsenal.currentMode == Arsenal.WeaponMode.DualBlade;
        public bool DualBladePerfectParryActive =>
            DualBladeEquipped &&
            arsenal.dualBladeStateMachine != null &&
            arsenal.dualBladeStateMachine.isParryWindowActive;
        public float BaseballBatDistance => baseballBatDistance;
        public float BaseballHoldForgivenessDuration => baseballHoldForgivenessDuration;
        public bool GloveRaised => raiseAmount >= 0.99f;
        public bool GloveLowered => raiseAmount <= 0.01f;
        /// <summary>
        /// Stays true after unequipping until lowering finishes, which takes about 1/6 s at the
        /// default raiseSpeed.
        /// </summary>
        public bool OccupiesLeftHand => gloveEquipped || !GloveLowered;

        /// <summary>
        /// The arm-override lookup and all hash setup run before the first state is created and
        /// entered, so the layer index and hashes are ready for anything that state does on entry.
        /// The parry-defense lookup tries this object first, then the player's children, including
        /// inactive ones.
        /// </summary>
        private void Awake()
        {
            playerCamera = Camera.main;
            arsenal = GetComponent<Arsenal>();
            if (camStateMachine == null && player != null) camStateMachine = player.GetComponent<CamStateMachine>();
            if (dualBladeParryDefense == null) dualBladeParryDefense = GetComponent<DualBladeParryDefense>();
            if (dualBladeParryDefense == null && player != null)
                dualBladeParryDefense = player.GetComponentInChildren<DualBladeParryDefense>(true);
            detectionMpb = new MaterialPropertyBlock();
            if (blastShake == null) blastShake = GetComponent<CinemachineImpulseSource>();
            if (attractShake == null) attractShake = GetComponent<CinemachineImpulseSource>();

            emptyHash = Animator.StringToHash("empty_Glove");
            idleHash = Animator.StringToHash("idle_Glove");
            chargeHash = Animator.StringToHash("charge_blast_Glove");
            blastHash = Animator.StringToHash("blast_Glove");
            holdHash = Animator.StringToHash(smallHoldAnimationState);
            largeHoldHash = Animator.StringToHash(largeHoldAnimationState);
            attractHash = Animator.StringToHash("attract_Glove");
            blastProjectileHash = Animator.StringToHash("blast_projectile_Glove");

            InitializeArmOverride();
            states = new GloveStateFactory(this);
            CurrentState = states.Unequipped();
            CurrentState.EnterState();
        }

        /// <summary>
        /// The order is deliberate. Detection runs first so the state update sees this frame's
        /// target and canAttract, the arm blend follows the state's equip changes, and gestures are
        /// consumed last so each one is seen by exactly one frame. While suppressed, gestures are
        /// still consumed so they do not accumulate.
        /// </summary>
        private void Update()
        {
            if (gameplaySuppressed)
            {
                InputManager.Instance?.ConsumeGloveGestures();
                return;
            }

            canAttract = ObjectDetection();
            UpdateDetectionTint();

            CurrentState.UpdateStates();
            UpdateArmOverride();
            currentStateText = CurrentState.GetType().Name;
            currentSubstateText = CurrentState.CurrentSubstate()?.GetType().Name ?? "None";

            if (InputManager.Instance != null)
                InputManager.Instance.ConsumeGloveGestures();
        }
        
        private void FixedUpdate()
        {
            if (gameplaySuppressed)
            {
                return;
            }

            CurrentState?.FixedUpdateStates();
        }

        /// <summary>
        /// Repeated calls with the same value do nothing. Suppressing releases the held object with
        /// the normal drop, settles tugged bodies, restores walking speed and clears the tint, then
        /// drops the layer weight to 0 and returns the IK to its base weight. Resuming reapplies
        /// weights from raiseAmount, which did not change while Update was returning early.
        /// </summary>
        public void SetGameplaySuppressed(bool suppressed)
        {
            if (gameplaySuppressed == suppressed)
            {
                return;
            }

            gameplaySuppressed = suppressed;
            if (suppressed)
            {
                BlastWindow = false;
                canAttract = false;
                ClearChargeSlow();
                SettleSecondaryObjects();
                ReleaseHeldObject();
                ClearDetectionTint();
                InputManager.Instance?.ConsumeGloveGestures();

                if (armsAnimator != null && gloveLayerIndex >= 0)
                    armsAnimator.SetLayerWeight(gloveLayerIndex, 0f);
                if (leftHandIK != null) leftHandIK.weight = baseLeftHandWeight;
            }
            else
            {
                if (armsAnimator != null && gloveLayerIndex >= 0)
                    armsAnimator.SetLayerWeight(gloveLayerIndex, raiseAmount);
                if (leftHandIK != null)
                    leftHandIK.weight = Mathf.Lerp(baseLeftHandWeight, 0f, raiseAmount);
            }
        }

        public void StartBlast() => BlastWindow = true;
        public void EndBlast() => BlastWindow = false;

        // ---- Detection ----

        public bool ObjectDetection()
        {
            detectedObject = null;
            // No target is sought while holding or during the post-drop delay.
            if (heldObject != null || waitingToRestorePlayerCollisions) return false;
            if (playerCamera == null) playerCamera = Camera.main;
            if (playerCamera == null) return false;

            Vector3 o = playerCamera.transform.position;
            Vector3 d = playerCamera.transform.forward;
            if (Physics.Raycast(o, d, out RaycastHit hit, detectDistance, attractableLayer, QueryTriggerInteraction.Collide))
            {
                detectedObject = GetDetectedObject(hit);
                return detectedObject != null && heldObject == null;
            }

            int hitCount = Physics.SphereCastNonAlloc(o, castRadius, d, detectionHits, detectDistance,
                attractableLayer, QueryTriggerInteraction.Collide);
            float bestLateralSqrDistance = float.PositiveInfinity;
            float bestForwardDistance = float.PositiveInfinity;
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit candidateHit = detectionHits[i];
                GameObject candidate = GetDetectedObject(candidateHit);
                if (candidate == null) continue;

                Vector3 center = candidateHit.collider.bounds.center;
                // Projects the centre onto the aim line, clamped to the cast length, so the
                // lateral distance is measured to the nearest point of the segment actually swept.
                float forwardDistance = Mathf.Clamp(Vector3.Dot(center - o, d), 0f, detectDistance);
                Vector3 centerline = o + d * forwardDistance;
                float lateralSqrDistance = (center - centerline).sqrMagnitude;
                bool closerToCenter = lateralSqrDistance < bestLateralSqrDistance;
                bool equalLateralNearerPlayer = Mathf.Approximately(lateralSqrDistance, bestLateralSqrDistance) &&
                                                forwardDistance < bestForwardDistance;
                if (!closerToCenter && !equalLateralNearerPlayer)
                    continue;

                bestLateralSqrDistance = lateralSqrDistance;
                bestForwardDistance = forwardDistance;
                detectedObject = candidate;
            }

            return detectedObject != null && heldObject == null;
        }

        /// <summary>
        /// A hit on a child collider resolves to the GameObject that owns the rigidbody, so
        /// compound objects count as one target.
        /// </summary>
        private static GameObject GetDetectedObject(RaycastHit hit)
        {
            if (hit.rigidbody != null) return hit.rigidbody.gameObject;
            return hit.collider != null ? hit.collider.gameObject : null;
        }

        private void UpdateDetectionTint()
        {
            if (gloveEquipped && detectedObject != null && heldObject == null)
            {
                ApplyDetectionTint(detectedObject);
            }
            else
            {
                ClearDetectionTint();
            }
        }

        /// <summary>
        /// Only the first Renderer found in the target's children is tinted. Returning early when
        /// it is already tinted avoids re-reading the material every frame. Clearing first removes
        /// the tint from the previous target before the new one is set.
        /// </summary>
        private void ApplyDetectionTint(GameObject target)
        {
            Renderer r = target.GetComponentInChildren<Renderer>();
            if (r == null)
            {
                ClearDetectionTint();
                return;
            }
            if (r == tintedRenderer) return;

            ClearDetectionTint();

            // MaterialPropertyBlock overrides per-renderer, so it must drive the
            // property the material's shader actually reads (URP _BaseColor vs Standard _Color).
            Material mat = r.sharedMaterial;
            // White is used as the base when the material exposes neither colour property.
            Color baseColor = Color.white;
            if (mat != null)
            {
                if (mat.HasProperty(BaseColorId)) baseColor = mat.GetColor(BaseColorId);
                else if (mat.HasProperty(ColorId)) baseColor = mat.GetColor(ColorId);
            }

            Color tint = Color.Lerp(baseColor, detectionTint, detectionTintStrength);
            detectionMpb.Clear();
            detectionMpb.SetColor(BaseColorId, tint);
            detectionMpb.SetColor(ColorId, tint);
            r.SetPropertyBlock(detectionMpb);
            tintedRenderer = r;
        }

        private void ClearDetectionTint()
        {
            // Passing null removes the per-renderer override and restores the material's own
            // colours.
            if (tintedRenderer != null) tintedRenderer.SetPropertyBlock(null);
            tintedRenderer = null;
        }

        // ---- Attraction feedback (shake + secondary collection) ----

        /// <summary>
        /// Pull additional consumables within reach toward the given position. Each
        /// pulled body is tracked so SettleSecondaryObjects can damp it back down.
        /// </summary>
        public void PullSecondaryObjects(GameObject primary, Vector3 towardPosition)
        {
            if (primary == null || secondaryAttractionForce <= 0f)
            {
                return;
            }

            int hitCount = Physics.OverlapSphereNonAlloc(
                playerCamera != null ? playerCamera.transform.position : transform.position,
                detectDistance, secondaryBuffer, attractableLayer, QueryTriggerInteraction.Collide);
            for (int i = 0; i < hitCount; i++)
            {
                Rigidbody body = secondaryBuffer[i] != null ? secondaryBuffer[i].attachedRigidbody : null;
                if (body == null) continue;
                GameObject other = body.gameObject;
                if (other == primary || other == heldObject) continue;
                if (body.isKinematic) continue;

                // Falloff by distance from the primary.
                float d = Vector3.Distance(body.position, primary.transform.position);
                // Linear falloff with distance from the primary. With detectDistance 9, a body 3 m
                // away gets a factor of 0.667, which is about 8 m/s² at the default force.
                float falloff = Mathf.Clamp01(1f - d / detectDistance);
                if (falloff <= 0f) continue;

                Vector3 pull = (towardPosition - body.position).normalized;
                body.AddForce(pull * (secondaryAttractionForce * falloff), ForceMode.Acceleration);
                // The set ignores duplicates, so each body is damped only once by
                // SettleSecondaryObjects.
                pulledSecondaryBodies.Add(body);
            }
        }

        /// <summary>
        /// Trailing-off after a pull ends: damp the momentum of tugged non-primary
        /// objects so they settle instead of whipping toward the player.
        /// They fall nearby and can be detected/attracted again later.
        /// </summary>
        public void SettleSecondaryObjects()
        {
            // Bodies destroyed or made kinematic since the pull are skipped. The set is emptied
            // afterwards either way.
            foreach (Rigidbody body in pulledSecondaryBodies)
            {
                if (body == null || body.isKinematic) continue;
                // Keep the actual held object out of this damping pass.
                if (heldObject != null && body.gameObject == heldObject) continue;
                body.linearVelocity *= secondarySettleDamping;
            }
            pulledSecondaryBodies.Clear();
        }

        /// <summary>
        /// A negative duration (the default) selects animationCrossFadeDuration.
        /// </summary>
        public void PlayGloveAnimation(int stateHash, float crossFadeDuration = -1f)
        {
            float duration = crossFadeDuration >= 0f ? crossFadeDuration : animationCrossFadeDuration;
            CrossFadeGloveAnimation(stateHash, duration);
        }

        /// <summary>
        /// The large pose uses the large state. Any other pose, or a large state missing from the
        /// layer, falls back to the small state.
        /// </summary>
        public void PlayHoldAnimation(GloveHoldPose holdPose)
        {
            if (armsAnimator == null || gloveLayerIndex < 0)
            {
                return;
            }

            int stateHash = holdPose == GloveHoldPose.Large
                ? largeHoldHash
                : holdHash;

            // Existing projects can continue using the original Small state until
            // the new state exists on the Glove layer.
            if (!armsAnimator.HasState(gloveLayerIndex, stateHash))
            {
                stateHash = holdHash;
            }

            CrossFadeGloveAnimation(stateHash, animationCrossFadeDuration);
        }

        /// <summary>
        /// Returns false without touching the animator when the layer is missing or the state is
        /// not on it. A zero fixed-time offset starts the target state from its beginning, and the
        /// duration is floored at 0.
        /// </summary>
        private bool CrossFadeGloveAnimation(int stateHash, float duration)
        {
            if (armsAnimator == null || gloveLayerIndex < 0)
            {
                return false;
            }

            // Skip states missing from the glove layer, warning once per state.
            if (!armsAnimator.HasState(gloveLayerIndex, stateHash))
            {
                if (warnedMissingAnimationStates.Add(stateHash))
                {
                    Debug.LogWarning(
                        $"[{nameof(GloveStateMachine)}] Animator state hash " +
                        $"'{stateHash}' was not found on layer " +
                        $"'{gloveLayerName}'.",
                        this);
                }

                return false;
            }

            armsAnimator.CrossFadeInFixedTime(
                stateHash,
                Mathf.Max(0f, duration),
                gloveLayerIndex,
                0f);

            return true;
        }

        /// <summary>
        /// Mathf.Lerp clamps its factor, so a charge of 0.5 gives 1 − 0.5 × 0.55 = 0.725, and any
        /// charge above 1 gives minChargeSpeed.
        /// </summary>
        public void SetChargeSlow(float chargeNormalized)
        {
            if (player != null)
                player.ChargeSpeedMultiplier = Mathf.Lerp(1f, minChargeSpeed, chargeNormalized);
        }

        public void ClearChargeSlow()
        {
            if (player != null) player.ChargeSpeedMultiplier = 1f;
        }

        /// <summary>
        /// The projectile spawns one metre ahead of the camera, or of this transform when there is
        /// no camera, facing and moving along that forward. The player, or this object, is passed
        /// as its owner.
        /// </summary>
        public void SpawnBlast(float chargeNormalized)
        {
            chargeNormalized = Mathf.Clamp01(chargeNormalized);
            if (playerCamera == null) playerCamera = Camera.main;
            Vector3 forward = playerCamera != null ? playerCamera.transform.forward : transform.forward;
            Vector3 origin = (playerCamera != null ? playerCamera.transform.position : transform.position) + forward;

            GloveBlastProjectile projectile = blastPrefab != null
                ? Instantiate(blastPrefab, origin, Quaternion.LookRotation(forward))
                : GloveBlastVisual.Create(origin, null);
            float damage = Mathf.Lerp(blastMinDamage, blastMaxDamage, chargeNormalized);
            float force = Mathf.Lerp(blastMinForce, blastMaxForce, chargeNormalized);
            projectile.Launch(forward * blastSpeed, chargeNormalized, damage, force,
                player != null ? player.gameObject : gameObject);

            // Recoil kick opposite the aim, scaled by charge.
            if (blastShake != null)
                blastShake.GenerateImpulse(-forward * Mathf.Lerp(blastMinShake, blastMaxShake, chargeNormalized));
        }

        // ---- Feel: mass-scaled camera shake ----

        /// <summary>
        /// Camera kick whose strength scales with how heavy the object is: heavier
        /// objects shake more. minShake at ~0 mass, maxShake at Shake Mass For Max.
        /// </summary>
        public void ShakeGlove(float mass)
        {
            // The attract shake is skipped when no impulse source was assigned or found.
            if (!attractShake) return;
            float t = Mathf.Clamp01(mass / shakeMassForMax);
            float shake = Mathf.Lerp(minShake, maxShake, t);
            // Cinemachine impulse: put the shake magnitude in the direction vector so
            // AmplitudeGain stays 1 regardless of object mass.
            attractShake.GenerateImpulse(Camera.main.transform.forward * shake);
        }

        /// <summary>
        /// Forwards to the camera state machine when one was found. Otherwise it does nothing.
        /// </summary>
        public void PlayObjectCatchFovKick()
        {
            camStateMachine?.PlayObjectCatchFovKick();
        }

        // ---- Held-object collider pass-through ----

        /// <summary>
        /// Suppresses contact constraints between the held object and the owning
        /// player. Scene and environment collisions are deliberately unchanged.
        /// </summary>
        public void IgnoreHeldObjectPlayerCollisions()
        {
            RestoreHeldObjectPlayerCollisions();
            if (heldObject == null) return;

            GameObject playerRoot = player != null ? player.gameObject : gameObject;
            Collider[] heldColliders = heldObject.GetComponentsInChildren<Collider>(true);
            Collider[] playerColliders = playerRoot.GetComponentsInChildren<Collider>(true);

            foreach (Collider heldCollider in heldColliders)
            {
                if (heldCollider == null || heldCollider.isTrigger) continue;
                foreach (Collider playerCollider in playerColliders)
                {
                    if (playerCollider == null || playerCollider == heldCollider ||
                        playerCollider.isTrigger)
                    {
                        continue;
                    }

                    bool wasIgnored = Physics.GetIgnoreCollision(heldCollider, playerCollider);
                    heldPlayerCollisionIgnores.Add(new CollisionIgnoreRecord
                    {
                        heldCollider = heldCollider,
                        playerCollider = playerCollider,
                        wasIgnored = wasIgnored
                    });
                    if (!wasIgnored)
                    {
                        Physics.IgnoreCollision(heldCollider, playerCollider, true);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs whose colliders have since been destroyed are skipped, but all records are dropped
        /// regardless.
        /// </summary>
        public void RestoreHeldObjectPlayerCollisions()
        {
            foreach (CollisionIgnoreRecord record in heldPlayerCollisionIgnores)
            {
                if (record.heldCollider != null && record.playerCollider != null)
                {
                    Physics.IgnoreCollision(record.heldCollider, record.playerCollider, record.wasIgnored);
                }
            }

            heldPlayerCollisionIgnores.Clear();
        }

        // ---- Hold / release ----

        public void AttachHeldObjectToGlove()
        {
            RestoreHeldObjectHierarchy();
            if (heldObject == null || restPos == null)
            {
                return;
            }

            gloveParentedObject = heldObject.transform;
            heldObjectOriginalParent = gloveParentedObject.parent;
            heldObjectOriginalSiblingIndex = gloveParentedObject.GetSiblingIndex();
            gloveParentedObject.SetParent(restPos.transform, true);
        }

        /// <summary>
        /// The object goes back under its original parent at the original sibling index, again
        /// keeping its world pose.
        /// </summary>
        public void RestoreHeldObjectHierarchy()
        {
            Transform parentedObject = gloveParentedObject;
            Transform originalParent = heldObjectOriginalParent;
            int siblingIndex = heldObjectOriginalSiblingIndex;

            // Clear state before reparenting so OnDisable cannot restore the same
            // object a second time.
            gloveParentedObject = null;
            heldObjectOriginalParent = null;
            heldObjectOriginalSiblingIndex = 0;

            if (parentedObject == null)
            {
                return;
            }

            parentedObject.SetParent(originalParent, true);
            parentedObject.SetSiblingIndex(siblingIndex);
        }

        /// <summary>
        /// Unlike a drop, player collisions come back immediately and detection can resume on the
        /// next frame.
        /// </summary>
        public void ClearLostHeldObject()
        {
            RestoreHeldObjectHierarchy();
            heldObject = null;
            RestoreHeldObjectPlayerCollisions();
        }

        /// <summary>
        /// A running restore coroutine is stopped, so a second drop restarts the full delay. The
        /// ignore records stay in place until the coroutine finishes, letting the dropped object
        /// pass through the player for postDropCollisionDelay seconds.
        /// </summary>
        public void DropHeldObjectWithCollisionDelay()
        {
            RestoreHeldObjectHierarchy();
            heldObject = null;
            if (restorePlayerCollisionsCoroutine != null)
            {
                StopCoroutine(restorePlayerCollisionsCoroutine);
            }

            if (postDropCollisionDelay <= 0f)
            {
                waitingToRestorePlayerCollisions = false;
                RestoreHeldObjectPlayerCollisions();
                restorePlayerCollisionsCoroutine = null;
                return;
            }

            waitingToRestorePlayerCollisions = true;
            restorePlayerCollisionsCoroutine =
                StartCoroutine(RestorePlayerCollisionsAfterDelay());
        }

        /// <summary>
        /// The object is placed dropForwardOffset ahead of restPos along the camera forward and
        /// given the player's velocity plus a small forward push. For example, a player moving
        /// forward at 5 m/s with the defaults gives 5 + 1.5 = 6.5 m/s, and any spin is removed.
        /// </summary>
        public void ReleaseHeldObject()
        {
            RestoreHeldObjectHierarchy();
            if (heldObject != null)
            {
                Rigidbody rb = heldObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    if (playerCamera == null) playerCamera = Camera.main;
                    Vector3 forward = playerCamera != null ? playerCamera.transform.forward : transform.forward;
                    Vector3 startPos = restPos != null ? restPos.transform.position : rb.position;
                    Vector3 playerVel = player != null && player.rb != null ? player.rb.linearVelocity : Vector3.zero;
                    rb.position = startPos + forward * dropForwardOffset;
                    rb.linearVelocity = (playerVel * playerVelocityInheritance) + (forward * dropForwardVelocity);
                    rb.angularVelocity = Vector3.zero;
                }
            }

            DropHeldObjectWithCollisionDelay();
        }

        public void LaunchHeldObjectForward()
        {
            LaunchHeldObject();
        }

        /// <summary>
        /// The feedback position is captured before launching, because the launch clears
        /// heldObject. The FOV kick and parry audio play only when the launch actually applied a
        /// velocity.
        /// </summary>
        public void LaunchHeldObjectAsBaseball()
        {
            Vector3 feedbackOrigin = transform.position;
            if (heldObject != null)
            {
                Rigidbody feedbackRb = heldObject.GetComponent<Rigidbody>();
                feedbackOrigin = feedbackRb != null
                    ? feedbackRb.worldCenterOfMass
                    : heldObject.transform.position;
            }

            if (LaunchHeldObject())
            {
                camStateMachine?.PlayBaseballFovKick();
                dualBladeParryDefense?.PlayBaseballPerfectParryAudio(feedbackOrigin);
            }
        }

        /// <summary>
        /// The object is always dropped with the collision delay, even when it has no rigidbody or
        /// the launch fails.
        /// </summary>
        private bool LaunchHeldObject()
        {
            RestoreHeldObjectHierarchy();
            bool didLaunch = false;
            if (heldObject != null)
            {
                Rigidbody rb = heldObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    didLaunch = LaunchGloveControlledRigidbody(rb);
                }
            }

            DropHeldObjectWithCollisionDelay();
            return didLaunch;
        }

        /// <summary>
        /// Aims from the body's centre of mass and makes it dynamic, and cancels any curved flight
        /// before setting velocity. When the speed or direction is near zero it returns false, but
        /// the body has already been made non-kinematic. On success it arms impact damage for the
        /// owner and shakes the camera by mass.
        /// </summary>
        private bool LaunchGloveControlledRigidbody(Rigidbody body)
        {
            if (body == null) return false;
            if (playerCamera == null) playerCamera = Camera.main;

            Vector3 launchDirection = GetPhysicalProjectileAimDirection(
                body.worldCenterOfMass,
                body.gameObject);
            body.isKinematic = false;

            CurvedRigidbodyFlight flight = body.GetComponent<CurvedRigidbodyFlight>();
            if (flight != null)
                flight.CancelFlight();

            if (dualBladeLaunchSpeed <= Mathf.Epsilon ||
                launchDirection.sqrMagnitude <= Mathf.Epsilon)
            {
                return false;
            }

            body.linearVelocity = launchDirection * dualBladeLaunchSpeed;
            body.angularVelocity = Random.insideUnitSphere * dualBladeLaunchSpin;

            VelocityImpactDamageSource impactDamageSource =
                body.GetComponent<VelocityImpactDamageSource>();
            if (impactDamageSource != null)
            {
                GameObject owner = player != null ? player.gameObject : gameObject;
                impactDamageSource.Arm(owner);
            }

            ShakeGlove(body.mass);
            return true;
        }

        /// <summary>
        /// Validates that a collider belongs to the glove-controlled object by identity.
        /// Name, tag, and layer patterns are intentionally ignored.
        /// </summary>
        public bool OwnsControlledObject(Collider candidate)
        {
            if (heldObject == null || candidate == null)
            {
                return false;
            }

            if (candidate.attachedRigidbody != null &&
                candidate.attachedRigidbody.gameObject == heldObject)
            {
                return true;
            }

            Transform heldRoot = heldObject.transform;
            return candidate.transform == heldRoot ||
                   candidate.transform.IsChildOf(heldRoot);
        }

        /// <summary>
        /// A ray from the camera finds the nearest hit that does not belong to the projectile, this
        /// object or the player. The projectile then flies from its own origin toward that point,
        /// so an object held off-centre converges on the crosshair. With no valid hit the point
        /// lies physicalProjectileAimDistance ahead, and a zero-length direction falls back to the
        /// camera forward.
        /// </summary>
        private Vector3 GetPhysicalProjectileAimDirection(
            Vector3 projectileOrigin,
            GameObject projectileObject)
        {
            if (playerCamera == null) playerCamera = Camera.main;
            Vector3 cameraOrigin = playerCamera != null
                ? playerCamera.transform.position
                : transform.position;
            Vector3 cameraForward = playerCamera != null
                ? playerCamera.transform.forward
                : transform.forward;

            Vector3 aimPoint = cameraOrigin + cameraForward * physicalProjectileAimDistance;
            int hitCount = Physics.RaycastNonAlloc(
                cameraOrigin,
                cameraForward,
                physicalProjectileAimHits,
                physicalProjectileAimDistance,
                physicalProjectileAimLayers,
                QueryTriggerInteraction.Ignore);

            float nearestDistance = Mathf.Infinity;
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = physicalProjectileAimHits[i];
                if (hit.collider == null ||
                    IsPhysicalProjectileAimIgnored(hit.collider, projectileObject))
                {
                    continue;
                }

                // Results are unordered; keep only the nearest valid intersection.
                if (hit.distance >= nearestDistance)
                    continue;

                nearestDistance = hit.distance;
                aimPoint = hit.point;
            }

            Vector3 direction = aimPoint - projectileOrigin;
            return direction.sqrMagnitude > Mathf.Epsilon
                ? direction.normalized
                : cameraForward;
        }

        private bool IsPhysicalProjectileAimIgnored(
            Collider candidate,
            GameObject projectileObject)
        {
            if (candidate == null)
            {
                return true;
            }

            if (IsColliderPartOf(candidate, projectileObject) ||
                IsColliderPartOf(candidate, gameObject))
            {
                return true;
            }

            return player != null && IsColliderPartOf(candidate, player.gameObject);
        }

        /// <summary>
        /// Matches the root itself or any of its descendants. A null root matches nothing.
        /// </summary>
        private static bool IsColliderPartOf(Collider candidate, GameObject root)
        {
            return root != null &&
                   (candidate.gameObject == root ||
                    candidate.transform.IsChildOf(root.transform));
        }

        /// <summary>
        /// The restore runs only after the wait, and the flag that blocks detection is cleared only
        /// once it is done.
        /// </summary>
        private System.Collections.IEnumerator RestorePlayerCollisionsAfterDelay()
        {
            yield return new WaitForSeconds(postDropCollisionDelay);
            RestoreHeldObjectPlayerCollisions();
            waitingToRestorePlayerCollisions = false;
            restorePlayerCollisionsCoroutine = null;
        }

        /// <summary>
        /// When no IK constraint is assigned, the first TwoBoneIKConstraint under the animator
        /// whose GameObject is named "LeftHandIK" is used, including inactive ones.
        /// </summary>
        private void InitializeArmOverride()
        {
            if (armsAnimator == null)
            {
                Debug.LogWarning($"[{nameof(GloveStateMachine)}] No Arms Animator assigned.");
                return;
            }

            gloveLayerIndex = armsAnimator.GetLayerIndex(gloveLayerName);
            if (gloveLayerIndex < 0)
            {
                Debug.LogWarning($"[{nameof(GloveStateMachine)}] Animator layer '{gloveLayerName}' was not found.");
            }

            if (leftHandIK == null)
            {
                foreach (TwoBoneIKConstraint constraint in armsAnimator.GetComponentsInChildren<TwoBoneIKConstraint>(true))
                {
                    if (constraint.gameObject.name == "LeftHandIK")
                    {
                        leftHandIK = constraint;
                        break;
                    }
                }
            }

            if (leftHandIK != null)
                baseLeftHandWeight = leftHandIK.weight;
            else
                Debug.LogWarning($"[{nameof(GloveStateMachine)}] LeftHandIK constraint was not found.");
        }
        
        /// <summary>
        /// At raiseSpeed 6 and 60 fps, raiseAmount moves 0.1 per frame. Mid-blend at 0.5 with a
        /// base weight of 1, the IK weight is 0.5, so the left hand hands over to the glove layer
        /// gradually. The empty state plays only once the arm is fully lowered.
        /// </summary>
        private void UpdateArmOverride()
        {
            float target = gloveEquipped ? 1f : 0f;
            raiseAmount = Mathf.MoveTowards(raiseAmount, target, raiseSpeed * Time.deltaTime);
            if (armsAnimator != null && gloveLayerIndex >= 0)
                armsAnimator.SetLayerWeight(gloveLayerIndex, raiseAmount);
            if (leftHandIK != null)
                leftHandIK.weight = Mathf.Lerp(baseLeftHandWeight, 0f, raiseAmount);

            if (unequippedAnimationPending && raiseAmount <= 0f)
            {
                PlayGloveAnimation(emptyHash);
                unequippedAnimationPending = false;
            }
        }
        
        /// <summary>
        /// Unequipping always re-arms the pending empty animation, even if the glove was already
        /// unequipped. The equipped flag is mirrored to the input singleton and blade models are
        /// refreshed.
        /// </summary>
        public void SetEquipped(bool equipped)
        {
            gloveEquipped = equipped;
            unequippedAnimationPending = !equipped;
            arsenal?.dualBladeStateMachine?.RefreshBladeModels();
            if (InputManager.Instance != null) InputManager.Instance.gloveEquipped = equipped;
        }

        /// <summary>
        /// Undoes the reparenting, stops any pending delayed restore and restores collisions at
        /// once, clears the detection flag, and removes the tint, so disabling the component leaves
        /// no held-object side effects behind.
        /// </summary>
        private void OnDisable()
        {
            RestoreHeldObjectHierarchy();
            if (restorePlayerCollisionsCoroutine != null)
            {
                StopCoroutine(restorePlayerCollisionsCoroutine);
                restorePlayerCollisionsCoroutine = null;
            }
            waitingToRestorePlayerCollisions = false;
            RestoreHeldObjectPlayerCollisions();
            ClearDetectionTint();
        }
    }
}
