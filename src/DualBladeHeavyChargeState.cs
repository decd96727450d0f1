/*
 * Root state for a held, charging attack. On entry it slows the camera and plays the charge
 * animation. Each frame it asks the context to recognize an attack, queues a recognized intent and
 * moves to the matching slash state. Releasing attack leads to Idle and pressing aim leads to
 * Parry, both after resetting gesture recognition. Exit restores normal camera speed.
 */
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaHeavyChargeState")]
    public sealed class DualBladeHeavyChargeState : DualBladeBaseState
    {
        private bool hasRecognizedAttack;
        private DualBladeAttackIntent recognizedAttack;

        public DualBladeHeavyChargeState(DualBladeStateMachine currentContext,
                                         DualBladeStateFactory dualBladeStateFactory)
            : base(currentContext, dualBladeStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            // These are cleared on entry because the same instance may be re-entered from the
            // factory.
            hasRecognizedAttack = false;
            recognizedAttack = default;

            Ctx.camStateMachine.SlowCam(true);
            Ctx.PlayDualBladeAnimation(DualBladeAnimationType.HeavyCharge);

            UnityEngine.Debug.Log(
                $"[DualBlade] Heavy charge started. Initial direction: " +
                $"{Ctx.InitialSlashDirection}.");

            InitializeSubState();
        }

        public override void UpdateState()
        {
            // The result is kept in fields so CheckSwitchStates can act on it in the same frame.
            hasRecognizedAttack = Ctx.TryRecognizeAttack(out recognizedAttack);
            CheckSwitchStates();
        }

        public override void ExitState()
        {
            Ctx.camStateMachine.SlowCam(false);
        }

        public override void CheckSwitchStates()
        {
            // Recognition is checked before the button state, so a frame that yields an intent
            // while attack is released goes to a slash instead of Idle.
            if (hasRecognizedAttack)
            {
                Ctx.QueueAttackIntent(recognizedAttack);

                if (recognizedAttack.Strength == DualBladeAttackStrength.Heavy)
                    SwitchState(Factory.HeavySlash());
                else
                    SwitchState(Factory.LightSlash());

                return;
            }

            if (!InputManager.Instance.attackIsPressed)
            {
                Ctx.ResetGestureRecognition();
                SwitchState(Factory.Idle());
                return;
            }

            // Aim is only considered while attack is still held, because a release has already
            // returned above.
            if (InputManager.Instance.aimIsPressed)
            {
                Ctx.ResetGestureRecognition();
                SwitchState(Factory.Parry());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
