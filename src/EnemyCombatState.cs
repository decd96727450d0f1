/*
 * Root state of the Action region for fighting a target. It starts with FaceTarget as its substate
 * and gives the region to Unaware once the context reports no valid target. On exit it cancels any
 * melee attack that is still unfinished.
 */
namespace Sytatia
{
    public sealed class EnemyCombatState : EnemyBaseState
    {
        public override string DebugName => "Combat";

        public EnemyCombatState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Action)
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
            EnemyMeleeExecutor melee = Ctx.MeleeExecutor;
            // Any phase other than Ready or Recovery counts as an attack in progress and is
            // cancelled here. Melee's own ExitState does not cancel the attack.
            if (melee != null && melee.CurrentPhase != EnemyMeleeExecutionPhase.Ready && melee.CurrentPhase != EnemyMeleeExecutionPhase.Recovery)
            {
                melee.CancelAttack();
            }
        }

        public override void CheckSwitchStates()
        {
            if (!Ctx.HasValidTarget)
            {
                SwitchState(Factory.Unaware());
            }
        }

        public override void InitializeSubState()
        {
            SetSubState(Factory.FaceTarget());
        }
    }
}
