namespace Sytatia
{
    public abstract class CamBaseState
    {
        private CamStateMachine ctx;
        private CamStateFactory factory;

        public abstract void EnterState();
        public abstract void UpdateState();
        public abstract void ExitState();
        public abstract void CheckSwitchStates();
        protected CamStateFactory Factory { get { return factory; } }

        public CamBaseState(CamStateMachine currentContext, CamStateFactory camStateFactory)
        {
            ctx = currentContext;
            factory = camStateFactory;
        }

        public void UpdateStates()
        {
            UpdateState();
        }

        // Camera states are all root states, so a switch replaces the machine's current state.
        protected void SwitchState(CamBaseState newState)
        {
            ExitState();
            newState.EnterState();
            ctx.currentState = newState;
        }
    }
}
