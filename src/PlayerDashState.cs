/*
 * A player dash state that, if a dual blade is active and a dash charge can be spent, drives the
 * rigidbody at a fixed velocity along the flattened move direction for the blade's dash duration.
 * Gravity, damping and normal movement are suspended meanwhile. A per-physics-step probe cuts the
 * dash short before it reaches an obstacle. Exit restores physics settings and the camera FOV,
 * then hands off to crouch, idle, walk or sprint.
 */
using UnityEngine;

namespace Sytatia
{
    public class PlayerDashState : PlayerBaseState
    {
        private float dashEndTime;
        private Vector3 dashVelocity;
        private bool collisionTerminated;

        public PlayerDashState(PlayerStateMachine currentContext, PlayerStateFactory playerStateFactory) : base(currentContext, playerStateFactory) { }

        public override void EnterState()
        {
            DualBladeStateMachine dualBlades = Ctx.DualBladeMachine;
            DualBladeScriptableObject activeBlade = dualBlades != null ? dualBlades.ActiveDualBladeScriptable : null;

            // Without a blade or a charge, the end time is set to now, so the first check switches
            // out of the dash.
            if (activeBlade == null || !dualBlades.TryConsumeDashCharge())
            {
                dashEndTime = Time.time;
                return;
            }

            Vector2 moveInput = InputManager.Instance.MoveInput;
            Vector3 dashDirection;

            if (Camera.main != null)
            {
                Transform cameraTransform = Camera.main.transform;
                // With input, the direction is camera-relative forward and right weighted by the
                // stick; without it, straight ahead of the camera.
                dashDirection = moveInput.sqrMagnitude > 0f
                    ? cameraTransform.forward * moveInput.y + cameraTransform.right * moveInput.x
                    : cameraTransform.forward;
            }
            else
            {
                dashDirection = moveInput.sqrMagnitude > 0f
                    ? Ctx.player.forward * moveInput.y + Ctx.player.right * moveInput.x
                    : Ctx.player.forward;
            }

            // Camera forward includes pitch, so Y is zeroed before normalizing; looking down
            // therefore does not shorten the horizontal dash.
            dashDirection.y = 0f;

            // Looking straight down with no input leaves a near-zero vector, so the player's flat
            // forward is used instead.
            if (dashDirection.sqrMagnitude <= Mathf.Epsilon)
            {
                dashDirection = Ctx.player.forward;
                dashDirection.y = 0f;
            }

            // Normalizing makes the speed equal to DashSpeed whatever the input magnitude, so a
            // half-tilted stick dashes just as fast.
            dashVelocity = dashDirection.normalized * activeBlade.DashSpeed;
            collisionTerminated = false;
            Ctx.DisableMovement = true;
            Ctx.rb.useGravity = false;
            Ctx.rb.linearDamping = 0f;
            Ctx.rb.linearVelocity = dashVelocity;
            dashEndTime = Time.time + activeBlade.DashDuration;
            Ctx.CameraMachine?.SetDashFovActive(true);
        }

        public override void UpdateState()
        {
            // Unequipping the dash mid-dash ends it at once.
            if (Ctx.DualBladeMachine == null || !Ctx.DualBladeMachine.IsDashEquipped)
            {
                dashEndTime = Time.time;
                CheckSwitchStates();
                return;
            }

            // The velocity is re-forced each frame so gravity, drag or other forces cannot bend
            // the dash until a collision cut it off.
            if (!collisionTerminated)
            {
                Ctx.rb.useGravity = false;
                Ctx.rb.linearDamping = 0f;
                Ctx.rb.linearVelocity = dashVelocity;
            }
            CheckSwitchStates();
        }

        public void FixedUpdateState()
        {
            if (collisionTerminated || dashVelocity.sqrMagnitude <= 0f)
            {
                return;
            }

            // Predicts this physics step's travel and probes that far plus the collision skin
            // along the dash direction.
            float plannedDistance = dashVelocity.magnitude * Time.fixedDeltaTime;
            if (!Ctx.TryGetDashBlock(dashVelocity, plannedDistance + Ctx.DashCollisionSkin, out RaycastHit hit))
            {
                return;
            }

            float allowedDistance = Mathf.Max(0f, hit.distance - Ctx.DashCollisionSkin);
            // Sets a speed that covers only the free distance in one step: e.g. speed 20, step
            // 0.02 gives 0.4 planned; with skin 0.05 and a hit at 0.3, allowed is 0.25, so
            // velocity becomes 12.5.
            Ctx.rb.linearVelocity = dashVelocity.normalized * (allowedDistance / Time.fixedDeltaTime);
            // Ending now and flagging the collision stops UpdateState from restoring full dash
            // velocity before the switch.
            dashEndTime = Time.time;
            collisionTerminated = true;
        }

        public override void ExitState()
        {
            Ctx.CameraMachine?.SetDashFovActive(false);
            Ctx.DisableMovement = false;
            Ctx.rb.useGravity = true;
            Ctx.rb.linearVelocity = Vector3.zero;
            // Drag is restored from the ground state: ground drag when grounded or on a slope, air
            // drag otherwise.
            Ctx.rb.linearDamping = Ctx.currentState == Ctx.states.Grounded() || Ctx.currentState == Ctx.states.Slope() ? Ctx.GroundDrag : Ctx.AirDrag;
        }

        public override void CheckSwitchStates()
        {
            // Input is ignored until the dash time has run out.
            if (Time.time < dashEndTime)
            {
                return;
            }

            // Crouch is taken only on ground or slope; in the air the dash falls through to idle,
            // sprint or walk by input.
            if (InputManager.Instance.crouchIsPressed &&
                (Ctx.currentState == Ctx.states.Grounded() || Ctx.currentState == Ctx.states.Slope()))
            {
                SwitchState(Factory.Crouch());
                return;
            }

            if (!InputManager.Instance.moveIsPressed)
            {
                SwitchState(Factory.Idle());
            }
            else if (InputManager.Instance.sprintIsPressed && Ctx.CanSprint)
            {
                SwitchState(Factory.Sprint());
            }
            else
            {
                SwitchState(Factory.Walk());
            }
        }

        public override void InitializeSubState() { }
    }
}
