/*
 * Keeps the player's owned guns, the active gun and the firing and reload flags, and moves them in
 * and out of a GunSaveData. A catalog of gun assets is indexed by ID in Awake, and LoadData
 * resolves saved IDs through that index, so only catalogued guns come back. Pickup and LoadData
 * also set the Arsenal's mode and IDs on the same GameObject, and they put away the dual blades
 * when a gun becomes active. Ammo counts live on the gun assets themselves, not on this component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Owned guns and the active one. Picking up a gun puts the blades away, the mirror of
    /// DualBladeStateMachine.Pickup.
    /// </summary>
    [DisallowMultipleComponent]
    public class GunStateMachine : MonoBehaviour
    {
        [Header("Guns")]
        [Tooltip("Owned guns: the same assets the pickups hold.")]
        public List<GunScriptableObject> CurrentGuns = new List<GunScriptableObject>();
        public GunScriptableObject ActiveGunScriptable;

        [Header("Flags")]
        public bool isShooting = false;
        public bool isReloading = false;
        public bool isIncrementalReloading = false;

        [Header("Save/Load Catalog")]
        [Tooltip("Every gun asset that can be restored from a save file. IDs must be unique.")]
        [SerializeField] private List<GunScriptableObject> gunCatalog = new List<GunScriptableObject>();
        /// <summary>
        /// Index from ID to asset, built from gunCatalog; if two assets share an ID, the later one
        /// in the list wins.
        /// </summary>
        readonly Dictionary<int, GunScriptableObject> gunCatalogLookup = new Dictionary<int, GunScriptableObject>();

        void Awake()
        {
            RebuildGunCatalogLookup();
        }

        void RebuildGunCatalogLookup()
        {
            // Cleared first so a rebuild drops assets taken out of the catalog.
            gunCatalogLookup.Clear();

            if (gunCatalog == null)
                return;

            foreach (var gun in gunCatalog)
            {
                if (gun == null)
                    continue;

                // The indexer is used instead of Add, so a duplicate ID overwrites the earlier
                // entry instead of throwing.
                gunCatalogLookup[gun.ID] = gun;
            }
        }

        public void Pickup(GunScriptableObject gun)
        {
            if (gun == null)
                return;

            DualBladeStateMachine dbsm = GetComponent<DualBladeStateMachine>();
            Arsenal arsenal = GetComponent<Arsenal>();

            // A gun already owned is not added twice, but picking it up still makes it the active
            // gun.
            if (!CurrentGuns.Contains(gun))
                CurrentGuns.Add(gun);

            // The blades are put away only when they are the weapon currently out.
            if (arsenal.currentMode == Arsenal.WeaponMode.DualBlade && dbsm != null)
            {
                dbsm.Despawn(dbsm.ActiveDualBladeScriptable);
            }
            // lastID must be taken before currentID is overwritten: with currentID 3, picking up
            // gun 7 leaves lastID 3 and currentID 7.
            arsenal.lastID = arsenal.currentID;
            arsenal.currentID = gun.ID;
            arsenal.currentMode = Arsenal.WeaponMode.Gun;
            ActiveGunScriptable = gun;
        }

        /// <summary>
        /// Clears the firing and reload flags and the active gun; the owned guns and the Arsenal
        /// are left as they are.
        /// </summary>
        public void Despawn(GunScriptableObject activeGun)
        {
            isShooting = false;
            isReloading = false;
            isIncrementalReloading = false;
            ActiveGunScriptable = null;
        }

        #region Save and Load System
        public void SaveData(ref GunSaveData data)
        {
            // New lists are made on each call, so saving twice into the same record does not
            // append to the first save.
            data.ownedGunIDs = new List<int>();
            data.ammo = new List<GunAmmoSaveData>();

            foreach (var gun in CurrentGuns)
            {
                if (gun == null)
                    continue;

                data.ownedGunIDs.Add(gun.ID);
                // One ammo entry per saved gun; a gun with no AmmoConfig is saved as 0 clip and 0
                // ammo.
                data.ammo.Add(new GunAmmoSaveData()
                {
                    gunID = gun.ID,
                    currentClip = gun.AmmoConfig != null ? gun.AmmoConfig.currentClip : 0,
                    currentAmmo = gun.AmmoConfig != null ? gun.AmmoConfig.currentAmmo : 0
                });
            }

            // -1 marks no active gun, and LoadData only restores active IDs of 0 or more.
            data.activeGunID = ActiveGunScriptable != null
                ? ActiveGunScriptable.ID
                : -1;

            Arsenal arsenal = GetComponent<Arsenal>();
            data.currentID = arsenal != null ? arsenal.currentID : -1;
        }

        public void LoadData(GunSaveData data)
        {
            // Rebuilds when the index is empty, which covers a load that runs before Awake.
            if (gunCatalogLookup.Count == 0)
                RebuildGunCatalogLookup();

            // The owned list is replaced, not merged, and IDs missing from the catalog are
            // dropped: with catalog IDs 2 and 5, saved IDs 2, 5 and 9 restore two guns.
            CurrentGuns.Clear();
            if (data.ownedGunIDs != null)
            {
                foreach (int id in data.ownedGunIDs)
                {
                    if (gunCatalogLookup.TryGetValue(id, out var gun) && !CurrentGuns.Contains(gun))
                        CurrentGuns.Add(gun);
                }
            }

            if (data.ammo != null)
            {
                foreach (GunAmmoSaveData ammo in data.ammo)
                {
                    // Ammo is written for any catalogued gun, whether it is owned or not.
                    if (!gunCatalogLookup.TryGetValue(ammo.gunID, out var gun))
                        continue;

                    // Writes into the asset itself, so every holder of that asset sees the
                    // restored counts.
                    if (gun.AmmoConfig == null)
                        gun.AmmoConfig = new AmmoConfig();
                    gun.AmmoConfig.currentClip = ammo.currentClip;
                    gun.AmmoConfig.currentAmmo = ammo.currentAmmo;
                }
            }

            // Resets the flags and the active gun before restoring, so a missing or -1 active ID
            // leaves no gun out.
            Despawn(ActiveGunScriptable);
            if (data.activeGunID >= 0 && gunCatalogLookup.TryGetValue(data.activeGunID, out var activeGun))
                ActiveGunScriptable = activeGun;

            // The weapon out at save time comes back: the active gun, otherwise the blades if
            // they were restored before this call.
            Arsenal arsenal = GetComponent<Arsenal>();
            if (arsenal == null)
                return;

            DualBladeStateMachine dbsm = GetComponent<DualBladeStateMachine>();
            // currentID is restored from the save whatever the mode ends up being.
            arsenal.currentID = data.currentID;
            // The gun wins over the blades; if neither is active, the Arsenal's mode is left
            // unchanged.
            if (ActiveGunScriptable != null)
            {
                if (dbsm != null && dbsm.ActiveDualBladeScriptable != null)
                    dbsm.Despawn(dbsm.ActiveDualBladeScriptable);
                arsenal.currentMode = Arsenal.WeaponMode.Gun;
            }
            else if (dbsm != null && dbsm.ActiveDualBladeScriptable != null)
            {
                arsenal.currentMode = Arsenal.WeaponMode.DualBlade;
            }
        }
        #endregion
    }
}
