/*
 * Light slash root behavior, which forwards every step to the shared slash helpers in
 * DualBladeSlashStateBase with Light strength.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaLightSlashState")]
    public sealed class DualBladeLightSlashState : DualBladeSlashStateBase
    {
        public DualBladeLightSlashState(DualBladeStateMachine currentContext,
                                        DualBladeStateFactory dualBladeStateFactory)
            : base(currentContext, dualBladeStateFactory)
        {
        }

        public override void EnterState()
        {
            // The strength passed here is what separates this state from the heavy slash.
            EnterSlash(DualBladeAttackStrength.Light);
            InitializeSubState();
        }

        public override void UpdateState()
        {
            UpdateSlash();
            CheckSwitchStates();
        }

        public override void ExitState()
        {
            ExitSlash();
        }

        public override void CheckSwitchStates()
        {
            CheckSlashTransitions();
        }

        public override void InitializeSubState()
        {
        }
    }
}
