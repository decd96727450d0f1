/*
 * Glove substate for holding a charge. Each frame it feeds the normalized input charge to the
 * context's charge slow, fires a Blast when input reports the shot, and drops to Idle when
 * charging stops. Exiting clears the slow.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveChargeBlastState : GloveBaseState
    {
        public GloveChargeBlastState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {}

        public override void EnterState()
        {
            Ctx.PlayGloveAnimation(Ctx.chargeHash);
            InitializeSubState();
        }

        public override void UpdateState()
        {
            Ctx.SetChargeSlow(InputManager.Instance.gloveChargeNormalized);
            CheckSwitchStates();
        }

        public override void ExitState() { Ctx.ClearChargeSlow(); }

        public override void CheckSwitchStates()
        {
            // The fire check comes first, so the frame that fires goes to Blast even if charging
            // has also ended.
            if (InputManager.Instance.gloveBlastFired)
                SwitchState(Factory.Blast());
            else if (!InputManager.Instance.gloveCharging)
                SwitchState(Factory.Idle());
        }

        public override void InitializeSubState() { }
    }
}
