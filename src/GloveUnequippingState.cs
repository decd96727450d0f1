/*
 * This root glove state runs while the glove is being lowered. Entering it marks the glove
 * unequipped at once, and each update waits for the lowering to finish before switching to
 * Unequipped.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveUnequippingState : GloveBaseState
    {
        public GloveUnequippingState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {
            IsRootState = true;
        }

        public override void EnterState()
        {
            // The equipped flag drops as soon as lowering starts, not when the glove is fully
            // down.
            Ctx.SetEquipped(false);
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
            // A new gesture while lowering raises the glove again, as from Unequipped.
            if (TryRaiseOnGesture())
            {
                return;
            }

            // The gesture check runs first, so a gesture on the frame the glove reaches lowered
            // wins over the switch to Unequipped.
            if (Ctx.GloveLowered)
            {
                SwitchState(Factory.Unequipped());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
