/*
 * Short wind-up before attraction. It plays the attract animation and, after a fixed delay, moves
 * to Attract, or returns to Idle once there is neither an attractable object nor a detected one.
 */
using UnityEngine;

namespace Sytatia
{
    public class GloveReadyAttractState : GloveBaseState
    {
        /// <summary>
        /// Compared against Time.time, so at 60 fps the switch lands about four frames after entry.
        /// </summary>
        private const float ReadyDuration = 0.06f;
        private float enterTime;

        public GloveReadyAttractState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
            : base(currentContext, gloveStateFactory)
        {
        }

        public override void EnterState()
        {
            Ctx.PlayGloveAnimation(Ctx.attractHash, -1f);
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
            // Either condition on its own keeps the wind-up running.
            if (!Ctx.CanAttractObject && Ctx.detectedObject == null)
            {
                SwitchState(Factory.Idle());
                return;
            }

            if (Time.time - enterTime >= ReadyDuration)
            {
                SwitchState(Factory.Attract());
            }
        }

        public override void InitializeSubState()
        {
        }
    }
}
