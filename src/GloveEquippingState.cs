/*
 * Glove substate shown while the glove is raising. It plays the idle animation and moves to Idle
 * once the context reports the glove raised.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveEquippingState : GloveBaseState
    {
        public GloveEquippingState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory) 
            : base(currentContext, gloveStateFactory) 
        {
            
        }
        
        public override void EnterState()
        {
            Ctx.PlayGloveAnimation(Ctx.idleHash);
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
            // Polled every frame; until GloveRaised is true the state stays active.
            if (Ctx.GloveRaised)
            {
                SwitchState(Factory.Idle());
            }
        }

        public override void InitializeSubState()
        {
            
        }
    }
}
