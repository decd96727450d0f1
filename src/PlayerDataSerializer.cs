/*
 * Defines serializable structs for saved state: object data lists grouped by kind, the player's
 * position and velocity, and a scene ID string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sytatia
{
    [System.Serializable]
    public struct ObjectConsumableData
    {
        public List<ConsumableData> consumableList;
        public List<BasicData> basicList;
        public List<DestructableData> destructableList;
    }

    [System.Serializable]
    public struct PlayerSaveData
    {
        public Vector3 playerPos;
        public Vector3 playerVelocity;
    }

    [System.Serializable]
    public struct SceneSaveData
    {
        public string ID;
    }
}
