/*
 * Runs a dual-blade weapon for the player. It keeps a small state machine whose states come from a
 * factory, and it drives Animator cross-fades. It accepts animation events only when they match
 * the animation it last requested. It also tracks per-swing damage windows and hit targets,
 * manages dash charges that it publishes as a player resource, and saves or loads the owned blade
 * by catalog ID. Awake resolves sibling and player references and enters Idle. Update keeps the
 * blade models visible or hidden, then ticks dash recharge and the current state unless gameplay
 * is suppressed or locked. Pickup, SetupDualBlade and SetupAfterLoad activate the owned blade, and
 * Despawn tears it down.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using UnityEngine.Serialization;

namespace Sytatia
{
    /// <summary>
    /// Sibling components such as Arsenal, GloveStateMachine, DualBladeDriver and GunStateMachine
    /// are fetched with plain GetComponent, so a single instance per GameObject keeps those lookups
    /// unambiguous.
    /// </summary>
    [DisallowMultipleComponent]
    [UnityEngine.Scripting.APIUpdating.MovedFrom(
        true,
        "Sytatia",
        "Sytatia.Core",
        "KatanaStateMachine")]
    public class DualBladeStateMachine :
        MonoBehaviour,
        IParryReactionReceiver,
        IPlayerResourceSource
    {
        #region Debug (read-only)
        /// <summary>
        /// Rewritten at the end of every Update that is not cut short, with the type name of the
        /// current state.
        /// </summary>
        [Header("Debug (read-only)")]
        public string currentStateText;
        #endregion

        #region State Machine & Attributes
        [HideInInspector] public Arsenal arsenal;
        [FormerlySerializedAs("katanaDriver")]
        [HideInInspector] public DualBladeDriver dualBladeDriver;
        #region Player
        /// <summary>
        /// Awake calls GetComponent on this reference with no null check, so it must be assigned in
        /// the inspector before the component wakes.
        /// </summary>
        [Header("State Machines")]
        public GameObject player;
        [HideInInspector] public PlayerStateMachine stateMachine;
        [HideInInspector] public CamStateMachine camStateMachine;
        [HideInInspector] public PlayerCrosshair crosshair;
        #endregion

        #region Parry Stuff
        [Space]
        [Header("Parry")]
        public float parryWindow = 0.2f;
        public bool isParryWindowActive = false;
        /// <summary>
        /// Holds the running window coroutine so that a repeated StartParry or EndDefenseAnimation
        /// can stop it before the timer runs out.
        /// </summary>
        private Coroutine parryWindowCoroutine = null;
        public float timeSlowRate = 0.1f;
        #endregion

        #region Cinemachine Stuff
        [Space]
        [Header("Cinemachine Required")]
        public CinemachineImpulseSource camShake;
        [Space]
        [Header("Camera")]
        public float camSlowdown = 0.02f;
        #endregion

        #region Animation Rigging 
        /// <summary>
        /// Set to full weight whenever a blade is set up or restored after loading.
        /// </summary>
        [Header("Animation Rigging Required")]
        public Rig handIK;
        #endregion

        #region DualBlades
        [Space]
        [FormerlySerializedAs("KatanaScriptable")]
        public DualBladeScriptableObject DualBladeScriptable;
        #endregion

        [Header("Save/Load Catalog")]
        [Tooltip("Every dualBlade asset that can be restored from a save file. IDs must be unique.")]
        [FormerlySerializedAs("katanaCatalog")]
        [SerializeField] private List<DualBladeScriptableObject> dualBladeCatalog = new List<DualBladeScriptableObject>();
        /// <summary>
        /// Maps blade ID to asset. It is filled from the serialized catalog, and when two entries
        /// share an ID the later one wins.
        /// </summary>
        readonly Dictionary<int, DualBladeScriptableObject> dualBladeCatalogLookup = new Dictionary<int, DualBladeScriptableObject>();

        #region Animation
        [Header("Animation")]
        [FormerlySerializedAs("Katana")]
        [SerializeField] private GameObject rightBladeModel;
        [SerializeField] private GameObject leftBladeModel;
        public GameObject RightBladeModel => rightBladeModel;
        public GameObject LeftBladeModel => leftBladeModel;
        public Animator anim;
        /// <summary>
        /// Animation requested by the last successful PlayDualBladeAnimation.
        /// ResetCombatPresentation sets it to null, which makes AcceptAnimationEvent reject every
        /// event until a new animation is played.
        /// </summary>
        DualBladeAnimationType? activeAnimationType;
        int activeAnimationHash;
        int activeAnimationLayer;
        /// <summary>
        /// Hash keys of missing layers or states that have already been logged, so each problem
        /// warns only once per component.
        /// </summary>
        readonly HashSet<int> warnedMissingAnimationStates = new HashSet<int>();
        #endregion
        #endregion

        #region Methods
        #region Physics
        [FormerlySerializedAs("ActiveKatanaScriptable")]
        public DualBladeScriptableObject ActiveDualBladeScriptable;
        GloveStateMachine gloveStateMachine;
        /// <summary>
        /// Latched by BeginBladeAttack for the length of one swing. RefreshBladeModels drops it if
        /// the left hand stops being available mid-swing.
        /// </summary>
        bool attackUsesLeftBlade;
        /// <summary>
        /// Targets already hit during the current swing. It is cleared when a swing begins and on
        /// combat reset.
        /// </summary>
        readonly HashSet<GameObject> attackTargets = new HashSet<GameObject>();

        [Header("Slash Feedback")]
        [Tooltip("Optional origin for swing VFX. Defaults to the active dualBlade model transform.")]
        [SerializeField] private Transform slashFeedbackOrigin;
        [Tooltip("Optional second swing-VFX origin on the left blade. No extra audio; unused during glove actions. Leave empty for one effect for the pair.")]
        [SerializeField] private Transform leftSlashFeedbackOrigin;
        [Tooltip("Audio source used for local dualBlade swing and attacker-parried cues. Falls back to an AudioSource on the arms or player.")]
        [FormerlySerializedAs("katanaFeedbackAudioSource")]
        [SerializeField] private AudioSource dualBladeFeedbackAudioSource;

        /// <summary>
        /// Incremented once per BeginBladeAttack, so each swing gets a distinct number. Being a
        /// uint, it wraps to 0 after its maximum.
        /// </summary>
        public uint AttackSequence { get; private set; }
        public bool AttackUsesLeftBlade => attackUsesLeftBlade;

        /// <summary>
        /// True only while this component is enabled and active, the arsenal is in DualBlade mode
        /// without gameplay suppression, and a blade is spawned.
        /// </summary>
        bool BladeModeActive =>
            enabled &&
            gameObject.activeInHierarchy &&
            arsenal != null &&
            arsenal.currentMode == Arsenal.WeaponMode.DualBlade &&
            !arsenal.GameplaySuppressed &&
            ActiveDualBladeScriptable != null;

        /// <summary>
        /// A missing glove state machine counts as a free left hand, so only the blade asset and
        /// the left model decide in that case.
        /// </summary>
        public bool LeftHandAvailable =>
            leftBladeModel != null &&
            ActiveDualBladeScriptable != null &&
            ActiveDualBladeScriptable.UseLeftBlade &&
            (gloveStateMachine == null || !gloveStateMachine.OccupiesLeftHand);

        DualBladeBaseState currentState;
        public DualBladeBaseState CurrentState { get { return currentState; } set { currentState = value; } }
        public DualBladeStateFactory states;
        #endregion

        #region Flags
        [Space]
        public bool isSlashing = false;
        public bool isParrying = false;
        public bool ableToSlashInMiddleOfAnimation = false;
        public bool fullyEquipped = false;
        #endregion

        #region Dash Resources
        [Header("Dash")]
        [SerializeField]
        private PlayerResourceDefinition dashResourceDefinition;

        [Header("Dash (read-only)")]
        [SerializeField]
        private int currentDashCharges;

        [SerializeField]
        private int airborneDashesUsed;

        readonly List<float> dashRechargeCompletionTimes = new List<float>();
        PlayerResourceRegistry playerResourceRegistry;

        public int CurrentDashCharges => currentDashCharges;
        public int AirborneDashesUsed => airborneDashesUsed;

        public PlayerResourceDefinition ResourceDefinition => dashResourceDefinition;
        public float CurrentValue => currentDashCharges;

        /// <summary>
        /// Prefers the spawned blade. It falls back to the owned asset and then to 0, so the
        /// resource UI can still report a maximum when nothing is spawned.
        /// </summary>
        public float MaximumValue
        {
            get
            {
                if (ActiveDualBladeScriptable != null)
                    return ActiveDualBladeScriptable.MaxDashCharges;

                return DualBladeScriptable != null
                    ? DualBladeScriptable.MaxDashCharges
                    : 0;
            }
        }

        public bool IsResourceAvailable => IsDashEquipped;
        public bool HasDashCharge => currentDashCharges > 0;
        public bool IsDualBladeEquipped =>
            BladeModeActive &&
            rightBladeModel != null &&
            rightBladeModel.activeInHierarchy;

        public bool IsDashEquipped => IsDualBladeEquipped;

        /// <summary>
        /// Walks from the player's current state down through each nested substate, returning true
        /// if any level is the Sprint or Dash state.
        /// </summary>
        public bool IsSprintOrDashActive
        {
            get
            {
                if (stateMachine == null || stateMachine.states == null)
                    return false;

                // Each step compares by reference with an instance from the player's state
                // factory, so the check depends on those factory calls returning the instances the
                // machine actually runs.
                for (var state = stateMachine.CurrentState; state != null; state = state.CurrentSubstate())
                {
                    if (state == stateMachine.states.Sprint() ||
                        state == stateMachine.states.Dash())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public event System.Action<IPlayerResourceSource> ResourceChanged;

        /// <summary>
        /// On the ground one charge is enough. In the air, the number of airborne dashes must also
        /// stay below MaxDashCharges. With a maximum of 2, two air dashes followed by one recharge
        /// leave 1 charge, but airborneDashesUsed is 2, so dashing stays blocked until the player
        /// lands.
        /// </summary>
        public bool CanDash
        {
            get
            {
                if (!IsDashEquipped || !HasDashCharge)
                    return false;

                return IsPlayerGrounded() || airborneDashesUsed <
                    ActiveDualBladeScriptable.MaxDashCharges;
            }
        }
        #endregion

        #region Current Attack
        [Header("Current Attack")]
        [SerializeField]
        private DualBladeAttackStrength currentAttackStrength;

        [SerializeField]
        private DualBladeSlashDirection currentSlashDirection;

        [SerializeField]
        private bool isDamageWindowActive;

        [Header("Gesture Debug (read-only)")]
        [SerializeField]
        private string lastRecognizedGesture = "None";
        [SerializeField]
        private Vector2 currentLookVelocity;
        [SerializeField]
        private float currentLookSpeed;
        [SerializeField]
        private float initialQualificationSpeed;
        [SerializeField]
        private float lastHeavyReversalSpeed;
        [SerializeField]
        private float lastReversalAlignment;
        [SerializeField]
        private bool isInitialSlashQualified;

        readonly DualBladeGestureRecognizer gestureRecognizer = new DualBladeGestureRecognizer();
        DualBladeAttackIntent pendingAttackIntent;
        bool hasPendingAttackIntent;
        bool pendingAttackIsChained;

        [HideInInspector]
        public bool selectedByArsenal;

        public DualBladeAttackStrength CurrentAttackStrength => currentAttackStrength;
        public DualBladeSlashDirection CurrentSlashDirection => currentSlashDirection;
        public bool IsDamageWindowActive => isDamageWindowActive;
        public bool IsInitialSlashQualified => gestureRecognizer.IsInitialSlashQualified;
        public Vector2 InitialSlashDirection => gestureRecognizer.InitialSlashDirection;

        /// <summary>
        /// Falls back to 0.35 seconds when no blade or parry config is present.
        /// </summary>
        public float ParriedAttackRecoveryDuration
        {
            get
            {
                var parryConfig = ActiveDualBladeScriptable != null
                    ? ActiveDualBladeScriptable.ParryConfig
                    : null;

                return parryConfig != null
                    ? parryConfig.ParriedAttackRecoveryDuration
                    : 0.35f;
            }
        }
        #endregion
        #endregion

        #region Unity Functions
        /// <summary>
        /// Resolves the player-side machines and crosshair from the player object and the rest from
        /// this GameObject. It then builds the catalog lookup before the first state enters,
        /// because LoadData and SaveData read that lookup.
        /// </summary>
        void Awake()
        {
            stateMachine = player.GetComponent<PlayerStateMachine>();
            camStateMachine = player.GetComponent<CamStateMachine>();
            crosshair = player.GetComponentInChildren<PlayerCrosshair>();
            arsenal = GetComponent<Arsenal>();
            gloveStateMachine = GetComponent<GloveStateMachine>();
            dualBladeDriver = GetComponent<DualBladeDriver>();
            ResolveFeedbackAudioSource();
            RebuildDualBladeCatalogLookup();

            //Modular State set up
            states = new DualBladeStateFactory(this);
            // Comparisons such as currentState == states.Idle() elsewhere rely on the factory
            // returning the same instance for each state.
            currentState = states.Idle();
            currentState.EnterState();

        }

        /// <summary>
        /// Clearing first makes repeated calls idempotent. Null entries are skipped, and a
        /// duplicate ID is logged before the later asset replaces the earlier one.
        /// </summary>
        void RebuildDualBladeCatalogLookup()
        {
            dualBladeCatalogLookup.Clear();

            if (dualBladeCatalog == null)
                return;

            foreach (var dualBlade in dualBladeCatalog)
            {
                if (dualBlade == null)
                    continue;

                if (dualBladeCatalogLookup.ContainsKey(dualBlade.ID))
                {
                    Debug.LogWarning(
                        $"DualBlade save catalog contains duplicate ID {dualBlade.ID} " +
                        $"('{dualBlade.name}').",
                        this);
                }

                dualBladeCatalogLookup[dualBlade.ID] = dualBlade;
            }
        }

        void Update()
        {
            // Visibility is refreshed before the early returns, so models hide or show correctly
            // even while gameplay is suppressed or locked.
            RefreshBladeModels();

            if (arsenal != null && arsenal.GameplaySuppressed)
                return;

            if (stateMachine != null && stateMachine.GameplayActionsLocked)
                return;

            // With no spawned blade, neither recharge nor states tick, and the state text still
            // records whatever state was last set.
            if (ActiveDualBladeScriptable != null)
            {
                TickDashRecharge();

                // Landing in either the Grounded or the Slope state restores the full airborne
                // dash allowance.
                if (IsPlayerGrounded())
                    airborneDashesUsed = 0;

                currentState.UpdateStates();
            }
            currentStateText = CurrentState.GetType().Name;
        }

        /// <summary>
        /// Refreshes again after every Update, so mode or glove changes made later in the frame are
        /// reflected before rendering.
        /// </summary>
        void LateUpdate()
        {
            RefreshBladeModels();
        }

        /// <summary>
        /// Keeps the right and optional left dual blade instances on independent models.
        /// </summary>
        public void RefreshBladeModels()
        {
            // If a glove takes the left hand mid-swing, the swing falls back to the right blade
            // only. This also affects damage checks and left-side feedback.
            if (isSlashing && !LeftHandAvailable)
                attackUsesLeftBlade = false;

            SetBladeVisible(
                rightBladeModel,
                BladeModeActive);

            // The left blade shows while idle, and during a swing only when that swing was started
            // with the left hand in use.
            SetBladeVisible(
                leftBladeModel,
                BladeModeActive &&
                LeftHandAvailable &&
                (!isSlashing || attackUsesLeftBlade));
        }

        /// <summary>
        /// Calls SetActive only when the state actually changes, which avoids redundant activation
        /// work every frame.
        /// </summary>
        static void SetBladeVisible(GameObject model, bool visible)
        {
            if (model != null && model.activeSelf != visible)
                model.SetActive(visible);
        }

        /// <summary>
        /// Includes inactive children, because the left model is often hidden when a blade is
        /// spawned and its detectors still need their owner and hand.
        /// </summary>
        void BindBladeDetectors(GameObject model, DualBladeHand hand)
        {
            if (model == null)
                return;

            var detectors = model.GetComponentsInChildren<DualBladeDetector>(true);

            for (int i = 0; i < detectors.Length; i++)
                detectors[i].Configure(this, hand);
        }

        /// <summary>
        /// Closing the damage window first keeps an open window from a previous swing from carrying
        /// over. The new sequence number and the left-hand latch are then taken from the state at
        /// the moment of the call.
        /// </summary>
        public void BeginBladeAttack(
            DualBladeAttackStrength strength,
            DualBladeSlashDirection direction)
        {
            CloseDamageWindow();
            SetAttackStrength(strength);
            SetSlashDirection(direction);
            attackTargets.Clear();
            AttackSequence++;
            attackUsesLeftBlade = LeftHandAvailable;
        }

        /// <summary>
        /// The right hand may deal damage whenever the swing's window is open. The left hand also
        /// needs this swing to use it, the hand to still be free and the left model to be active.
        /// </summary>
        public bool CanBladeDealDamage(DualBladeHand hand)
        {
            if (!IsDualBladeEquipped ||
                !isSlashing ||
                !IsDamageWindowActive)
            {
                return false;
            }

            return hand == DualBladeHand.Right ||
                (attackUsesLeftBlade &&
                LeftHandAvailable &&
                leftBladeModel.activeInHierarchy);
        }

        /// <summary>
        /// HashSet.Add returns false for a target already hit, so each target can register at most
        /// one hit per swing, and none while the window is closed.
        /// </summary>
        public bool TryRegisterBladeHit(GameObject target)
        {
            return target != null &&
                IsDamageWindowActive &&
                attackTargets.Add(target);
        }

        /// <summary>
        /// A source counts as this blade's when its detector reports this component as owner, or
        /// when it sits anywhere under this transform.
        /// </summary>
        bool OwnsAttackSource(GameObject source)
        {
            if (source == null)
                return false;

            var detector = source.GetComponent<DualBladeDetector>();
            return (detector != null && detector.Owner == this) ||
                source.transform.IsChildOf(transform);
        }

        /// <summary>
        /// Reads look input and the attack button from the InputManager singleton. If there is no
        /// gesture config or input manager, all gesture progress is reset and nothing is
        /// recognized.
        /// </summary>
        public bool TryRecognizeAttack(out DualBladeAttackIntent intent)
        {
            intent = default;
            var config = GetGestureConfig();

            if (config == null || InputManager.Instance == null)
            {
                ResetGestureRecognition();
                return false;
            }

            // Captured before recognition, so the debug text can report the moment an initial
            // flick first becomes qualified.
            bool wasQualified = gestureRecognizer.IsInitialSlashQualified;
            // Unscaled delta time keeps gesture speed thresholds independent of Time.timeScale,
            // for example during time slowdowns.
            bool recognized = gestureRecognizer.TryRecognize(
                InputManager.Instance.LookInput,
                InputManager.Instance.attackIsPressed,
                Time.unscaledDeltaTime,
                config,
                out intent);

            if (recognized)
            {
                lastRecognizedGesture = $"{intent.Strength} {intent.SlashDirection}";
            }
            else if (!wasQualified &&
                gestureRecognizer.IsInitialSlashQualified)
            {
                lastRecognizedGesture = "Initial Flick Qualified";
            }

            SyncGestureDebug();
            return recognized;
        }

        /// <summary>
        /// Also discards any queued attack intent, so a reset cannot leave a stale attack waiting
        /// to be consumed.
        /// </summary>
        public void ResetGestureRecognition()
        {
            gestureRecognizer.Reset();
            currentLookVelocity = Vector2.zero;
            currentLookSpeed = 0f;
            initialQualificationSpeed = 0f;
            lastHeavyReversalSpeed = 0f;
            lastReversalAlignment = 0f;
            isInitialSlashQualified = false;
            lastRecognizedGesture = "None";
            pendingAttackIntent = default;
            hasPendingAttackIntent = false;
            pendingAttackIsChained = false;
        }

        /// <summary>
        /// Replaces any earlier queued intent. An invalid intent overwrites the old one but leaves
        /// nothing consumable.
        /// </summary>
        public void QueueAttackIntent(
            DualBladeAttackIntent intent,
            bool isChained = false)
        {
            pendingAttackIntent = intent;
            hasPendingAttackIntent = intent.IsValid;
            pendingAttackIsChained = isChained;
        }

        /// <summary>
        /// One-shot hand-off: pending data is cleared whether or not something was queued.
        /// isChained is reported only alongside a real intent.
        /// </summary>
        public bool TryConsumeAttackIntent(
            out DualBladeAttackIntent intent,
            out bool isChained)
        {
            intent = pendingAttackIntent;
            bool consumed = hasPendingAttackIntent;
            isChained = consumed && pendingAttackIsChained;
            pendingAttackIsChained = false;
            pendingAttackIntent = default;
            hasPendingAttackIntent = false;
            return consumed;
        }

        DualBladeGestureConfig GetGestureConfig()
        {
            return ActiveDualBladeScriptable != null
                ? ActiveDualBladeScriptable.GestureConfig
                : null;
        }

        void SyncGestureDebug()
        {
            currentLookVelocity = gestureRecognizer.CurrentLookVelocity;
            currentLookSpeed = gestureRecognizer.CurrentLookSpeed;
            initialQualificationSpeed = gestureRecognizer.InitialQualificationSpeed;
            lastHeavyReversalSpeed = gestureRecognizer.LastHeavyReversalSpeed;
            lastReversalAlignment = gestureRecognizer.LastReversalAlignment;
            isInitialSlashQualified = gestureRecognizer.IsInitialSlashQualified;
        }

        /// <summary>
        /// Clears the combat, dash and active blade state but keeps DualBladeScriptable, so the
        /// blade is still saved as owned. The arsenal mode is not changed here.
        /// </summary>
        public void Despawn(DualBladeScriptableObject activeDualBlade)
        {
            ResetCombatPresentation();
            fullyEquipped = false;
            currentDashCharges = 0;
            airborneDashesUsed = 0;
            dashRechargeCompletionTimes.Clear();
            ActiveDualBladeScriptable = null;
            crosshair?.SetDualBladeCrosshair(null);
            RefreshBladeModels();
            NotifyDashResourceChanged();
        }

        /// <summary>
        /// Detectors are bound before visibility is refreshed, so a model that becomes active
        /// already knows its owner and hand.
        /// </summary>
        void Spawn(DualBladeScriptableObject activeDualBlade)
        {
            if (activeDualBlade == null)
                return;

            ActiveDualBladeScriptable = activeDualBlade;
            BindBladeDetectors(rightBladeModel, DualBladeHand.Right);
            BindBladeDetectors(leftBladeModel, DualBladeHand.Left);
            RefreshBladeModels();

            if (activeDualBlade.GestureConfig == null)
            {
                Debug.LogWarning(
                    $"DualBlade '{activeDualBlade.name}' has no Gesture Config. " +
                    "It cannot recognize light or heavy slashes.",
                    this);
            }

            if (activeDualBlade.ParryConfig == null)
            {
                Debug.LogWarning(
                    $"DualBlade '{activeDualBlade.name}' has no Parry Config. " +
                    "It cannot block or parry incoming hits.",
                    this);
            }
        }

        /// <summary>
        /// Cancels this blade's own swing and enters parried recoil when a defender parries it.
        /// Only a slash actively swung by these dual blades is affected; any other parried hit is
        /// ignored here.
        /// </summary>
        public void OnAttackParried(DamageInfo parriedHit, Collider defenderCollider)
        {
            // Reacts only to a slash-type hit that this equipped blade produced while in a light
            // or heavy slash state. Parried hits from any other source fall through.
            if (!IsDualBladeEquipped ||
                (parriedHit.Type & DamageType.Slash) == 0 ||
                !IsCurrentStateSlash() ||
                parriedHit.Source == null ||
                !OwnsAttackSource(parriedHit.Source))
            {
                return;
            }

            PlayAttackParriedFeedback(parriedHit);
            // Exits the slash state before entering recoil, so the slash state can run its own
            // cleanup.
            currentState.ExitState();
            currentState = states.ParriedRecoil();
            currentState.EnterState();
        }

        /// <summary>
        /// Both feedback methods return without effect when the spawned blade has no feedback
        /// config.
        /// </summary>
        public void PlaySlashFeedback(
            DualBladeAttackStrength strength)
        {
            var config = ActiveDualBladeScriptable != null
                ? ActiveDualBladeScriptable.FeedbackConfig
                : null;

            if (config == null)
                return;

            ResolveFeedbackAudioSource();

            // The origin falls back from the explicit origin to the right blade model and then to
            // this transform.
            Transform origin = slashFeedbackOrigin != null
                ? slashFeedbackOrigin
                : rightBladeModel != null
                    ? rightBladeModel.transform
                    : transform;

            config.PlaySwing(strength, origin, dualBladeFeedbackAudioSource, true);

            if (attackUsesLeftBlade &&
                LeftHandAvailable &&
                leftSlashFeedbackOrigin != null)
            {
                // The second blade gets its own origin in case VFX spawns as a child/pooled root and must move
                // independently. It intentionally omits audio so one paired swing cannot clip into repeated cues.
                config.PlaySwing(strength, leftSlashFeedbackOrigin, dualBladeFeedbackAudioSource, false);
            }
        }

        /// <summary>
        /// Uses the same audio source resolution as the swing cue, so the parried sound plays from
        /// the same place.
        /// </summary>
        void PlayAttackParriedFeedback(DamageInfo parriedHit)
        {
            var config = ActiveDualBladeScriptable != null
                ? ActiveDualBladeScriptable.FeedbackConfig
                : null;

            if (config == null)
                return;

            ResolveFeedbackAudioSource();
            config.PlayAttackParried(parriedHit, dualBladeFeedbackAudioSource);
        }

        /// <summary>
        /// Runs lazily on every cue, so an unset source is looked for again later. It checks this
        /// GameObject first and then the player.
        /// </summary>
        void ResolveFeedbackAudioSource()
        {
            if (dualBladeFeedbackAudioSource != null)
                return;

            dualBladeFeedbackAudioSource = GetComponent<AudioSource>();

            if (dualBladeFeedbackAudioSource == null &&
                player != null)
            {
                dualBladeFeedbackAudioSource = player.GetComponent<AudioSource>();
            }
        }

        /// <summary>
        /// Reference comparisons against factory instances, with the same dependence on the factory
        /// as the Idle checks.
        /// </summary>
        bool IsCurrentStateSlash()
        {
            return currentState == states.LightSlash() ||
                currentState == states.HeavySlash();
        }
        /// <summary>
        /// The gun state machine is only touched when the arsenal is currently in Gun mode, and
        /// then its active gun is despawned before the blade takes over.
        /// </summary>
        public void Pickup(DualBladeScriptableObject dualBlade)
        {
            GunStateMachine gsm = GetComponent<GunStateMachine>();

            if (arsenal.currentMode == Arsenal.WeaponMode.Gun)
            {
                gsm.Despawn(gsm.ActiveGunScriptable);
            }
            // The previous arsenal ID is kept in lastID before currentID is cleared.
            arsenal.lastID = arsenal.currentID;
            arsenal.currentID = -1;//set temporarily because nothing is Spawned yet. Scriptable Cant be grabbed.
            DualBladeScriptable = dualBlade;
            arsenal.currentMode = Arsenal.WeaponMode.DualBlade;
            SetupDualBlade();
            NotifyDashResourceChanged();
        }

        /// <summary>
        /// Order matters here. The presentation is reset before spawning, and RefillDashCharges
        /// reads the ActiveDualBladeScriptable that Spawn has just set. fullyEquipped stays false
        /// until the Equip animation fires EndEquip.
        /// </summary>
        public void SetupDualBlade()
        {
            ResetCombatPresentation();
            fullyEquipped = false;
            isSlashing = false;
            isParrying = false;
            ableToSlashInMiddleOfAnimation = false;
            // A blade is already built into each arm model, so pickup simply activates its known catalog reference.
            Spawn(DualBladeScriptable);
            // Restore the asset-authored airborne allowance whenever the player picks up a blade.
            RefillDashCharges();
            crosshair?.SetDualBladeCrosshair(ActiveDualBladeScriptable);
            // Idle is entered directly, and the equip animation is started after the state's own
            // EnterState.
            currentState = states.Idle();
            currentState.EnterState();
            if (handIK != null)
                handIK.weight = 1;
            PlayDualBladeAnimation(DualBladeAnimationType.Equip, true);

            if (rightBladeModel != null)
                camShake = rightBladeModel.GetComponent<CinemachineImpulseSource>();
        }

        /// <summary>
        /// Each spent charge schedules its own recharge timer of at least 0.01 seconds. With a 1.5
        /// second duration, dashes at 10.0 and 10.4 return charges at 11.5 and 11.9.
        /// </summary>
        public bool TryConsumeDashCharge()
        {
            if (!CanDash)
                return false;

            currentDashCharges--;

            if (!IsPlayerGrounded())
                airborneDashesUsed++;

            float duration = Mathf.Max(
                0.01f,
                ActiveDualBladeScriptable.DashRechargeDuration);

            dashRechargeCompletionTimes.Add(Time.time + duration);
            NotifyDashResourceChanged();
            return true;
        }

        /// <summary>
        /// Clears the pending timers, so charges do not come back twice after a refill. Negative
        /// authored maximums are clamped to 0.
        /// </summary>
        public void RefillDashCharges()
        {
            dashRechargeCompletionTimes.Clear();
            airborneDashesUsed = 0;
            currentDashCharges = ActiveDualBladeScriptable != null
                ? Mathf.Max(
                    0,
                    ActiveDualBladeScriptable.MaxDashCharges)
                : 0;
            NotifyDashResourceChanged();
        }

        /// <summary>
        /// Iterates backwards so that RemoveAt does not skip entries. Because the timers use scaled
        /// Time.time, slow motion stretches recharge in real time.
        /// </summary>
        void TickDashRecharge()
        {
            bool recharged = false;

            // Several timers can expire in one frame, but the count is capped at the blade's
            // maximum, and one change event is sent per frame.
            for (int i = dashRechargeCompletionTimes.Count - 1; i >= 0; i--)
            {
                if (Time.time < dashRechargeCompletionTimes[i])
                    continue;

                // Timers remain independent, so consecutive dashes recover one charge at a time
                // up to the blade's authored maximum.
                currentDashCharges = Mathf.Min(
                    currentDashCharges + 1,
                    ActiveDualBladeScriptable.MaxDashCharges);
                dashRechargeCompletionTimes.RemoveAt(i);
                recharged = true;
            }

            if (recharged)
                NotifyDashResourceChanged();
        }

        /// <summary>
        /// Only the Grounded and Slope states count as grounded, and a missing player state machine
        /// counts as airborne.
        /// </summary>
        bool IsPlayerGrounded()
        {
            return stateMachine != null &&
                (stateMachine.CurrentState == stateMachine.states.Grounded() ||
                stateMachine.CurrentState == stateMachine.states.Slope());
        }

        /// <summary>
        /// Shared teardown used by despawn, setup, load and disable. It clears hit tracking, damage
        /// and parry windows, slash flags, the active animation token, gesture progress and the
        /// driver's swing.
        /// </summary>
        void ResetCombatPresentation()
        {
            attackTargets.Clear();
            attackUsesLeftBlade = false;
            CloseDamageWindow();
            EndDefenseAnimation();
            isSlashing = false;
            ableToSlashInMiddleOfAnimation = false;
            activeAnimationType = null;
            ResetGestureRecognition();
            dualBladeDriver?.EndSwing();
        }

        /// <summary>
        /// Returns false without playing anything when there is no Animator, the layer is missing
        /// or the resolved state does not exist.
        /// </summary>
        public bool PlayDualBladeAnimation(
            DualBladeAnimationType animationType,
            bool restart = true,
            bool isChained = false)
        {
            if (anim == null)
                return false;

            // Slash picks its config from the hand latched for the swing, while other animations
            // use current left-hand availability. With no spawned blade, the config is null and
            // built-in defaults apply.
            var config = ActiveDualBladeScriptable != null
                ? ActiveDualBladeScriptable.GetAnimationConfig(
                    animationType == DualBladeAnimationType.Slash
                        ? attackUsesLeftBlade
                        : LeftHandAvailable)
                : null;

            string layerName = config != null
                ? config.AnimatorLayerName
                : "Default Layer";

            // A missing layer is warned under a hash of "Layer:" plus its name, which keeps layer
            // keys apart from state-path keys in the same warn-once set.
            int layerIndex = anim.GetLayerIndex(layerName);

            if (layerIndex < 0)
            {
                WarnMissingAnimation(
                    Animator.StringToHash($"Layer:{layerName}"),
                    $"Animator layer '{layerName}' was not found.");
                return false;
            }

            var configuredState = config != null
                ? config.GetState(animationType)
                : null;

            string stateName;
            float crossFadeDuration;
            float startTime = 0f;

            // Slash names come from the slash direction. A missing slash state uses a default name
            // with a 0.035 second blend, and chained slashes use the chain blend and chain start
            // time.
            if (animationType == DualBladeAnimationType.Slash)
            {
                var slashState = config != null
                    ? config.GetSlashState(currentSlashDirection)
                    : null;

                stateName = slashState != null &&
                    !string.IsNullOrWhiteSpace(slashState.AnimatorStateName)
                        ? slashState.AnimatorStateName
                        : DualBladeAnimationConfig.GetDefaultSlashName(currentSlashDirection);

                crossFadeDuration = slashState == null
                    ? 0.035f
                    : isChained
                        ? slashState.ChainBlendDuration
                        : slashState.BlendDuration;

                if (isChained && slashState != null)
                    startTime = slashState.GetChainStartTime();
            }
            else if (configuredState != null &&
                !string.IsNullOrWhiteSpace(configuredState.AnimatorStateName))
            {
                stateName = configuredState.AnimatorStateName;
                crossFadeDuration = configuredState.CrossFadeDuration;
                startTime = configuredState.StartTime;
            }
            else
            {
                GetFallbackAnimation(
                    animationType,
                    out stateName,
                    out crossFadeDuration,
                    out startTime);
            }

            // Bare names are qualified with the layer, so a state "ready_DualBlade" on layer
            // "Arms" becomes "Arms.ready_DualBlade". Names that already contain a dot are used as
            // given.
            string fullStateName = stateName.Contains(".")
                ? stateName
                : $"{layerName}.{stateName}";

            int stateHash = Animator.StringToHash(fullStateName);

            if (!anim.HasState(layerIndex, stateHash))
            {
                WarnMissingAnimation(
                    stateHash,
                    $"Animator state '{fullStateName}' was not found.");
                return false;
            }

            // During a transition, the destination state decides whether the animation is already
            // playing, so a cross-fade in progress is not restarted.
            bool alreadyActive = anim.IsInTransition(layerIndex)
                ? anim.GetNextAnimatorStateInfo(layerIndex)
                    .fullPathHash == stateHash
                : anim.GetCurrentAnimatorStateInfo(layerIndex)
                    .fullPathHash == stateHash;

            // Recorded even when playback is skipped, because AcceptAnimationEvent validates
            // incoming events against this type, hash and layer.
            activeAnimationType = animationType;
            activeAnimationHash = stateHash;
            activeAnimationLayer = layerIndex;

            if (!restart && alreadyActive)
                return true;

            // Negative blend or start times from config are clamped to 0 before the fixed-time
            // cross-fade.
            anim.CrossFadeInFixedTime(
                stateHash,
                Mathf.Max(0f, crossFadeDuration),
                layerIndex,
                Mathf.Max(0f, startTime));
            return true;
        }

        /// <summary>
        /// Built-in clips used when no config state is set. Idle and ParriedRecoil reuse the equip
        /// clip starting 0.275 seconds in, and HeavyCharge shares the ready clip.
        /// </summary>
        private static void GetFallbackAnimation(
            DualBladeAnimationType animationType,
            out string stateName,
            out float crossFadeDuration,
            out float startTime)
        {
            startTime = 0f;

            switch (animationType)
            {
                case DualBladeAnimationType.Idle:
                    stateName = "equip_DualBlade";
                    crossFadeDuration = 0.15f;
                    startTime = 0.275f;
                    break;

                case DualBladeAnimationType.Equip:
                    stateName = "equip_DualBlade";
                    crossFadeDuration = 0.05f;
                    break;

                case DualBladeAnimationType.Ready:
                case DualBladeAnimationType.HeavyCharge:
                    stateName = "ready_DualBlade";
                    crossFadeDuration = 0.05f;
                    break;

                case DualBladeAnimationType.Parry:
                    stateName = "parry_DualBlade";
                    crossFadeDuration = 0.04f;
                    break;

                case DualBladeAnimationType.ParriedRecoil:
                    stateName = "equip_DualBlade";
                    crossFadeDuration = 0.05f;
                    startTime = 0.275f;
                    break;

                case DualBladeAnimationType.Stow:
                    stateName = "stow_DualBlade";
                    crossFadeDuration = 0.05f;
                    break;

                default:
                    // An unknown type yields an empty name. That produces a path ending in a dot,
                    // which still has to pass the HasState check before anything plays.
                    stateName = string.Empty;
                    crossFadeDuration = 0f;
                    break;
            }
        }
        /// <summary>
        /// HashSet.Add returning false means the key was already logged, so repeated failures stay
        /// silent.
        /// </summary>
        void WarnMissingAnimation(int key, string message)
        {
            if (!warnedMissingAnimationStates.Add(key))
                return;

            Debug.LogWarning(
                $"[DualBladeStateMachine] {message}",
                this);
        }
        #endregion

        #region Events
        #region Animation Events
        /// <summary>
        /// Accepted only while Equip is the active animation. Idle is played only if the machine is
        /// still in the Idle state when equipping finishes.
        /// </summary>
        public void EndEquip(AnimationEvent animationEvent = null)
        {
            if (!AcceptAnimationEvent(
                animationEvent,
                DualBladeAnimationType.Equip))
            {
                return;
            }

            fullyEquipped = true;

            if (currentState == states.Idle())
                PlayDualBladeAnimation(DualBladeAnimationType.Idle);
        }

        public void SetAttackStrength(DualBladeAttackStrength attackStrength)
        {
            currentAttackStrength = attackStrength;
        }

        public void SetSlashDirection(DualBladeSlashDirection slashDirection)
        {
            currentSlashDirection = slashDirection;
        }

        /// <summary>
        /// Opens only from a slash state with an accepted Slash event. Damage then still needs
        /// CanBladeDealDamage and TryRegisterBladeHit to pass.
        /// </summary>
        public void OpenDamageWindow(AnimationEvent animationEvent = null)
        {
            if (!IsCurrentStateSlash())
                return;

            if (!AcceptAnimationEvent(
                animationEvent,
                DualBladeAnimationType.Slash))
            {
                return;
            }

            isDamageWindowActive = true;
        }

        /// <summary>
        /// Calls from code, which pass no event, always close the window. Animator events must
        /// still match the active slash.
        /// </summary>
        public void CloseDamageWindow(AnimationEvent animationEvent = null)
        {
            if (animationEvent != null &&
                !AcceptAnimationEvent(animationEvent, DualBladeAnimationType.Slash))
            {
                return;
            }

            isDamageWindowActive = false;
        }

        /// <summary>
        /// Ends the swing flags only for the slash that is actually playing, so a stale event from
        /// a faded-out slash cannot cut a newer one short.
        /// </summary>
        public void EndSlash(AnimationEvent animationEvent = null)
        {
            if (!IsCurrentStateSlash() ||
                !AcceptAnimationEvent(
                    animationEvent,
                    DualBladeAnimationType.Slash))
            {
                return;
            }

            CloseDamageWindow();
            ableToSlashInMiddleOfAnimation = false;
            isSlashing = false;
        }

        /// <summary>
        /// Marks the point from which a follow-up slash may interrupt the current one.
        /// </summary>
        public void SlashChain(AnimationEvent animationEvent = null)
        {
            if (!IsCurrentStateSlash() ||
                !AcceptAnimationEvent(
                    animationEvent,
                    DualBladeAnimationType.Slash))
            {
                return;
            }

            ableToSlashInMiddleOfAnimation = true;
        }

        /// <summary>
        /// Clears its own handle when it finishes, so EndDefenseAnimation and StartParry can tell
        /// whether a window is still running.
        /// </summary>
        IEnumerator ParryWindow()
        {
            isParryWindowActive = true;
            yield return new WaitForSeconds(parryWindow);
            isParryWindowActive = false;
            parryWindowCoroutine = null;
        }
        /// <summary>
        /// Restarts the window rather than stacking timers when a second accepted event arrives.
        /// </summary>
        public void StartParry(AnimationEvent animationEvent = null)
        {
            if (currentState != states.Parry() ||
                !AcceptAnimationEvent(
                    animationEvent,
                    DualBladeAnimationType.Parry))
            {
                return;
            }

            if (parryWindowCoroutine != null)
                StopCoroutine(parryWindowCoroutine);

            parryWindowCoroutine = StartCoroutine(ParryWindow());
        }
        /// <summary>
        /// Clears only the parrying flag. A window already running continues until its timer
        /// expires.
        /// </summary>
        public void EndParry(AnimationEvent animationEvent = null)
        {
            if (currentState != states.Parry() ||
                !AcceptAnimationEvent(
                    animationEvent,
                    DualBladeAnimationType.Parry))
            {
                return;
            }

            isParrying = false;
        }

        /// <summary>
        /// Registers with the player's resource registry each time the component is enabled,
        /// pairing with the unregister in OnDisable.
        /// </summary>
        void OnEnable()
        {
            RegisterDashResource();
            RefreshBladeModels();
        }
        /// <summary>
        /// Stops any window timer and clears all parry flags at once. It is used by the combat
        /// reset.
        /// </summary>
        public void EndDefenseAnimation()
        {
            if (parryWindowCoroutine != null)
                StopCoroutine(parryWindowCoroutine);

            parryWindowCoroutine = null;
            isParryWindowActive = false;
            isParrying = false;
        }

        #endregion

        /// <summary>
        /// Code calls with no event pass once the blade is equipped and the expected type is
        /// active. Animator events must also come from the active state path at the same normalized
        /// time, within 0.001. If the same slash is restarted, an event from the old instance at
        /// 0.8 while the new one is at 0.1 is rejected.
        /// </summary>
        bool AcceptAnimationEvent(
            AnimationEvent animationEvent,
            DualBladeAnimationType expected)
        {
            if (!IsDualBladeEquipped ||
                activeAnimationType != expected)
            {
                return false;
            }

            if (animationEvent == null)
                return true;

            if (!animationEvent.isFiredByAnimator)
                return false;

            var firedState = animationEvent.animatorStateInfo;
            var activeState = anim.IsInTransition(activeAnimationLayer)
                ? anim.GetNextAnimatorStateInfo(activeAnimationLayer)
                : anim.GetCurrentAnimatorStateInfo(activeAnimationLayer);

            return firedState.fullPathHash == activeAnimationHash &&
                activeState.fullPathHash == activeAnimationHash &&
                Mathf.Abs(firedState.normalizedTime - activeState.normalizedTime) < 0.001f;
        }
        /// <summary>
        /// Unregisters the dash resource before resetting, then hides the models. BladeModeActive
        /// is false while disabled.
        /// </summary>
        void OnDisable()
        {
            if (playerResourceRegistry != null)
            {
                playerResourceRegistry.UnregisterExternalSource(this);
                playerResourceRegistry = null;
            }
            ResetCombatPresentation();
            RefreshBladeModels();
        }
        /// <summary>
        /// Registration needs both the player and a resource definition. Without a registry
        /// component, nothing is registered and the reference stays null.
        /// </summary>
        void RegisterDashResource()
        {
            if (player == null || dashResourceDefinition == null)
                return;

            playerResourceRegistry = player.GetComponent<PlayerResourceRegistry>();
            playerResourceRegistry?.RegisterExternalSource(this);
        }

        void NotifyDashResourceChanged()
        {
            ResourceChanged?.Invoke(this);
        }

        #region Save and Load System
        /// <summary>
        /// Writes ID -1 when no blade is owned. An owned blade missing from the catalog is still
        /// saved, but with a warning that it cannot be restored.
        /// </summary>
        public void SaveData(ref DualBladeSaveData data)
        {
            data.ownsDualBlade = DualBladeScriptable != null;
            data.dualBladeID = DualBladeScriptable != null
                ? DualBladeScriptable.ID
                : -1;

            if (DualBladeScriptable != null &&
                !dualBladeCatalogLookup.ContainsKey(DualBladeScriptable.ID))
            {
                Debug.LogWarning(
                    $"Owned dualBlade '{DualBladeScriptable.name}' " +
                    $"(ID {DualBladeScriptable.ID}) is not in the save/load catalog " +
                    "and cannot be restored after restarting the game.",
                    this);
            }
        }
        /// <summary>
        /// Only resolves which blade is owned. Activation happens later in SetupAfterLoad. An
        /// unknown ID clears ownership and logs a warning.
        /// </summary>
        public void LoadData(DualBladeSaveData data)
        {
            if (!data.ownsDualBlade)
            {
                DualBladeScriptable = null;
                return;
            }

            // An empty lookup is rebuilt before the ID is resolved, so a load that runs before the
            // lookup has been built can still find the blade.
            if (dualBladeCatalogLookup.Count == 0)
                RebuildDualBladeCatalogLookup();

            if (!dualBladeCatalogLookup.TryGetValue(
                data.dualBladeID,
                out var dualBlade))
            {
                DualBladeScriptable = null;

                Debug.LogWarning(
                    $"Saved dualBlade ID {data.dualBladeID} is not present in the " +
                    "DualBladeStateMachine save/load catalog.",
                    this);
                return;
            }

            DualBladeScriptable = dualBlade;
        }
        // Finalizes the activation after models are instantiated
        public void SetupAfterLoad()
        {
            // With no owned blade, the Animator jumps straight to the "empty_rest" state and
            // nothing else is set up.
            if (DualBladeScriptable == null)
            {
                anim.Play("empty_rest");
                return;
            }

            ResetCombatPresentation();
            Spawn(DualBladeScriptable);
            RefillDashCharges();
            crosshair?.SetDualBladeCrosshair(ActiveDualBladeScriptable);
            currentState = states.Idle();
            // Marked fully equipped immediately, because this path plays no Equip animation whose
            // event would set it.
            fullyEquipped = true;
            currentState.EnterState();
            if (handIK != null)
                handIK.weight = 1;

            if (rightBladeModel != null)
                camShake = rightBladeModel.GetComponent<CinemachineImpulseSource>();
        }
        #endregion
        #endregion
    }
}
