/*
 * Shared base for a hierarchical enemy state machine. Each state belongs to one region, may hold
 * one substate, and keeps a back link to its superstate. Update and fixed update run top-down
 * through that chain. Entering a tree runs a state and then the substate it picks, while exiting
 * runs deepest first. A state changes itself through SwitchState, which goes to the context for
 * root states and to the superstate for all others.
 */
namespace Sytatia
{
    public abstract class EnemyBaseState
    {
        private readonly EnemyStateMachine context;
        private readonly EnemyStateFactory factory;
        private readonly EnemyStateRegion region;
        private bool isRootState;
        private EnemyBaseState currentSubState;
        private EnemyBaseState currentSuperState;

        protected EnemyBaseState(EnemyStateMachine currentContext, EnemyStateFactory enemyStateFactory, EnemyStateRegion stateRegion)
        {
            context = currentContext;
            factory = enemyStateFactory;
            region = stateRegion;
        }

        public EnemyBaseState CurrentSubstate()
        {
            return currentSubState;
        }

        public abstract void EnterState();
        public abstract void UpdateState();
        public abstract void FixedUpdateState();
        public abstract void ExitState();
        public abstract void CheckSwitchStates();
        public abstract void InitializeSubState();

        public void UpdateStates()
        {
            UpdateState();
            currentSubState?.UpdateStates();
        }

        public void FixedUpdateStates()
        {
            FixedUpdateState();
            currentSubState?.FixedUpdateStates();
        }

        protected void SwitchState(EnemyBaseState newState)
        {
            // Switching to null or to the same instance does nothing, so a state cannot re-enter
            // itself this way.
            if (newState == null || ReferenceEquals(this, newState))
            {
                return;
            }

            if (isRootState)
            {
                Ctx.ChangeRootState(region, newState);
                return;
            }

            // A non-root state with no superstate linked has nowhere to switch, and the call is
            // dropped.
            if (currentSuperState != null)
            {
                currentSuperState.ReplaceSubState(newState);
            }
        }

        protected void SetSuperState(EnemyBaseState newSuperState)
        {
            currentSuperState = newSuperState;
        }

        protected void SetSubState(EnemyBaseState newSubState)
        {
            currentSubState = newSubState;
            // The back link lets the substate's own SwitchState reach this state.
            newSubState?.SetSuperState(this);
        }

        protected bool IsRootState
        {
            set => isRootState = value;
        }

        protected EnemyStateMachine Ctx => context;
        protected EnemyStateFactory Factory => factory;
        internal EnemyStateRegion Region => region;
        public virtual string DebugName => GetType().Name;

        /// <summary>
        /// The parent enters first, then picks its substate and enters it recursively. For example,
        /// Combat enters, InitializeSubState sets FaceTarget, and then FaceTarget enters.
        /// </summary>
        internal void EnterStateTree()
        {
            EnterState();
            InitializeSubState();
            currentSubState?.EnterStateTree();
        }

        /// <summary>
        /// Exit runs deepest first and clears both links, so a reused state instance carries no
        /// stale parent or child into its next entry.
        /// </summary>
        internal void ExitStateTree()
        {
            if (currentSubState != null)
            {
                currentSubState.ExitStateTree();
                currentSubState = null;
            }

            ExitState();
            currentSuperState = null;
        }

        private void ReplaceSubState(EnemyBaseState newSubState)
        {
            if (ReferenceEquals(currentSubState, newSubState))
            {
                return;
            }

            // The old tree exits before the new substate is linked, and the new one enters
            // afterwards. Its EnterState therefore already sees this state as its superstate.
            currentSubState?.ExitStateTree();
            SetSubState(newSubState);
            currentSubState?.EnterStateTree();
        }
    }
}
