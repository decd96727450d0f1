/*
 * Action substate that runs one queued melee attack through the context's EnemyMeleeExecutor and
 * follows the executor's phase. It may face the target during Startup and goes to Staggered when
 * the attack is Parried. It returns to FaceTarget once the executor is Ready again or missing.
 */
namespace Sytatia
{
    public sealed class EnemyMeleeState : EnemyBaseState
    {
        private bool attackStarted;
        private EnemyMeleeAttackConfig selectedAttack;
        private EnemyMeleeAttackConfig queuedAttack;

        public override string DebugName => "Melee";

        public EnemyMeleeState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Action)
        {
        }

        public override void EnterState()
        {
            selectedAttack = queuedAttack;
            queuedAttack = null;
            // selectedAttack comes from the queue filled by FaceTarget. If there is no executor or
            // TryBeginAttack refuses, no animation plays and the next update leaves for
            // FaceTarget.
            attackStarted = Ctx.MeleeExecutor != null && Ctx.MeleeExecutor.TryBeginAttack(selectedAttack);
            if (attackStarted)
            {
                Ctx.MarkCombatActionStarted(selectedAttack);
                Ctx.PlayMeleeAnimation(selectedAttack);
            }
        }

        public void QueueAttack(EnemyMeleeAttackConfig attack)
        {
            queuedAttack = attack;
        }

        public override void UpdateState()
        {
            EnemyMeleeExecutor executor = Ctx.MeleeExecutor;
            if (!attackStarted || executor == null)
            {
                SwitchState(Factory.FaceTarget());
                return;
            }

            // Facing is requested only during Startup and only when the context enables it. This
            // state stops requesting facing once the executor leaves Startup.
            if (Ctx.FaceTargetDuringMeleeStartup && executor.CurrentPhase == EnemyMeleeExecutionPhase.Startup)
            {
                Ctx.RequestFacingTarget();
            }

            CheckSwitchStates();
        }

        public override void FixedUpdateState()
        {
        }

        /// <summary>
        /// Only clears this instance's fields; the attack itself is not cancelled here.
        /// </summary>
        public override void ExitState()
        {
            attackStarted = false;
            selectedAttack = null;
        }

        public override void CheckSwitchStates()
        {
            EnemyMeleeExecutor executor = Ctx.MeleeExecutor;
            if (executor == null)
            {
                SwitchState(Factory.FaceTarget());
                return;
            }

            // Parried is checked before Ready, so a parried attack goes to Staggered, which then
            // waits for Ready itself.
            if (executor.CurrentPhase == EnemyMeleeExecutionPhase.Parried)
            {
                SwitchState(Factory.Staggered());
                return;
            }

            if (executor.CurrentPhase == EnemyMeleeExecutionPhase.Ready)
            {
                SwitchState(Factory.FaceTarget());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
