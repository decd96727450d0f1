/*
 * Root state for the equipped-but-idle dual blade. It restores camera speed and plays the idle
 * animation on entry, and picks the next state from input once fully equipped.
 */
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaIdleState")]
    public class DualBladeIdleState : DualBladeBaseState
    {
        public DualBladeIdleState(DualBladeStateMachine currentContext, DualBladeStateFactory dualBladeStateFactory) : base(currentContext, dualBladeStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            // The camera reset and animation need an active scriptable, and the animation also
            // needs fullyEquipped, so entering while still equipping plays nothing.
            if (Ctx.ActiveDualBladeScriptable != null)
            {
                Ctx.camStateMachine.SlowCam(false);
               if (Ctx.fullyEquipped)
               {
                   Ctx.PlayDualBladeAnimation(DualBladeAnimationType.Idle);
               }
               
            }    
            InitializeSubState();
        }

        public override void UpdateState() => CheckSwitchStates();
        public override void ExitState()
        {
        }

        public override void CheckSwitchStates()
        {
            // No transition happens until equipping finishes, whatever input is held.
            if (!Ctx.fullyEquipped) return;

            // The priority is attack, then aim, then sprint or dash, so holding attack and aim
            // together goes to Ready.
            if (InputManager.Instance.attackIsPressed)
            {
                SwitchState(Factory.Ready());
                return;
            }

            if (InputManager.Instance.aimIsPressed)
            {
                SwitchState(Factory.Parry());
                return;
            }

            if (Ctx.IsSprintOrDashActive)
            {
                SwitchState(Factory.Stow());
            }
        }

        public override void InitializeSubState()
        {

        }
    }
}
