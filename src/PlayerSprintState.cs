using UnityEngine;

namespace Sytatia
{
    public class PlayerSprintState : PlayerBaseState
    {
        public PlayerSprintState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory) { }


        public override void EnterState()
        {
            Ctx.PlayerVelocity = Ctx.SprintVelocity;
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
            if (TryStartDash())
                return;

            // Released movement goes to idle; losing any of the walk state's sprint conditions
            // (sprint priority, CanSprint, an idle gun) goes back to walk.
            if (!InputManager.Instance.moveIsPressed)
            {
                SwitchState(Factory.Idle());
                return;
            }

            if (!SprintWanted())
            {
                SwitchState(Factory.Walk());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
