/*
 * Enumerates internal player movement states, covering ground, air, wall, dash and mantle modes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sytatia
{
    internal enum PlayerStates
    {
        idle,
        walk,
        sprint,
        crouch,
        grounded,
        slope,
        jump,
        fall,
        wallrun,
        wallcharge,
        walljump,
        dash,
        mantle
    }
}
