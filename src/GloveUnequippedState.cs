/*
 * This is the root glove state for a lowered glove. It has no sub-states and does nothing on entry
 * or exit, and each update only checks for a gesture that raises the glove again.
 */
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
            TryRaiseOnGesture();
        }

        public override void InitializeSubState()
        {
        }
    }
}
