/*
 * Stores the player's health as one float for saving.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Sytatia
{
    [System.Serializable]
    public struct PlayerHealthSaveData
    {
        public float health;
    }
}
