/*
 * Defines the set of gun categories as a plain enum.
 */
using UnityEngine;
using Sytatia.Guns.Modifiers;

namespace Sytatia
{
    public enum GunType
    {
        Pistol,
        SMG,
        Shotgun,
        Revolver
    }
}
