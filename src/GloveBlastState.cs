/*
 * Glove substate that starts a blast on entry, plays its animation and spawns a blast with the
 * current charge. It returns to Idle once the blast window closes.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveBlastState : GloveBaseState
    {
        public GloveBlastState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {
        }

        public override void EnterState()
        {
            Ctx.StartBlast();
            Ctx.PlayGloveAnimation(Ctx.blastHash);
            // The charge is read from input at the moment of entry, so later input changes do not
            // affect this blast.
            Ctx.SpawnBlast(InputManager.Instance.gloveBlastCharge);
            InitializeSubState();
        }

        public override void UpdateState() { CheckSwitchStates(); }

        public override void ExitState() { }

        public override void CheckSwitchStates()
        {
            if (!Ctx.BlastWindow)
                SwitchState(Factory.Idle());
        }

        public override void InitializeSubState() { }
    }
}
