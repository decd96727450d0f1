using UnityEngine;

namespace Sytatia
{
    public class GloveUnequippedState : GloveBaseState
    {
        public GloveUnequippedState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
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
            if (InputManager.Instance == null)
            {
                return;
            }

            // A gesture raises the glove; Equipped reads the flag and goes straight to the action.
            if (InputManager.Instance.gloveDoubleTap && Ctx.CanAttractObject)
            {
                Ctx.EnterAttract = true;
                SwitchState(Factory.Equipped());
                return;
            }

            if (InputManager.Instance.gloveCharging)
            {
                Ctx.EnterCharge = true;
                SwitchState(Factory.Equipped());
                return;
            }

            // A single tap sets no flag, so Equipped only raises the glove (Equipping).
            if (InputManager.Instance.gloveTap)
            {
                SwitchState(Factory.Equipped());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
