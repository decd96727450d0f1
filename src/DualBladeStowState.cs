/*
 * Root state of the dual-blade state machine for stowed blades. Entering plays the Stow animation,
 * sets fullyEquipped and passes false to the camera state machine's SlowCam; there is no substate
 * to start. Each update checks input in a fixed priority order.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaStowState")]
    public class DualBladeStowState : DualBladeBaseState
    {
        public DualBladeStowState(DualBladeStateMachine currentContext, DualBladeStateFactory dualBladeStateFactory) : base(currentContext, dualBladeStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            Ctx.PlayDualBladeAnimation(DualBladeAnimationType.Stow, true, false);
            Ctx.fullyEquipped = true;
            Ctx.camStateMachine.SlowCam(false);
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
            // Order matters: a prioritized attack press wins over aim, and aim wins over leaving.
            // If none applies and sprint or dash is still active, the state stays stowed.
            if (InputManager.Instance.attackIsPressed && InputPrioritySorter.Instance.AttackIsPriority())
            {
                SwitchState(Factory.Ready());
            }
            else if (InputPrioritySorter.Instance.AimIsPriority())
            {
                SwitchState(Factory.Parry());
            }
            else if (!Ctx.IsSprintOrDashActive)
            {
                SwitchState(Factory.Idle());
            }
        }

        public override void InitializeSubState()
        {

        }
    }
}
