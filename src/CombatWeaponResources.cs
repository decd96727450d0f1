/*
 * Enumerates how velocity-based impacts deal damage and when they take effect.
 */
using UnityEngine;

namespace Sytatia
{
    public enum VelocityImpactBehavior
    {
        Dull,
        Sharp,
        NoDamage
    }

    public enum VelocityImpactActivation
    {
        ArmedOnly,
        AlwaysActive
    }

}
