/*
 * Default Action substate between combat actions. On entry it plays the default animation. Every
 * update it keeps turning toward the target and asks the context for a combat action, which it
 * dispatches by config type to Melee, Throw or Defense.
 */
using UnityEngine;

namespace Sytatia
{
    public sealed class EnemyFaceTargetState : EnemyBaseState
    {
        public override string DebugName => "FaceTarget";

        public EnemyFaceTargetState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Action)
        {
        }

        public override void EnterState()
        {
            Ctx.PlayDefaultAnimation();
        }

        public override void UpdateState()
        {
            Ctx.RequestFacingTarget();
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
            // The state stays here when nothing is selected, and also when the selected config is
            // none of the three handled types.
            if (!Ctx.TrySelectCombatAction(out EnemyCombatActionConfig selectedAction))
            {
                return;
            }

            if (selectedAction is EnemyMeleeAttackConfig meleeAttack)
            {
                // The attack must be queued before switching. SwitchState enters the shared Melee
                // instance at once through the superstate, and its EnterState reads the queued
                // attack during that entry.
                EnemyMeleeState meleeState = Factory.Melee();
                meleeState.QueueAttack(meleeAttack);
                SwitchState(meleeState);
                return;
            }

            if (selectedAction is EnemyProjectileThrowConfig throwAction)
            {
                EnemyThrowState throwState = Factory.Throw();
                throwState.QueueThrow(throwAction);
                SwitchState(throwState);
                return;
            }

            if (selectedAction is EnemyDefenseActionConfig defenseAction)
            {
                EnemyDefenseState defenseState = Factory.Defense();
                defenseState.QueueDefense(defenseAction);
                SwitchState(defenseState);
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
