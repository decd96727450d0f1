/*
 * Root state entered after the player's attack is parried. Entry tears down any active swing: it
 * closes the damage window, ends the driver swing, resets gesture recognition, restores the camera
 * and clears slashing flags. It then plays the recoil animation and blocks all transitions until a
 * fixed recovery time has passed.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaParriedRecoilState")]
    public sealed class DualBladeParriedRecoilState : DualBladeBaseState
    {
        private float recoveryEndTime;

        public DualBladeParriedRecoilState(DualBladeStateMachine currentContext,
                                           DualBladeStateFactory dualBladeStateFactory)
            : base(currentContext, dualBladeStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            Ctx.CloseDamageWindow(null);
            Ctx.dualBladeDriver.EndSwing();
            Ctx.ResetGestureRecognition();
            Ctx.camStateMachine.SlowCam(false);
            Ctx.isSlashing = false;

            Ctx.PlayDualBladeAnimation(
                DualBladeAnimationType.ParriedRecoil);

            Ctx.ableToSlashInMiddleOfAnimation = false;
            // This uses scaled Time.time, so slowed or paused time lengthens the recovery.
            recoveryEndTime =
                Time.time + Ctx.ParriedAttackRecoveryDuration;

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
            // After recovery the priority is aim to Parry, then attack to Ready, and otherwise
            // Idle, so the state always leaves on its first recovered frame.
            if (Time.time < recoveryEndTime)
                return;

            if (InputManager.Instance.aimIsPressed)
            {
                SwitchState(Factory.Parry());
                return;
            }

            if (InputManager.Instance.attackIsPressed)
            {
                SwitchState(Factory.Ready());
                return;
            }

            SwitchState(Factory.Idle());
        }

        public override void InitializeSubState()
        {
        }
    }
}
