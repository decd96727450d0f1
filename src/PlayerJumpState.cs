using UnityEngine;

namespace Sytatia
{
    public class PlayerJumpState : PlayerBaseState
    {
        public PlayerJumpState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory)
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
            // Airborne and rising (nothing reads a jump key; a push upward gets here). Landing hands
            // the sub-state back to the ground, and the top of the rise turns into a fall.
            if (Ctx.IsGrounded)
            {
                SwitchState(Ctx.OnSlope ? Factory.Slope() : Factory.Grounded());
                return;
            }

            if (Ctx.rb.linearVelocity.y <= 0f)
            {
                SwitchState(Factory.Fall());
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
