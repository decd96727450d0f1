/*
 * Action substate entered when a melee attack is parried. It does nothing on entry or exit, and
 * each update waits until the context's EnemyMeleeExecutor is back in Ready, or gone, before
 * returning to FaceTarget.
 */
namespace Sytatia
{
    public sealed class EnemyStaggeredState : EnemyBaseState
    {
        public override string DebugName => "Staggered";

        public EnemyStaggeredState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Action)
        {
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
            EnemyMeleeExecutor executor = Ctx.MeleeExecutor;
            // There is no timer here; the stagger lasts as long as the executor stays out of
            // Ready.
            if (executor == null || executor.CurrentPhase == EnemyMeleeExecutionPhase.Ready)
            {
                SwitchState(Factory.FaceTarget());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
