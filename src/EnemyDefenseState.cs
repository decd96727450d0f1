/*
 * Action substate that performs one queued defensive action. FaceTarget queues the config, and
 * entry starts the defense on the context's EnemyDefense. Each update may turn toward the target
 * and, when the action asks for it, open and close the parry window on a timer. The state returns
 * to FaceTarget when the action finishes, when the defense stops, or when the defense never
 * started.
 */
using UnityEngine;

namespace Sytatia
{
    public sealed class EnemyDefenseState : EnemyBaseState
    {
        /// <summary>
        /// QueueDefense fills this before the switch, and EnterState moves it into selectedAction.
        /// This handoff is needed because the factory hands out one shared instance.
        /// </summary>
        private EnemyDefenseActionConfig queuedAction;
        private EnemyDefenseActionConfig selectedAction;
        private bool defenseStarted;
        private bool actionComplete;
        private bool fallbackParryOpened;
        private bool fallbackParryClosed;
        private float defenseStartTime;

        public override string DebugName => "Defense";

        public EnemyDefenseState(EnemyStateMachine context, EnemyStateFactory factory)
            : base(context, factory, EnemyStateRegion.Action)
        {
        }

        public void QueueDefense(EnemyDefenseActionConfig action)
        {
            queuedAction = action;
        }

        public override void EnterState()
        {
            selectedAction = queuedAction;
            queuedAction = null;
            actionComplete = false;
            fallbackParryOpened = false;
            fallbackParryClosed = false;
            defenseStartTime = Time.time;

            EnemyDefense defense = Ctx.Defense;
            // selectedAction is only dereferenced later when defenseStarted is true. A null queue
            // or a refused BeginDefense therefore just sends the next update back to FaceTarget.
            defenseStarted = defense != null && selectedAction != null && defense.BeginDefense(selectedAction.DefenseConfig);
            if (!defenseStarted)
            {
                return;
            }

            Ctx.MarkCombatActionStarted(selectedAction);
            Ctx.PlayCombatActionAnimation(selectedAction);
        }

        public override void UpdateState()
        {
            if (!defenseStarted || Ctx.Defense == null)
            {
                SwitchState(Factory.FaceTarget());
                return;
            }

            if (selectedAction.FaceTargetWhileDefending)
            {
                Ctx.RequestFacingTarget();
            }

            if (selectedAction.UseFallbackTiming)
            {
                TickFallbackTiming();
            }

            CheckSwitchStates();
        }

        public override void FixedUpdateState()
        {
        }

        public override void ExitState()
        {
            // Ends the defense however the state is left, including a switch before FinishDefense.
            // It also resets the flags for the shared instance's next entry.
            Ctx.Defense?.EndDefense();
            selectedAction = null;
            defenseStarted = false;
            actionComplete = false;
            fallbackParryOpened = false;
            fallbackParryClosed = false;
        }

        public override void CheckSwitchStates()
        {
            EnemyDefense defense = Ctx.Defense;
            if (actionComplete || defense == null || !defense.IsDefending)
            {
                SwitchState(Factory.FaceTarget());
            }
        }

        public override void InitializeSubState()
        {
        }

        /// <summary>
        /// Public, so callers other than the fallback timer can drive the parry window. The call is
        /// ignored unless this entry actually started a defense.
        /// </summary>
        public void OpenParryWindow()
        {
            if (defenseStarted)
            {
                Ctx.Defense?.OpenParryWindow();
            }
        }

        public void CloseParryWindow()
        {
            if (defenseStarted)
            {
                Ctx.Defense?.CloseParryWindow();
            }
        }

        /// <summary>
        /// Ends the defense and flags completion. CheckSwitchStates, later in the same update, then
        /// switches back to FaceTarget.
        /// </summary>
        public void FinishDefense()
        {
            if (!defenseStarted)
            {
                return;
            }

            Ctx.Defense?.EndDefense();
            actionComplete = true;
        }

        private void TickFallbackTiming()
        {
            // Times count from defenseStartTime. With ParryWindowStart 0.2, ParryWindowDuration
            // 0.3 and DefenseDuration 1.0, the window opens at 0.2 s, closes at 0.5 s, and the
            // defense finishes at 1.0 s. The flags make each step fire once. A window duration of
            // zero never opens the window, and closing only happens after an opening.
            float elapsed = Time.time - defenseStartTime;
            float openTime = selectedAction.ParryWindowStart;
            float closeTime = openTime + selectedAction.ParryWindowDuration;

            if (!fallbackParryOpened && selectedAction.ParryWindowDuration > 0f && elapsed >= openTime)
            {
                fallbackParryOpened = true;
                OpenParryWindow();
            }

            if (fallbackParryOpened && !fallbackParryClosed && elapsed >= closeTime)
            {
                fallbackParryClosed = true;
                CloseParryWindow();
            }

            if (elapsed >= selectedAction.DefenseDuration)
            {
                FinishDefense();
            }
        }
    }
}
