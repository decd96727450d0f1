using UnityEngine;

namespace Sytatia
{
    /// <summary>
    /// Marks a saveable object with the ID ObjectManager uses to find its prefab when loading.
    /// </summary>
    public class PrefabGuid : MonoBehaviour
    {
        public string guid;
    }
}
