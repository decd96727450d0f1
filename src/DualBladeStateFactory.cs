/*
 * Builds one instance of each of the eight dual blade states up front, all sharing the same state
 * machine context and this factory, and hands out those same instances on every request. States
 * switch to one another through these accessors, so any field a state holds persists between its
 * entries.
 */
using System.Collections.Generic;
using UnityEngine.Scripting.APIUpdating;

namespace Sytatia
{
    [MovedFrom(true, "Sytatia", "Sytatia.Core", "KatanaStateFactory")]
    public class DualBladeStateFactory
    {
        DualBladeStateMachine context;
        /// <summary>
        /// Keyed by the state enum; every accessor below reads a key filled in the constructor, so
        /// lookups find their entry.
        /// </summary>
        Dictionary<DualBladeStates, DualBladeBaseState> states = new Dictionary<DualBladeStates, DualBladeBaseState>();
      
        public DualBladeStateFactory(DualBladeStateMachine currentContext)
        {
            context = currentContext;
            // Each state receives this factory so its transition checks can call the accessors
            // below.
            states[DualBladeStates.idle] = new DualBladeIdleState(context, this);
            states[DualBladeStates.heavyCharge] = new DualBladeHeavyChargeState(context, this);
            states[DualBladeStates.lightSlash] = new DualBladeLightSlashState(context, this);
            states[DualBladeStates.heavySlash] = new DualBladeHeavySlashState(context, this);
            states[DualBladeStates.parry] = new DualBladeParryState(context, this);
            states[DualBladeStates.parriedRecoil] = new DualBladeParriedRecoilState(context, this);
            states[DualBladeStates.stow] = new DualBladeStowState(context, this);
            states[DualBladeStates.ready] = new DualBladeReadyState(context, this);
        }

        public DualBladeBaseState Idle() { return states[DualBladeStates.idle]; }
        public DualBladeBaseState Ready() { return states[DualBladeStates.ready]; }
        public DualBladeBaseState LightSlash() { return states[DualBladeStates.lightSlash]; }
        public DualBladeBaseState HeavyCharge(){ return states[DualBladeStates.heavyCharge]; }
        public DualBladeBaseState HeavySlash() { return states[DualBladeStates.heavySlash]; }
        public DualBladeBaseState Parry() { return states[DualBladeStates.parry]; }
        public DualBladeBaseState ParriedRecoil() { return states[DualBladeStates.parriedRecoil]; }
        public DualBladeBaseState Stow() { return states[DualBladeStates.stow]; }
    }
}
