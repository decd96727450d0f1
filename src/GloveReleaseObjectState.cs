/*
 * Drops the held object on entry, then keeps the glove in this state for a fixed 0.18 seconds
 * before returning to Idle, with no input checked in the meantime.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveReleaseObjectState : GloveBaseState
    {
        private const float ReleaseDuration = 0.18f;
        private float enterTime;

        public GloveReleaseObjectState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {
        }

        public override void EnterState()
        {
            Ctx.ReleaseHeldObject();
            enterTime = Time.time;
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
            // Time.time is scaled, so a time scale of zero keeps the glove in this state.
            if (Time.time - enterTime >= ReleaseDuration)
            {
                SwitchState(Factory.Idle());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
