namespace Sytatia
{
    public abstract class PlayerBaseState
    {
        private bool isRootState = false;
        private PlayerStateMachine ctx;
        private PlayerStateFactory factory;
        private PlayerBaseState currentSubState;
        private PlayerBaseState currentSuperState;

        public abstract void EnterState();
        public abstract void UpdateState();
        public abstract void ExitState();
        public abstract void CheckSwitchStates();
        public abstract void InitializeSubState();
        protected bool IsRootState { set { isRootState = value; } }
        protected PlayerStateMachine Ctx { get { return ctx; } }
        protected PlayerStateFactory Factory { get { return factory; } }


        public PlayerBaseState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory)
        {
            ctx = currentContext;
            factory = playerStateFactory;
        }
        public PlayerBaseState CurrentSubstate()
        {
            return currentSubState;
        }
        public void UpdateStates()
        {
            UpdateState();
            if (currentSubState != null)
                currentSubState.UpdateStates();
        }

        /// <summary>
        /// On the dash press, when the dual blades can dash, switches to the dash. The dash's own
        /// EnterState spends the charge.
        /// </summary>
        protected bool TryStartDash()
        {
            if (InputManager.Instance == null || !InputManager.Instance.dashIsPressed)
                return false;

            if (Ctx.DualBladeMachine == null || !Ctx.DualBladeMachine.CanDash)
                return false;

            SwitchState(Factory.Dash());
            return true;
        }

        /// <summary>
        /// The walk state's sprint test: movement held, sprint winning input priority, sprint allowed,
        /// and the gun neither firing nor in either kind of reload.
        /// </summary>
        protected bool SprintWanted()
        {
            return InputManager.Instance.moveIsPressed
                && InputPrioritySorter.Instance.SprintIsPriority()
                && Ctx.CanSprint
                && !Ctx.gunMachine.isShooting
                && !Ctx.gunMachine.isReloading
                && !Ctx.gunMachine.isIncrementalReloading;
        }

        /// <summary>
        /// The sub-state the input asks for on the ground: crouch, idle, sprint or walk.
        /// </summary>
        protected PlayerBaseState SubStateFromInput()
        {
            InputManager input = InputManager.Instance;
            if (input != null && input.crouchIsPressed)
                return Factory.Crouch();
            if (input == null || !input.moveIsPressed)
                return Factory.Idle();
            return SprintWanted() ? Factory.Sprint() : Factory.Walk();
        }

        protected void SwitchState(PlayerBaseState newState)
        {
            ExitState();
            if (isRootState)
            {
                // A root switch hands the running sub-state (walk, crouch, a dash...) to the new root
                // state, which keeps it; the root is set first so the new state's entry sees it.
                PlayerBaseState subState = currentSubState;
                currentSubState = null;
                newState.currentSubState = null;
                if (subState != null)
                    newState.SetSubState(subState);
                ctx.CurrentState = newState;
                newState.EnterState();
            }
            else if (currentSuperState != null)
            {
                currentSuperState.SetSubState(newState);
                newState.EnterState();
            }
        }
        protected void SetSuperState(PlayerBaseState newSuperState)
        {
            currentSuperState = newSuperState;
        }
        protected void SetSubState(PlayerBaseState newSubState)
        {
            currentSubState = newSubState;
            newSubState.SetSuperState(this);
        }
    }
}
