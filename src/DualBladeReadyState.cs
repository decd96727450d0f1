/*
 * Holds the blades ready between idle and an attack. On entry it clears gesture recognition, slows
 * the camera and plays the ready animation. Each update then checks transitions until one fires,
 * and exit undoes the camera slow that entry applied.
 */
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaReadyState")]
    public class DualBladeReadyState : DualBladeBaseState
    {
        public DualBladeReadyState(DualBladeStateMachine currentContext, DualBladeStateFactory dualBladeStateFactory) : base(currentContext, dualBladeStateFactory)
        {
            IsRootState = true;
        }
        
        public override void EnterState()
        {
            UnityEngine.Debug.Log("Ready state");
            Ctx.ResetGestureRecognition();
            Ctx.camStateMachine.SlowCam(true);
            Ctx.PlayDualBladeAnimation(DualBladeAnimationType.Ready, true);
            InitializeSubState();
        }
        
        public override void UpdateState()
        {
            CheckSwitchStates();
        }
        
        public override void ExitState()
        {
            Ctx.camStateMachine.SlowCam(false);
        }

        public override void CheckSwitchStates()
        {
            // Checks run in priority order. A recognized attack is queued on the context before
            // the switch so the slash state can consume it on entry, and its strength picks heavy
            // or light slash.
            if (Ctx.TryRecognizeAttack(out DualBladeAttackIntent recognizedAttack))
            {
                Ctx.QueueAttackIntent(recognizedAttack);
                if (recognizedAttack.Strength == DualBladeAttackStrength.Heavy)
                {
                    SwitchState(Factory.HeavySlash());
                }
                else
                {
                    SwitchState(Factory.LightSlash());
                }
            }
            else if (Ctx.IsInitialSlashQualified)
            {
                SwitchState(Factory.HeavyCharge());
            }
            else if (InputManager.Instance.aimIsPressed)
            {
                SwitchState(Factory.Parry());
            }
            else if (!InputManager.Instance.aimIsPressed && !InputManager.Instance.attackIsPressed)
            {
                SwitchState(Factory.Idle());
            }
        }

        public override void InitializeSubState()
        {
            //largely irrelevant to this state and idle state
        }
    }
}
