/*
 * Drives an enemy through three parallel hierarchical state regions (life, movement and action),
 * each holding a root EnemyBaseState whose chain of current substates is walked for updates, debug
 * paths and defense lookups. Each frame Update refreshes the target and clears the facing request,
 * then ticks the life region, and ticks action and then movement only while the life root is the
 * factory's Alive state. FixedUpdate ticks the same two regions. States call back into the machine
 * to request facing, select a combat action through the selector, record cooldown starts and
 * cross-fade animations. OnEnable subscribes to the death and profile-rebuild events and starts
 * the life region, and OnDisable stops the regions in action, movement, life order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;

namespace Sytatia
{
    /// <summary>
    /// The required components guarantee that ResolveReferences can fill health, profile and melee
    /// executor with GetComponent, and MovedFrom lets data serialized under the old type name still
    /// bind to this class.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(EnemyHealth))]
    [RequireComponent(typeof(EnemyRuntimeProfile))]
    [RequireComponent(typeof(EnemyMeleeExecutor))]
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "EnemyMeleePrototypeDriver")]
    public sealed class EnemyStateMachine : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private EnemyHealth health;
        [SerializeField] private EnemyRuntimeProfile runtimeProfile;
        [FormerlySerializedAs("meleeAttack")]
        [SerializeField] private EnemyMeleeExecutor meleeExecutor;
        [Tooltip("Optional defense receiver/executor. Required only for enemies whose loadout can select defense actions.")]
        [SerializeField] private EnemyDefense enemyDefense;
        [Tooltip("Passive executor used by configured projectile-throw actions. Optional for enemies without a throw action.")]
        [SerializeField] private StraightLinePickupEmitter projectileThrowExecutor;
        [Tooltip("Animator controlled by the enemy states. Defaults to the first Animator found on this enemy.")]
        [SerializeField] private Animator animator;
        [Tooltip("Transform turned by the movement region. Defaults to the enemy root.")]
        [SerializeField] private Transform rotationRoot;
        /// <summary>
        /// Set through SetTarget or by the automatic player search, and treated as usable only
        /// while its GameObject is active in the hierarchy.
        /// </summary>
        [SerializeField] private Transform target;

        [Header("Basic Melee Decision")]
        [Tooltip("Prototype/per-enemy override. When empty, actions come from the resolved archetype and evolution profile.")]
        [SerializeField] private EnemyCombatLoadout combatLoadoutOverride;
        [Tooltip("Attack selected by the current basic melee state. When empty, the executor's migrated fallback is used.")]
        [SerializeField] private EnemyMeleeAttackConfig defaultMeleeAttack;
        /// <summary>
        /// Layer used only by PlayDefaultAnimation, and OnValidate clamps it to zero or above.
        /// </summary>
        [SerializeField, Min(0)] private int defaultAnimationLayer;

        /// <summary>
        /// Created in Awake, which is why IsAlive reads it with a null-conditional before that
        /// point.
        /// </summary>
        private EnemyStateFactory states;
        /// <summary>
        /// Time.time at or after which the next automatic player search may run. OnEnable resets it
        /// to zero so the first search runs at once.
        /// </summary>
        private float nextTargetSearchTime;
        /// <summary>
        /// Facing request for a single frame. Update clears it before any state runs, so a state
        /// must request facing again every frame it wants to turn.
        /// </summary>
        private bool hasFacingRequest;
        private Vector3 requestedFacingPoint;

        [Header("Temporary Player Acquisition")]
        [Tooltip("Temporary replacement for EnemyPerception. Disable it when a real perception component supplies SetTarget.")]
        [SerializeField] private bool automaticallyFindPlayer = true;
        [SerializeField, Min(0.1f)] private float targetSearchInterval = 1f;
        [FormerlySerializedAs("faceTargetDuringWindup")]
        [FormerlySerializedAs("faceTargetDuringMeleeWindup")]
        [SerializeField] private bool faceTargetDuringMeleeStartup = true;

        [Header("Animation")]
        [Tooltip("State used when no attack animation is playing. A short name is expanded to the selected layer.")]
        [SerializeField] private string defaultAnimationState = "default";
        [SerializeField, Min(0f)] private float defaultCrossFadeDuration = 0.1f;

        [Header("Debug (read-only)")]
        [SerializeField] private string lifeStatePath = "Inactive";
        [SerializeField] private string movementStatePath = "Inactive";
        [SerializeField] private string actionStatePath = "Inactive";

        /// <summary>
        /// Holds the cooldown state for combat actions. OnDisable clears it, so a re-enabled enemy
        /// starts with no action on cooldown.
        /// </summary>
        private readonly EnemyCombatActionSelector combatActionSelector = new EnemyCombatActionSelector();
        /// <summary>
        /// One-slot array that is reused as the action list whenever there is no loadout override
        /// and no profile actions.
        /// </summary>
        private readonly EnemyCombatActionConfig[] fallbackCombatActions = new EnemyCombatActionConfig[1];
        /// <summary>
        /// State-name hashes that have already been warned about, so each missing layer or state
        /// logs once for the life of this component.
        /// </summary>
        private readonly HashSet<int> warnedAnimationStates = new HashSet<int>();

        public EnemyHealth Health => health;
        public EnemyRuntimeProfile RuntimeProfile => runtimeProfile;
        public EnemyMeleeExecutor MeleeExecutor => meleeExecutor;
        public EnemyDefense Defense => enemyDefense;
        public StraightLinePickupEmitter ProjectileThrowExecutor => projectileThrowExecutor;
        public Animator Animator => animator;
        public Transform Target => target;
        /// <summary>
        /// Unity's overloaded null check also treats a destroyed target as missing.
        /// </summary>
        public bool HasValidTarget => target != null && target.gameObject.activeInHierarchy;
        public bool FaceTargetDuringMeleeStartup => faceTargetDuringMeleeStartup;
        public EnemyBaseState CurrentLifeState { get; private set; }
        public EnemyBaseState CurrentMovementState { get; private set; }
        public EnemyBaseState CurrentActionState { get; private set; }
        public EnemyStateFactory States => states;

        /// <summary>
        /// References must be resolved before the factory is built, and ApplyRuntimeProfile pushes
        /// the profile stats into the melee executor.
        /// </summary>
        private void Awake()
        {
            ResolveReferences();
            states = new EnemyStateFactory(this);
            ApplyRuntimeProfile();
        }

        /// <summary>
        /// References are resolved again because OnEnable can run on a component whose fields were
        /// cleared while it was disabled.
        /// </summary>
        private void OnEnable()
        {
            ResolveReferences();
            health.Died += OnEnemyDied;
            if (runtimeProfile != null)
                runtimeProfile.ProfileRebuilt += ApplyRuntimeProfile;
            ApplyRuntimeProfile();
            nextTargetSearchTime = 0f;
            TryFindPlayerTarget();
            // After OnDisable every root is null, so this always enters a life state. Starting in
            // Dead keeps a re-enabled dead enemy from ticking its action and movement regions.
            StartRootState(EnemyStateRegion.Life, health.IsDead ? states.Dead() : states.Alive());
        }

        /// <summary>
        /// The action and movement regions are stopped before life, which is the reverse of the
        /// order in which they sit under the alive state.
        /// </summary>
        private void OnDisable()
        {
            if (health != null)
                health.Died -= OnEnemyDied;
            if (runtimeProfile != null)
                runtimeProfile.ProfileRebuilt -= ApplyRuntimeProfile;
            StopRootState(EnemyStateRegion.Action);
            StopRootState(EnemyStateRegion.Movement);
            StopRootState(EnemyStateRegion.Life);
            combatActionSelector.ClearCooldowns();
            ClearMovementIntents();
            RefreshDebugPaths();
        }

        /// <summary>
        /// The target search comes first so states see a newly found target this frame. Action
        /// ticks before movement so the facing an action state requests is applied by the movement
        /// state in the same frame. If life switches to Dead, IsAlive turns false and both regions
        /// are skipped.
        /// </summary>
        private void Update()
        {
            TryFindPlayerTarget();
            ClearMovementIntents();
            CurrentLifeState?.UpdateStates();
            if (IsAlive)
            {
                CurrentActionState?.UpdateStates();
                CurrentMovementState?.UpdateStates();
            }
            RefreshDebugPaths();
        }

        private void FixedUpdate()
        {
            if (!IsAlive)
                return;
            CurrentActionState?.FixedUpdateStates();
            CurrentMovementState?.FixedUpdateStates();
        }

        /// <summary>
        /// Passing null clears the target. With automatic search on, an empty or inactive target is
        /// replaced by the next search.
        /// </summary>
        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
        }

        /// <summary>
        /// Compares by reference against the factory's Alive instance. It is false before Awake and
        /// after OnDisable, because the life root is then null.
        /// </summary>
        internal bool IsAlive => ReferenceEquals(CurrentLifeState, states?.Alive());

        /// <summary>
        /// Movement is rooted at Grounded and action at Unaware. StartRootState skips a region
        /// whose root is already that same instance.
        /// </summary>
        internal void StartAliveRegions()
        {
            StartRootState(EnemyStateRegion.Movement, states.Grounded());
            StartRootState(EnemyStateRegion.Action, states.Unaware());
        }

        /// <summary>
        /// The facing request is cleared as well, so a turn requested earlier this frame is not
        /// applied after the regions stop.
        /// </summary>
        internal void StopAliveRegions()
        {
            StopRootState(EnemyStateRegion.Action);
            StopRootState(EnemyStateRegion.Movement);
            ClearMovementIntents();
        }

        internal void ChangeRootState(EnemyStateRegion region, EnemyBaseState newState) => StartRootState(region, newState);

        /// <summary>
        /// Only one point is kept, so the last request in a frame wins.
        /// </summary>
        internal void RequestFacing(Vector3 worldPoint)
        {
            hasFacingRequest = true;
            requestedFacingPoint = worldPoint;
        }

        internal void RequestFacingTarget()
        {
            if (HasValidTarget)
                RequestFacing(target.position);
        }

        /// <summary>
        /// Projecting onto the horizontal plane limits the turn to yaw. A point directly above or
        /// below the root gives a near-zero direction and no turn. RotateTowards caps each call at
        /// turnSpeed × deltaTime degrees, so a TurnSpeed of 180 at a deltaTime of 0.02 turns at
        /// most 3.6°.
        /// </summary>
        internal void ApplyFacingRequest()
        {
            if (!hasFacingRequest)
                return;
            Transform root = rotationRoot != null ? rotationRoot : transform;
            Vector3 direction = Vector3.ProjectOnPlane(requestedFacingPoint - root.position, Vector3.up);
            if (direction.sqrMagnitude <= Mathf.Epsilon)
                return;
            float turnSpeed = runtimeProfile != null ? runtimeProfile.Stats.TurnSpeed : EnemyRuntimeStats.Default.TurnSpeed;
            Quaternion targetRotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            root.rotation = Quaternion.RotateTowards(root.rotation, targetRotation, turnSpeed * Time.deltaTime);
        }

        /// <summary>
        /// Builds a mask of the categories that are possible right now, then lets the selector
        /// choose among the actions. Distance is measured in 3D, while bearing ignores height.
        /// </summary>
        internal bool TrySelectCombatAction(out EnemyCombatActionConfig selectedAction)
        {
            selectedAction = null;
            if (!HasValidTarget)
                return false;

            IReadOnlyList<EnemyCombatActionConfig> actions = GetAvailableCombatActions();
            Transform root = rotationRoot != null ? rotationRoot : transform;
            Vector3 offset = target.position - root.position;
            Vector3 flatOffset = Vector3.ProjectOnPlane(offset, Vector3.up);
            // Unsigned angle from 0 to 180 between the root's forward and the target. It is 0 when
            // the target is straight above or below.
            float bearing = flatOffset.sqrMagnitude > Mathf.Epsilon
                ? Vector3.Angle(root.forward, flatOffset)
                : 0f;
            // With no profile, the enemy is treated as able to move, melee and block.
            EnemyCapability capabilities = runtimeProfile != null ? runtimeProfile.Capabilities : EnemyCapability.Locomotion | EnemyCapability.Melee | EnemyCapability.Blocking;
            float distance = offset.magnitude;
            // Example: melee actions with ranges 1.5 and 2.5 give a boundary of 2.5. At a distance
            // of 4 only Throw (plus Defense) can be offered, and at 2 only Melee can. Melee and
            // Throw never become available together.
            float meleeBoundary = GetMeleeBoundary(actions);
            EnemyCombatActionCategory available = EnemyCombatActionCategory.None;
            if (enemyDefense != null && (capabilities & EnemyCapability.Blocking) != 0)
                available |= EnemyCombatActionCategory.Defense;
            if (distance <= meleeBoundary)
            {
                if (meleeExecutor != null && meleeExecutor.CanStartAttack)
                    available |= EnemyCombatActionCategory.Melee;
            }
            else if (projectileThrowExecutor != null)
            {
                available |= EnemyCombatActionCategory.Throw;
            }
            // When no category is possible the method returns false with selectedAction still
            // null, and the selector is never called.
            if (available == EnemyCombatActionCategory.None)
                return false;
            EnemyCombatSelectionContext context = new EnemyCombatSelectionContext(
                distance,
                bearing,
                Time.time,
                capabilities,
                available);
            return combatActionSelector.TrySelect(actions, context, out selectedAction);
        }

        /// <summary>
        /// The test uses a flag so that actions carrying Melee among other categories still count.
        /// Null entries are skipped, and with no melee actions the boundary stays 0.
        /// </summary>
        private static float GetMeleeBoundary(IReadOnlyList<EnemyCombatActionConfig> actions)
        {
            float boundary = 0f;
            if (actions == null)
                return boundary;
            for (int i = 0; i < actions.Count; i++)
            {
                EnemyCombatActionConfig action = actions[i];
                if (action != null && (action.Category & EnemyCombatActionCategory.Melee) != 0)
                    boundary = Mathf.Max(boundary, action.MaximumRange);
            }
            return boundary;
        }

        /// <summary>
        /// Records the start time so the selector can apply this action's cooldown.
        /// </summary>
        internal void MarkCombatActionStarted(EnemyCombatActionConfig action) =>
            combatActionSelector.MarkStarted(action, Time.time);

        /// <summary>
        /// A loadout override wins even when it is empty. Profile actions are used only when there
        /// is at least one. Otherwise the fallback slot is rewritten on each call, and it may hold
        /// null when neither a default attack nor an executor fallback exists.
        /// </summary>
        private IReadOnlyList<EnemyCombatActionConfig> GetAvailableCombatActions()
        {
            if (combatLoadoutOverride != null)
                return combatLoadoutOverride.Actions;
            if (runtimeProfile != null && runtimeProfile.CombatActions.Count > 0)
                return runtimeProfile.CombatActions;
            fallbackCombatActions[0] = defaultMeleeAttack != null ? defaultMeleeAttack : meleeExecutor?.FallbackAttackConfig;
            return fallbackCombatActions;
        }

        internal void PlayMeleeAnimation(EnemyMeleeAttackConfig config) => PlayCombatActionAnimation(config);

        /// <summary>
        /// A missing config or a blank state name returns silently, without any warning.
        /// </summary>
        internal void PlayCombatActionAnimation(EnemyCombatActionConfig config)
        {
            if (config == null || string.IsNullOrWhiteSpace(config.AnimationStateName))
                return;
            TryCrossFadeAnimation(config.AnimationStateName, config.AnimationLayer, config.CrossFadeDuration);
        }

        internal void PlayDefaultAnimation() => TryCrossFadeAnimation(defaultAnimationState, defaultAnimationLayer, defaultCrossFadeDuration);

        /// <summary>
        /// These three forward to the active defense state and do nothing when no defense state is
        /// active.
        /// </summary>
        public void OpenDefenseParryWindow() => FindActiveDefenseState()?.OpenParryWindow();

        public void CloseDefenseParryWindow() => FindActiveDefenseState()?.CloseParryWindow();

        public void FinishDefenseAction() => FindActiveDefenseState()?.FinishDefense();

        /// <summary>
        /// Walks from the action root down the current-substate chain and returns the shallowest
        /// defense state it finds.
        /// </summary>
        private EnemyDefenseState FindActiveDefenseState()
        {
            for (EnemyBaseState state = CurrentActionState; state != null; state = state.CurrentSubstate())
            {
                if (state is EnemyDefenseState defenseState)
                    return defenseState;
            }
            return null;
        }

        private void OnEnemyDied(DamageInfo killingHit) => ChangeRootState(EnemyStateRegion.Life, states.Dead());

        /// <summary>
        /// Runs in Awake and OnEnable and on every ProfileRebuilt event, so the melee executor
        /// always holds the latest stats.
        /// </summary>
        private void ApplyRuntimeProfile()
        {
            if (runtimeProfile != null && meleeExecutor != null)
                meleeExecutor.ApplyRuntimeStats(runtimeProfile.Stats);
        }

        /// <summary>
        /// The next search time advances even when no player is found, so searches repeat once per
        /// interval. For example, a search at 3.2 with an interval of 1 allows the next one at 4.2.
        /// FindAnyObjectByType returns any PlayerHealth, not the nearest one.
        /// </summary>
        private void TryFindPlayerTarget()
        {
            if (!automaticallyFindPlayer || HasValidTarget || Time.time < nextTargetSearchTime)
                return;
            nextTargetSearchTime = Time.time + targetSearchInterval;
            PlayerHealth player = FindAnyObjectByType<PlayerHealth>();
            if (player != null)
                target = player.transform;
        }

        private void ClearMovementIntents()
        {
            hasFacingRequest = false;
            requestedFacingPoint = default;
        }

        /// <summary>
        /// Requesting the current root again does nothing, so it is not restarted. The root is set
        /// before EnterStateTree so GetRootState already returns the new state during entry, and
        /// passing null behaves like a stop.
        /// </summary>
        private void StartRootState(EnemyStateRegion region, EnemyBaseState newState)
        {
            EnemyBaseState previous = GetRootState(region);
            if (ReferenceEquals(previous, newState))
                return;
            previous?.ExitStateTree();
            SetRootState(region, newState);
            newState?.EnterStateTree();
        }

        private void StopRootState(EnemyStateRegion region)
        {
            GetRootState(region)?.ExitStateTree();
            SetRootState(region, null);
        }

        /// <summary>
        /// Unknown region values yield null, and SetRootState ignores them.
        /// </summary>
        private EnemyBaseState GetRootState(EnemyStateRegion region)
        {
            return region switch
            {
                EnemyStateRegion.Life => CurrentLifeState,
                EnemyStateRegion.Movement => CurrentMovementState,
                EnemyStateRegion.Action => CurrentActionState,
                _ => null,
            };
        }

        private void SetRootState(EnemyStateRegion region, EnemyBaseState state)
        {
            switch (region)
            {
                case EnemyStateRegion.Life: CurrentLifeState = state; break;
                case EnemyStateRegion.Movement: CurrentMovementState = state; break;
                case EnemyStateRegion.Action: CurrentActionState = state; break;
            }
        }

        /// <summary>
        /// Only empty fields are filled, so references assigned in the Inspector are kept. The
        /// throw executor search includes inactive children, while the Animator search does not.
        /// </summary>
        private void ResolveReferences()
        {
            if (health == null) health = GetComponent<EnemyHealth>();
            if (runtimeProfile == null) runtimeProfile = GetComponent<EnemyRuntimeProfile>();
            if (meleeExecutor == null) meleeExecutor = GetComponent<EnemyMeleeExecutor>();
            if (enemyDefense == null) enemyDefense = GetComponent<EnemyDefense>();
            if (projectileThrowExecutor == null)
                projectileThrowExecutor = GetComponentInChildren<StraightLinePickupEmitter>(true);
            if (animator == null) animator = GetComponentInChildren<Animator>();
            if (rotationRoot == null) rotationRoot = transform;
        }

        /// <summary>
        /// A name without a dot gets the layer name prepended, so "Attack" on a layer named "Base
        /// Layer" becomes "Base Layer.Attack". A name that already contains a dot is used
        /// unchanged. The duration is in seconds of fixed time and is clamped to be non-negative.
        /// </summary>
        private bool TryCrossFadeAnimation(string stateName, int layer, float duration)
        {
            if (animator == null || string.IsNullOrWhiteSpace(stateName))
                return false;
            if (layer < 0 || layer >= animator.layerCount)
            {
                WarnMissingAnimation(Animator.StringToHash(stateName), $"Animator layer {layer} does not exist.");
                return false;
            }
            string fullStateName = stateName.Contains(".") ? stateName : animator.GetLayerName(layer) + "." + stateName;
            int stateHash = Animator.StringToHash(fullStateName);
            if (!animator.HasState(layer, stateHash))
            {
                WarnMissingAnimation(stateHash, $"Animator state '{fullStateName}' was not found.");
                return false;
            }
            animator.CrossFadeInFixedTime(stateHash, Mathf.Max(0f, duration), layer);
            return true;
        }

        /// <summary>
        /// HashSet.Add returns false for a key that is already present, which suppresses repeat
        /// warnings.
        /// </summary>
        private void WarnMissingAnimation(int key, string message)
        {
            if (!warnedAnimationStates.Add(key))
                return;
            Debug.LogWarning($"[{nameof(EnemyStateMachine)}] {message}", this);
        }

        private void RefreshDebugPaths()
        {
            lifeStatePath = BuildStatePath(CurrentLifeState);
            movementStatePath = BuildStatePath(CurrentMovementState);
            actionStatePath = BuildStatePath(CurrentActionState);
        }

        /// <summary>
        /// Joins the DebugName of the root and each current substate with " / ", or returns
        /// "Inactive" for an empty region.
        /// </summary>
        private static string BuildStatePath(EnemyBaseState root)
        {
            if (root == null)
                return "Inactive";
            string path = root.DebugName;
            for (EnemyBaseState current = root.CurrentSubstate(); current != null; current = current.CurrentSubstate())
                path += " / " + current.DebugName;
            return path;
        }

        /// <summary>
        /// The clamps repeat the Min attributes for values changed in the editor.
        /// </summary>
        private void OnValidate()
        {
            ResolveReferences();
            targetSearchInterval = Mathf.Max(0.1f, targetSearchInterval);
            defaultAnimationLayer = Mathf.Max(0, defaultAnimationLayer);
            defaultCrossFadeDuration = Mathf.Max(0f, defaultCrossFadeDuration);
        }
    }

    /// <summary>
    /// A movement state that applies the pending facing request every Update and never switches by
    /// itself.
    /// </summary>
    public sealed class EnemyStationaryState : EnemyBaseState
    {
        public override string DebugName => "Stationary";
        public EnemyStationaryState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Movement) { }
        public override void EnterState() { }
        public override void UpdateState()
        {
            Ctx.ApplyFacingRequest();
            CheckSwitchStates();
        }
        public override void FixedUpdateState() { }
        public override void ExitState() { }
        public override void CheckSwitchStates() { }
        public override void InitializeSubState() { }
    }

    /// <summary>
    /// QueueThrow must be called before the machine enters this state. EnterState takes the queued
    /// config and clears it, so each queued throw is used once. The cooldown and animation start
    /// only when the emitter accepts the throw. Because throwAttempted is set either way, the first
    /// UpdateState always moves on to FaceTarget.
    /// </summary>
    public sealed class EnemyThrowState : EnemyBaseState
    {
        private EnemyProjectileThrowConfig queuedThrow;
        private EnemyProjectileThrowConfig selectedThrow;
        private bool throwAttempted;

        public override string DebugName => "Throw";

        public EnemyThrowState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Action) { }

        public void QueueThrow(EnemyProjectileThrowConfig throwConfig) => queuedThrow = throwConfig;

        public override void EnterState()
        {
            selectedThrow = queuedThrow;
            queuedThrow = null;
            throwAttempted = true;
            StraightLinePickupEmitter executor = Ctx.ProjectileThrowExecutor;
            if (executor == null || selectedThrow == null ||
                !executor.TryEmit(selectedThrow, Ctx.Target, Ctx.gameObject))
                return;
            Ctx.MarkCombatActionStarted(selectedThrow);
            Ctx.PlayCombatActionAnimation(selectedThrow);
        }

        public override void UpdateState()
        {
            if (throwAttempted)
                SwitchState(Factory.FaceTarget());
        }

        public override void FixedUpdateState() { }
        /// <summary>
        /// Resets both fields so a later entry starts only from a newly queued throw.
        /// </summary>
        public override void ExitState()
        {
            selectedThrow = null;
            throwAttempted = false;
        }
        public override void CheckSwitchStates() { }
        public override void InitializeSubState() { }
    }

    /// <summary>
    /// Root of the action region. It enters with Idle as its substate and switches to Combat as
    /// soon as a valid target exists.
    /// </summary>
    public sealed class EnemyUnawareState : EnemyBaseState
    {
        public override string DebugName => "Unaware";

        public EnemyUnawareState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Action)
        {
            IsRootState = true;
        }

        public override void EnterState() { }
        public override void UpdateState() => CheckSwitchStates();
        public override void FixedUpdateState() { }
        public override void ExitState() { }
        public override void CheckSwitchStates()
        {
            if (Ctx.HasValidTarget)
                SwitchState(Factory.Combat());
        }
        public override void InitializeSubState() => SetSubState(Factory.Idle());
    }
}
