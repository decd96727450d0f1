using System.Collections.Generic;

namespace Sytatia
{
    public class CamStateFactory
    {
        CamStateMachine context;
        Dictionary<CamStates, CamBaseState> states = new Dictionary<CamStates, CamBaseState>();

        public CamStateFactory(CamStateMachine currentContext)
        {
            context = currentContext;
            states[CamStates.idle] = new CamIdleState(context, this);
            states[CamStates.aim] = new CamAimState(context, this);
        }

        public CamBaseState Idle() { return states[CamStates.idle]; }
        public CamBaseState Aim() { return states[CamStates.aim]; }
    }
}
