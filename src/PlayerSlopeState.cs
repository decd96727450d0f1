using UnityEngine;

namespace Sytatia
{
    public class PlayerSlopeState : PlayerBaseState
    {
        public PlayerSlopeState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            InitializeSubState();
            // A crouch handed over from flat ground or the air takes the slope's crouch height.
            Ctx.RideHeight = CurrentSubstate() == Factory.Crouch() ? Ctx.CrouchSlopeHeight : Ctx.SlopeHeight;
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

            if (!Ctx.OnSlope)
            {
                SwitchState(Factory.Grounded());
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
