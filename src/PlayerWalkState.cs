/*
 * Walking movement state that sets the walk velocity on entry and checks its transitions on every
 * update. The checks run in a fixed priority order: dash first, then sprint, idle and crouch, and
 * the first one that switches state ends the check.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Sytatia
{
    public class PlayerWalkState : PlayerBaseState
    {
        public PlayerWalkState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory) { }


        public override void EnterState()
        {
            Ctx.PlayerVelocity = Ctx.WalkVelocity;
        }

        public override void UpdateState()
        {
            CheckSwitchStates();
        }

        public override void ExitState()
        {
        }

        public override void CheckSwitchStates()
        {
            // A dash takes priority, so once it starts, no other transition is tried in the same
            // frame.
            if (TryStartDash())
                return;

            // Sprinting needs movement held, sprint winning the input priority and CanSprint, and
            // the gun must not be shooting or doing either kind of reload.
            if (InputManager.Instance.moveIsPressed
                && InputPrioritySorter.Instance.SprintIsPriority()
                && Ctx.CanSprint
                && !Ctx.gunMachine.isShooting
                && !Ctx.gunMachine.isReloading
                && !Ctx.gunMachine.isIncrementalReloading)
            {
                SwitchState(Factory.Sprint());
                return;
            }

            if (!InputManager.Instance.moveIsPressed)
            {
                SwitchState(Factory.Idle());
                return;
            }

            // Crouch is skipped while the context's current state is the one returned by Fall() or
            // Jump().
            if (InputManager.Instance.crouchIsPressed
                && Ctx.currentState != Ctx.states.Fall()
                && Ctx.currentState != Ctx.states.Jump())
            {
                SwitchState(Factory.Crouch());
            }

        }

        public override void InitializeSubState()
        {
        }
    }
}
