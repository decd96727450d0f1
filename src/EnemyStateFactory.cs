/*
 * Creates one instance of each of the twelve enemy states for a state machine and hands them out
 * by name. Every getter returns that same instance, so state fields such as queued actions persist
 * between entries. States are looked up here instead of being built on each switch.
 */
using System.Collections.Generic;

namespace Sytatia
{
    public sealed class EnemyStateFactory
    {
        /// <summary>
        /// Keyed by EnemyStates. Each key is filled in the constructor, so every getter below finds
        /// its entry.
        /// </summary>
        private readonly Dictionary<EnemyStates, EnemyBaseState> states = new Dictionary<EnemyStates, EnemyBaseState>();

        public EnemyStateFactory(EnemyStateMachine context)
        {
            // Passing this during construction works because the state constructors only store the
            // factory reference.
            states[EnemyStates.Alive] = new EnemyAliveState(context, this);
            states[EnemyStates.Dead] = new EnemyDeadState(context, this);
            states[EnemyStates.Grounded] = new EnemyGroundedState(context, this);
            states[EnemyStates.Stationary] = new EnemyStationaryState(context, this);
            states[EnemyStates.Unaware] = new EnemyUnawareState(context, this);
            states[EnemyStates.Idle] = new EnemyIdleState(context, this);
            states[EnemyStates.Combat] = new EnemyCombatState(context, this);
            states[EnemyStates.FaceTarget] = new EnemyFaceTargetState(context, this);
            states[EnemyStates.Melee] = new EnemyMeleeState(context, this);
            states[EnemyStates.Throw] = new EnemyThrowState(context, this);
            states[EnemyStates.Defense] = new EnemyDefenseState(context, this);
            states[EnemyStates.Staggered] = new EnemyStaggeredState(context, this);
        }

        public EnemyBaseState Alive() => states[EnemyStates.Alive];
        public EnemyBaseState Dead() => states[EnemyStates.Dead];
        public EnemyBaseState Grounded() => states[EnemyStates.Grounded];
        public EnemyBaseState Stationary() => states[EnemyStates.Stationary];
        public EnemyBaseState Unaware() => states[EnemyStates.Unaware];
        public EnemyBaseState Idle() => states[EnemyStates.Idle];
        public EnemyBaseState Combat() => states[EnemyStates.Combat];
        public EnemyBaseState FaceTarget() => states[EnemyStates.FaceTarget];
        /// <summary>
        /// These three return their concrete types so FaceTarget can queue an attack, a throw or a
        /// defense before switching. Each cast matches the type stored under that key above.
        /// </summary>
        public EnemyMeleeState Melee() => (EnemyMeleeState)states[EnemyStates.Melee];
        public EnemyThrowState Throw() => (EnemyThrowState)states[EnemyStates.Throw];
        public EnemyDefenseState Defense() => (EnemyDefenseState)states[EnemyStates.Defense];
        public EnemyBaseState Staggered() => states[EnemyStates.Staggered];
    }
}
