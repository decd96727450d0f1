/*
 * Heavy slash root behavior, which forwards every step to the shared slash helpers in
 * DualBladeSlashStateBase with Heavy strength.
 */
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaHeavySlashState")]
    public sealed class DualBladeHeavySlashState : DualBladeSlashStateBase
    {
        public DualBladeHeavySlashState(DualBladeStateMachine currentContext,
                                        DualBladeStateFactory dualBladeStateFactory)
            : base(currentContext, dualBladeStateFactory)
        {
        }

        public override void EnterState()
        {
            // The shared entry helper runs before sub-state setup, matching the order in the other
            // slash state.
            EnterSlash(DualBladeAttackStrength.Heavy);
            InitializeSubState();
        }

        public override void UpdateState()
        {
            UpdateSlash();
            CheckSwitchStates();
        }

        public override void ExitState() => ExitSlash();

        public override void CheckSwitchStates() => CheckSlashTransitions();

        public override void InitializeSubState()
        {
        }
    }
}
