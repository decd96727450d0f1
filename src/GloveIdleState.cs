/*
 * Resting glove state with nothing held. It plays the idle animation on entry and, only while the
 * input manager exists and reports the glove as equipped, waits for a double tap to begin
 * attracting or a charge input to begin a blast.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveIdleState : GloveBaseState
    {
        public GloveIdleState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {
        }

        public override void EnterState()
        {
            Ctx.PlayGloveAnimation(Ctx.idleHash, -1f);
            InitializeSubState();
        }

        public override void UpdateState()
        {
            if (InputManager.Instance == null || !InputManager.Instance.gloveEquipped)
            {
                return;
            }

            CheckSwitchStates();
        }

        public override void ExitState()
        {
        }

        public override void CheckSwitchStates()
        {
            // The double tap is checked first and needs an attractable target; if there is none,
            // control falls through to the charge check.
            if (InputManager.Instance.gloveDoubleTap && Ctx.CanAttractObject)
            {
                SwitchState(Factory.ReadyAttract());
                return;
            }

            if (InputManager.Instance.gloveCharging)
            {
                SwitchState(Factory.ChargeBlast());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
