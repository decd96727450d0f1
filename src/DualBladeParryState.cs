/*
 * Root state for holding a parry. Entry plays the parry animation and sets isParrying. The state
 * leaves only once isParrying is false and aim is released, going to Ready if attack is held and
 * otherwise to Idle. Exit ends any swing, restores camera speed and ends the defense animation.
 */
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaParryState")]
    public class DualBladeParryState : DualBladeBaseState
    {
        public DualBladeParryState(DualBladeStateMachine currentContext, DualBladeStateFactory dualBladeStateFactory) : base(currentContext, dualBladeStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            Ctx.PlayDualBladeAnimation(DualBladeAnimationType.Parry);
            // This class never clears isParrying, so the state stays until something else sets it
            // false.
            Ctx.isParrying = true;
            InitializeSubState();
        }


        public override void UpdateState() => CheckSwitchStates();
        public override void ExitState()
        {
            Ctx.dualBladeDriver.EndSwing();
            Ctx.camStateMachine.SlowCam(false);
            Ctx.EndDefenseAnimation();
        }

        public override void CheckSwitchStates()
        {
            // Both conditions must hold, so holding aim keeps the parry even after isParrying
            // clears.
            if (!Ctx.isParrying && !InputManager.Instance.aimIsPressed)
            {
                if (InputManager.Instance.attackIsPressed)
                {
                    SwitchState(Factory.Ready());
                    return;
                }

                SwitchState(Factory.Idle());
                return;
            }
        }

        public override void InitializeSubState()
        {

        }
    }
}
