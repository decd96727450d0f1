/*
 * Asset for one gun: its save ID and ammo settings, which GunStateMachine.LoadData overwrites in
 * place.
 */
using UnityEngine;

namespace Sytatia
{
    [CreateAssetMenu(fileName = "Gun", menuName = "Guns/Gun")]
    public class GunScriptableObject : ScriptableObject
    {
        [Tooltip("Stable save/load ID for this gun. Preserve existing IDs.")]
        public int ID;

        [Header("Ammo")]
        public AmmoConfig AmmoConfig = new AmmoConfig();
    }
}
