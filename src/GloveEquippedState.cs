/*
 * Root glove state for a raised glove. Entering calls SetEquipped(true), starts a coroutine that
 * allows unequipping only after EquipWaitTime, and chooses the starting substate. The choice reads
 * the one-shot EnterAttract and EnterCharge flags and clears whichever it consumes, so a later
 * entry does not repeat the action. Once the delay has passed, the glove unequips whenever the
 * substate is Idle.
 */
using UnityEngine;
using System.Collections;

namespace Sytatia
{
    public class GloveEquippedState : GloveBaseState
    {
        /// <summary>
        /// Stays false until the delay coroutine finishes, so an Idle substate right after
        /// equipping does not unequip at once.
        /// </summary>
        private bool canCheckForUnequip;
        private Coroutine unequipDelayCoroutine;
        
        public GloveEquippedState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory) 
            : base(currentContext, gloveStateFactory) 
        {
            IsRootState = true;    
        }

        public override void EnterState()
        {
            Ctx.SetEquipped(true);
            canCheckForUnequip = false;
            unequipDelayCoroutine = Ctx.StartCoroutine(BeginUnequipCheckAfterDelay());
            InitializeSubState();
        }

        public override void UpdateState()
        {
            CheckSwitchStates();
        }

        public override void ExitState()
        {
            // Leaving before the delay has elapsed must not leave the check running.
            if (unequipDelayCoroutine != null)
            {
                Ctx.StopCoroutine(unequipDelayCoroutine);
                unequipDelayCoroutine = null;
            }
        }

        public override void CheckSwitchStates()
        {
            // Compares the current substate by reference with the instance Ctx.states.Idle()
            // returns.
            if (CurrentSubstate() == Ctx.states.Idle() && canCheckForUnequip)
            {
                SwitchState(Factory.Unequipping());
            }
        }

        public override void InitializeSubState()
        {
            GloveBaseState subState;

            // Attract wins over charge when both flags are set, and the charge flag is then left
            // set. With neither flag, the glove only raises through Equipping.
            if (Ctx.EnterAttract)
            {
                Ctx.EnterAttract = false;
                subState = Factory.ReadyAttract();
            }
            else if (Ctx.EnterCharge)
            {
                Ctx.EnterCharge = false;
                subState = Factory.ChargeBlast();
            }
            else
            {
                subState = Factory.Equipping();
            }

            EnterSubState(subState);
        }

        private IEnumerator BeginUnequipCheckAfterDelay()
        {
            // The handle is cleared once the delay finishes, so ExitState does not stop a finished
            // coroutine.
            yield return new WaitForSeconds(Ctx.EquipWaitTime);
            canCheckForUnequip = true;
            unequipDelayCoroutine = null;
        }
    }
}
