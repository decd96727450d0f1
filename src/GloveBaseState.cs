using UnityEngine;

namespace Sytatia
{
    public abstract class GloveBaseState
    {
        private bool isRootState = false;

        private GloveStateMachine ctx;
        private GloveStateFactory factory;
        //This is a factory pattern, we are encapsulating the creation of states to use a dynamic handle of instance 
        private GloveBaseState currentSubState;
        //Current sub state stores the current subState
        private GloveBaseState currentSuperState;
        //Current super state stores the current super state

        public GloveBaseState(GloveStateMachine currentContext, GloveStateFactory gloveStateFactory)
        {
            //Assign current state from the state machine, this is how the state machine passes itself 
            ctx = currentContext;
            //We use the factory for our new state to instantiate it 
            factory = gloveStateFactory;

        }


        //the current state should be able to implement certain methods including Entry Update and Exit
        public abstract void EnterState();

        public abstract void UpdateState();

        public abstract void ExitState();
        //Check other states is responsible for deciding when to swap states, this logic has to be coded manually 


        public abstract void CheckSwitchStates();
        //Holds implements methods, a state can tell what the current state is and check if it can the transition to another states 

        public abstract void InitializeSubState();
        //used to initialize the current substate 


        //used to implement multiple state update layers 
        public void UpdateStates()
        {
            UpdateState();
            if (currentSubState != null)
            {
                currentSubState.UpdateStates();
            }
        }

        protected bool IsRootState { set { isRootState = value; } }
        protected GloveStateMachine Ctx { get { return ctx; } }

        protected GloveStateFactory Factory { get { return factory; } }

        public GloveBaseState CurrentSubstate()
        {
            return currentSubState;
        }

        public GloveBaseState CurrentSuperstate()
        {
            return currentSuperState;
        }

        public virtual void FixedUpdateState()
        {
        }

        //Exit the current state, then call the enter method on the new state 
        // the context method is set upon the state machine to access the current state 
        protected void SwitchState(GloveBaseState newState)
        {
            //Exit the current state, code then enters the new state 
            ExitState();

            if (newState.isRootState)
            {
                // Clear the chain from our old superstate upward so no parent still
                // references this hierarchy as an active subtree. Otherwise a later
                // SwitchState from an unrelated state follows the stale super chain,
                // exiting this state *after* entering the new one and undoing
                // whatever the new state just set up.
                for (GloveBaseState ancestor = currentSuperState; ancestor != null; ancestor = ancestor.currentSuperState)
                {
                    ancestor.currentSubState = null;
                    ancestor.ExitState();
                }

                currentSuperState = null;
                newState.currentSuperState = null;

                ctx.CurrentState = newState;
                newState.EnterState();

            }
            else if (isRootState)
            {
                ctx.CurrentState = newState;
                newState.EnterState();
            }

            else if (currentSuperState != null)
            {
                currentSuperState.EnterSubState(newState);
            }

        }

        // A gesture raises the lowered glove: Equipped reads the flag and goes straight to the action,
        // and a single tap sets none, so it only raises the glove (Equipping). True when it switched.
        protected bool TryRaiseOnGesture()
        {
            InputManager input = InputManager.Instance;
            if (input == null)
                return false;

            if (input.gloveDoubleTap && Ctx.CanAttractObject)
                Ctx.EnterAttract = true;
            else if (input.gloveCharging)
                Ctx.EnterCharge = true;
            else if (!input.gloveTap)
                return false;

            SwitchState(Factory.Equipped());
            return true;
        }

        public void FixedUpdateStates()
        {
            FixedUpdateState();
            if (currentSubState != null)
            {
                currentSubState.FixedUpdateStates();
            }
        }

        protected void SetSuperState(GloveBaseState newSuperState)
        {
            currentSuperState = newSuperState;
        }

        //How will the super state switch states among the substates
        protected void EnterSubState(GloveBaseState newSubState)
        {
            //First set the current substate 
            currentSubState = newSubState;
            //Define a look up reference using the super state 
            newSubState.SetSuperState(this);

            //Enter the new state 
            newSubState.EnterState();
        }

    }
}
