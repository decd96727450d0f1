/*
 * Root state of the Life region. Entering it starts the enemy's alive regions through the context,
 * and leaving it stops them. Each update checks health so the state can hand the Life region to
 * the Dead state.
 */
namespace Sytatia
{
    public sealed class EnemyAliveState : EnemyBaseState
    {
        public override string DebugName => "Alive";

        public EnemyAliveState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Life)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            Ctx.StartAliveRegions();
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
            Ctx.StopAliveRegions();
        }

        public override void CheckSwitchStates()
        {
            // As a root state, this switch goes through Ctx.ChangeRootState for the Life region
            // instead of through a superstate.
            if (Ctx.Health.IsDead)
            {
                SwitchState(Factory.Dead());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
