/*
 * A player crouch state that shrinks the player's Y scale and lowers the ride height on entry,
 * then restores both on exit. Both ride heights depend on whether the context's current state is
 * the slope state. Each update it picks the next movement state. A dash attempt comes first, and
 * while anything is directly overhead the player stays crouched.
 */
using UnityEngine;

namespace Sytatia
{
    public class PlayerCrouchState : PlayerBaseState
    {
        public PlayerCrouchState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory) 
        {

        }

        public override void EnterState()
        {       
            Ctx.PlayerVelocity = Ctx.CrouchVelocity;
            Ctx.LocalScale = new Vector3(Ctx.LocalScale.x, Ctx.CrouchYScale, Ctx.LocalScale.z);
            // A one-time downward impulse of 8 on the rigidbody as crouching begins.
            Ctx.rb.AddForce(Vector3.down * 8f, ForceMode.Impulse);

            // Slope and flat ground use separate crouch heights, chosen by the context's current
            // state at entry.
            if(Ctx.currentState == Ctx.states.Slope())
            {
                Ctx.RideHeight = Ctx.CrouchSlopeHeight;
            }
            else
            {
                Ctx.RideHeight = Ctx.CrouchHeight;
            }
        }

        public override void UpdateState()
        {
            CheckSwitchStates();
        }

        public override void ExitState()
        {
            // Scale is restored to the stored start value rather than undoing the crouch change,
            // so it returns to the same height every time.
            Ctx.LocalScale = new Vector3(Ctx.LocalScale.x, Ctx.StartYScale, Ctx.LocalScale.z);

            if (Ctx.currentState == Ctx.states.Slope())
            {
                Ctx.RideHeight = Ctx.SlopeHeight;
            }
            else
            {
                Ctx.RideHeight = Ctx.NormalHeight;
            }
        }

        public override void CheckSwitchStates()
        {
            if (TryStartDash())
            {
                return;
            }

            // Any collider within 1 unit above the player keeps the crouch, so the player cannot
            // stand up into a ceiling.
            if (Physics.Raycast(Ctx.transform.position, Ctx.transform.TransformDirection(Vector3.up), out RaycastHit hit, 1f))
            {
                return;
            }

            // Releasing crouch while moving goes to walk unless sprint is both held and allowed;
            // that case falls through to the sprint check below.
            if (!InputManager.Instance.crouchIsPressed && InputManager.Instance.moveIsPressed)
            {
                if (!InputManager.Instance.sprintIsPressed || !Ctx.CanSprint)
                {
                    SwitchState(Factory.Walk());
                }
            }

            if (!InputManager.Instance.crouchIsPressed && !InputManager.Instance.moveIsPressed)
            {
                SwitchState(Factory.Idle());
            }

            if (!InputManager.Instance.crouchIsPressed && InputManager.Instance.moveIsPressed && InputManager.Instance.sprintIsPressed && Ctx.CanSprint)
            {
                SwitchState(Factory.Sprint());
            }
        }

        public override void InitializeSubState()
        {

        }
    }
}
