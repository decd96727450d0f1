using UnityEngine;

namespace Sytatia
{
    public class PlayerGroundedState : PlayerBaseState
    {
        public PlayerGroundedState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            InitializeSubState();
            // A crouch handed over from the slope or the air takes this ground's crouch height.
            Ctx.RideHeight = CurrentSubstate() == Factory.Crouch() ? Ctx.CrouchHeight : Ctx.NormalHeight;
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
            if (!Ctx.IsGrounded)
            {
                SwitchState(Ctx.rb.linearVelocity.y > 0f ? Factory.Jump() : Factory.Fall());
                return;
            }

            if (Ctx.OnSlope)
            {
                SwitchState(Factory.Slope());
            }
        }

        public override void InitializeSubState()
        {
            // A sub-state handed over by the previous root state carries on; otherwise the input
            // picks one.
            if (CurrentSubstate() != null)
                return;

            PlayerBaseState subState = SubStateFromInput();
            SetSubState(subState);
            subState.EnterState();
        }
    }
}
