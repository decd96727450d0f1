namespace Sytatia
{
    public class CamAimState : CamBaseState
    {
        public CamAimState(CamStateMachine currentContext, CamStateFactory camStateFactory) : base(currentContext, camStateFactory)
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
            if (InputManager.Instance == null || !InputManager.Instance.aimIsPressed)
            {
                SwitchState(Factory.Idle());
            }
        }
    }
}
