/*
 * Provides the shared plumbing for a hierarchy of dual-blade states that hold the state machine
 * context and the state factory. UpdateStates runs a state's own update and then walks down the
 * chain of sub-states. SwitchState exits the current state and enters the new one. It then
 * installs the new state either as the machine's current state, for root states, or as the
 * parent's sub-state.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaBaseState")]
    public abstract class DualBladeBaseState
    {
        /// <summary>
        /// Subclass constructors set this through IsRootState, and SwitchState reads it to decide
        /// where the new state is stored.
        /// </summary>
        private bool isRootState = false;
        private DualBladeStateMachine ctx;
        private DualBladeStateFactory factory;
        private DualBladeBaseState currentSubState;
        private DualBladeBaseState currentSuperState;

        public abstract void EnterState();
        public abstract void UpdateState();
        public abstract void ExitState();
        public abstract void CheckSwitchStates();
        public abstract void InitializeSubState();
        protected bool IsRootState { set { isRootState = value; } }
        protected DualBladeStateMachine Ctx { get { return ctx; } }
        protected DualBladeStateFactory Factory { get { return factory; } }


        public DualBladeBaseState(DualBladeStateMachine currentContext, DualBladeStateFactory dualBladeStateFactory)
        {
            ctx = currentContext;
            factory = dualBladeStateFactory;
        }
        public DualBladeBaseState CurrentSubstate()
        {
            return currentSubState;
        }

        public DualBladeBaseState CurrentSuperstate()
        {
            return currentSuperState;
        }
        /// <summary>
        /// The parent updates before its sub-state, so a switch made by the parent this frame takes
        /// effect before the old sub-state would have run.
        /// </summary>
        public void UpdateStates()
        {
            UpdateState();
            if (currentSubState != null)
                currentSubState.UpdateStates();
        }


        /// <summary>
        /// EnterState on the new state runs before ctx.CurrentState is reassigned, so during entry
        /// the machine still reports this state as current. If the state is neither root nor
        /// attached to a parent, the new state is entered but stored nowhere.
        /// </summary>
        protected void SwitchState(DualBladeBaseState newState)
        {
            ExitState();
            newState.EnterState();
            if (isRootState)
                ctx.CurrentState = newState;
            else if (currentSuperState != null)
                currentSuperState.SetSubState(newState);
        }
        protected void SetSuperState(DualBladeBaseState newSuperState)
        {
            currentSuperState = newSuperState;
        }
        /// <summary>
        /// This links both directions, so the child can later replace itself through its parent in
        /// SwitchState.
        /// </summary>
        protected void SetSubState(DualBladeBaseState newSubState)
        {
            currentSubState = newSubState;
            newSubState.SetSuperState(this);
        }
    }
}
