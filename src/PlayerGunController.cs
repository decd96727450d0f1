/*
 * Declares the gun states and a serializable gun save record holding owned gun IDs, an active and
 * a current ID, and a list of ammo entries.
 */
using Cinemachine;
using UnityEngine;

using System.Collections.Generic;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Sytatia.Guns.Modifiers;

namespace Sytatia
{
    /// <summary>
    /// Internal, so these states are visible only inside this assembly.
    /// </summary>
    internal enum GunStates
    {
        rest,
        shoot,
        noShoot,
        reload,
        incrementalReload,
        aim,
        stow,
    }

    [System.Serializable]
    public struct GunSaveData
    {
        public List<int> ownedGunIDs;
        public int activeGunID;
        public int currentID;

        public List<GunAmmoSaveData> ammo;
    }
}
