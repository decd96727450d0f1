using UnityEngine;

namespace Sytatia
{
    public class PlayerFallState : PlayerBaseState
    {
        public PlayerFallState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            InitializeSubState();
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
            // Landing hands the sub-state back to the ground; a push upward in the air is a jump.
            if (Ctx.IsGrounded)
            {
                SwitchState(Ctx.OnSlope ? Factory.Slope() : Factory.Grounded());
                return;
            }

            if (Ctx.rb.linearVelocity.y > 0f)
            {
                SwitchState(Factory.Jump());
            }
        }

        public override void InitializeSubState()
        {
            // The sub-state from the ground carries on, so a dash still works in the air.
            if (CurrentSubstate() != null)
                return;

            PlayerBaseState subState = Factory.Idle();
            SetSubState(subState);
            subState.EnterState();
        }
    }
}
