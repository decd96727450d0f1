/*
 * Serializable pair of GameObject references, a prefab asset and a parent, set in the inspector.
 */
using UnityEngine;

namespace Sytatia
{
    [System.Serializable]
    public class PrefabData
    {
        public GameObject prefabAsset;
        public GameObject parent;
    }
}
