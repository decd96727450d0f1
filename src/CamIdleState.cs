namespace Sytatia
{
    public class CamIdleState : CamBaseState
    {
        public CamIdleState(CamStateMachine currentContext, CamStateFactory camStateFactory) : base(currentContext, camStateFactory)
        {
        }

        public override void EnterState()
        {
        }

        public override void UpdateState() => CheckSwitchStates();

        public override void ExitState()
        {
        }

        public override void CheckSwitchStates()
        {
            if (InputManager.Instance != null && InputManager.Instance.aimIsPressed)
            {
                SwitchState(Factory.Aim());
            }
        }
    }
}
