/*
 * Exposes the active gun's ammo as a player resource by reading its AmmoConfig through the gun
 * selector each time a property is read. Update polls every frame, compares the active gun and the
 * clip and reserve counts with the last snapshot, and raises ResourceChanged only when one of them
 * differs. If no selector is assigned, it is looked up among the children, inactive ones included.
 */
using System;
using UnityEngine;

namespace Sytatia
{
    [DisallowMultipleComponent]
    public class PlayerAmmo : MonoBehaviour, IPlayerAmmoResourceSource
    {
        [SerializeField] private PlayerResourceDefinition resourceDefinition;
        [SerializeField] private GunStateMachine gunSelector;

        private GunScriptableObject observedGun;
        private int observedClipAmmo;
        private int observedReserveAmmo;

        public PlayerResourceDefinition ResourceDefinition => resourceDefinition;
        /// <summary>
        /// The generic resource value covers only the clip; reserve ammo is reachable only through
        /// the ammo-specific properties.
        /// </summary>
        public float CurrentValue => ClipAmmo;
        public float MaximumValue => ClipCapacity;
        public bool IsResourceAvailable => ActiveAmmoConfig != null;

        public event Action<IPlayerResourceSource> ResourceChanged;
        public int ClipAmmo => ActiveAmmoConfig == null ? 0 : ActiveAmmoConfig.currentClip;
        public int ClipCapacity => ActiveAmmoConfig == null ? 0 : ActiveAmmoConfig.clipSize;
        public int ReserveAmmo => ActiveAmmoConfig == null ? 0 : ActiveAmmoConfig.currentAmmo;
        public int ReserveCapacity => ActiveAmmoConfig == null ? 0 : ActiveAmmoConfig.maxAmmo;


        /// <summary>
        /// Null when there is no selector or no active gun, which makes every ammo property above
        /// read 0.
        /// </summary>
        private AmmoConfig ActiveAmmoConfig =>
            gunSelector == null || gunSelector.ActiveGunScriptable == null
                ? null
                : gunSelector.ActiveGunScriptable.AmmoConfig;

        private void Awake()
        {
            ResolveGunSelector();
            // Taking the snapshot here means the first Update fires only if something changed
            // after Awake.
            CaptureSnapshot();
        }

        private void Update()
        {
            if (gunSelector == null)
                ResolveGunSelector();

            GunScriptableObject currentGun = gunSelector != null
                ? gunSelector.ActiveGunScriptable
                : null;
            int clipAmmo = ClipAmmo;
            int reserveAmmo = ReserveAmmo;

            // For example, one shot taking the clip from 30 to 29 fails this test, so the event
            // fires once and the new snapshot stops it repeating.
            if (currentGun == observedGun
                && clipAmmo == observedClipAmmo
                && reserveAmmo == observedReserveAmmo)
            {
                return;
            }

            // The snapshot is updated before the event is raised, so a handler that reads the
            // values sees what was just stored.
            CaptureSnapshot();
            ResourceChanged?.Invoke(this);
        }

        private void ResolveGunSelector()
        {
            if (gunSelector == null)
                gunSelector = GetComponentInChildren<GunStateMachine>(true);
        }

        private void CaptureSnapshot()
        {
            observedGun = gunSelector != null ? gunSelector.ActiveGunScriptable : null;
            observedClipAmmo = ClipAmmo;
            observedReserveAmmo = ReserveAmmo;
        }


    }
}
