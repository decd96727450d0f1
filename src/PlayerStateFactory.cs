/*
 * Creates one instance of each of the nine player states at construction, each sharing the same
 * PlayerStateMachine context and this factory, and stores them in a dictionary keyed by
 * PlayerStates. The accessors return those same instances on every call, so states are compared by
 * reference (the slope state tests CurrentSubstate() == Factory.Crouch()) and any field a state
 * holds survives between visits to it.
 */
using System.Collections.Generic;

namespace Sytatia
{
    public class PlayerStateFactory
    {
        PlayerStateMachine context;
        Dictionary<PlayerStates, PlayerBaseState> states = new Dictionary<PlayerStates, PlayerBaseState>();

        public PlayerStateFactory(PlayerStateMachine currentContext)
        {
            context = currentContext;
            states[PlayerStates.idle] = new PlayerIdleState(context, this);
            states[PlayerStates.walk] = new PlayerWalkState(context, this);
            states[PlayerStates.sprint] = new PlayerSprintState(context, this);
            states[PlayerStates.crouch] = new PlayerCrouchState(context, this);
            states[PlayerStates.dash] = new PlayerDashState(context, this);
            states[PlayerStates.grounded] = new PlayerGroundedState(context, this);
            states[PlayerStates.slope] = new PlayerSlopeState(context, this);
            states[PlayerStates.jump] = new PlayerJumpState(context, this);
            states[PlayerStates.fall] = new PlayerFallState(context, this);
        }

        /// <summary>
        /// Each accessor is a dictionary lookup of an instance made in the constructor, so
        /// switching states allocates nothing.
        /// </summary>
        public PlayerBaseState Idle() { return states[PlayerStates.idle]; }
        public PlayerBaseState Walk() { return states[PlayerStates.walk]; }
        public PlayerBaseState Sprint() { return states[PlayerStates.sprint]; }
        public PlayerBaseState Crouch() { return states[PlayerStates.crouch]; }
        public PlayerBaseState Dash() { return states[PlayerStates.dash]; }
        public PlayerBaseState Grounded() { return states[PlayerStates.grounded]; }
        public PlayerBaseState Slope() { return states[PlayerStates.slope]; }
        public PlayerBaseState Jump() { return states[PlayerStates.jump]; }
        public PlayerBaseState Fall() { return states[PlayerStates.fall]; }
    }
}
