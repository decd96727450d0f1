/*
 * Builds one instance of each glove state up front, keyed by the GloveState enum, and returns
 * those same instances on every request. Because the states are reused, each state's EnterState
 * must reset the per-visit fields it relies on, as the hold state does with its spin, bob and
 * forgiveness timer.
 */
using System.Collections.Generic;

namespace Sytatia
{
    public class GloveStateFactory
    {
        private GloveStateMachine context;
        /// <summary>
        /// Filled with twelve entries in the constructor, and nothing shown adds or removes entries
        /// later, so each accessor returns the same object for the factory's lifetime.
        /// </summary>
        private Dictionary<GloveState, GloveBaseState> states = new Dictionary<GloveState, GloveBaseState>();

        /// <summary>
        /// Every state receives the same context and this factory, so a state switches by asking
        /// the factory instead of constructing its successor.
        /// </summary>
        public GloveStateFactory(GloveStateMachine currentContext)
        {
            context = currentContext;
            states[GloveState.Unequipped] = new GloveUnequippedState(context, this);
            states[GloveState.Unequipping] = new GloveUnequippingState(context, this);
            states[GloveState.Equipped] = new GloveEquippedState(context, this);
            states[GloveState.Equipping] = new GloveEquippingState(context, this);
            states[GloveState.ReadyAttract] = new GloveReadyAttractState(context, this);
            states[GloveState.Attract] = new GloveAttractState(context, this);
            states[GloveState.Idle] = new GloveIdleState(context, this);
            states[GloveState.Hold] = new GloveHoldState(context, this);
            states[GloveState.ReleaseObject] = new GloveReleaseObjectState(context, this);
            states[GloveState.ChargeBlast] = new GloveChargeBlastState(context, this);
            states[GloveState.Blast] = new GloveBlastState(context, this);
            states[GloveState.BlastProjectile] = new GloveBlastProjectileState(context, this);
        }

        /// <summary>
        /// The accessors index the dictionary directly and throw KeyNotFoundException for a missing
        /// key, so a new enum value also needs an entry in the constructor.
        /// </summary>
        public GloveBaseState Unequipped() { return states[GloveState.Unequipped]; }
        public GloveBaseState Unequipping() { return states[GloveState.Unequipping]; }
        public GloveBaseState Equipped() { return states[GloveState.Equipped]; }
        public GloveBaseState Equipping() { return states[GloveState.Equipping]; }
        public GloveBaseState Idle() { return states[GloveState.Idle]; }
        public GloveBaseState ReadyAttract() { return states[GloveState.ReadyAttract]; }
        public GloveBaseState Attract() { return states[GloveState.Attract]; }
        public GloveBaseState Hold() { return states[GloveState.Hold]; }
        public GloveBaseState ReleaseObject() { return states[GloveState.ReleaseObject]; }
        public GloveBaseState ChargeBlast() { return states[GloveState.ChargeBlast]; }
        public GloveBaseState Blast() { return states[GloveState.Blast]; }
        public GloveBaseState BlastProjectile() { return states[GloveState.BlastProjectile]; }
    }
}
