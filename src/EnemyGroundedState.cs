/*
 * Root state of the Movement region with no transitions or per-frame work of its own. Entering it
 * makes Stationary its substate, which then receives updates through the base class's top-down
 * update chain.
 */
namespace Sytatia
{
    public sealed class EnemyGroundedState : EnemyBaseState
    {
        public override string DebugName => "Grounded";

        public EnemyGroundedState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Movement)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
        }

        public override void UpdateState()
        {
            CheckSwitchStates();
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
            SetSubState(Factory.Stationary());
        }
    }
}
