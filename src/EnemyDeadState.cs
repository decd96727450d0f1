/*
 * Root state of the Life region, reached from Alive when health reports death. Every method is
 * empty, so it has no transitions, animation or work of its own, and it holds the Life region
 * until the context changes it.
 */
namespace Sytatia
{
    public sealed class EnemyDeadState : EnemyBaseState
    {
        public override string DebugName => "Dead";

        public EnemyDeadState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Life)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
        }

        public override void UpdateState()
        {
        }

        public override void FixedUpdateState()
        {
        }

        public override void ExitState()
        {
        }

        public override void CheckSwitchStates()
        {
        }

        public override void InitializeSubState()
        {
        }
    }
}
