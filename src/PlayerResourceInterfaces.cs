/*
 * Describes a player resource by current value, maximum and availability, with an event carrying a
 * source on change; the ammo form adds clip and reserve counts and capacities.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    public interface IPlayerResourceSource
    {
        PlayerResourceDefinition ResourceDefinition { get; }
        float CurrentValue { get; }
        float MaximumValue { get; }
        bool IsResourceAvailable { get; }
        event Action<IPlayerResourceSource> ResourceChanged;
    }

    public interface IPlayerAmmoResourceSource : IPlayerResourceSource
    {
        int ClipAmmo { get; }
        int ClipCapacity { get; }
        int ReserveAmmo { get; }
        int ReserveCapacity { get; }
    }
}
