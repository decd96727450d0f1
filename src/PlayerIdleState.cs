using UnityEngine;

namespace Sytatia
{
    public class PlayerIdleState : PlayerBaseState
    {
        public PlayerIdleState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory) { }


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
            // Dash first, then sprint, crouch (only on ground or slope) and walk, as the walk state
            // tests them; each switch returns so only one transition happens per update.
            if (TryStartDash())
                return;

            if (SprintWanted())
            {
                SwitchState(Factory.Sprint());
                return;
            }

            if (InputManager.Instance.crouchIsPressed
                && Ctx.currentState != Ctx.states.Fall()
                && Ctx.currentState != Ctx.states.Jump())
            {
                SwitchState(Factory.Crouch());
                return;
            }

            if (InputManager.Instance.moveIsPressed)
            {
                SwitchState(Factory.Walk());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
