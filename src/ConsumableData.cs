using UnityEngine;

namespace Sytatia
{
    [System.Serializable]
    public struct ConsumableData
    {
        public string guid;
        public Vector3 scale;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
    }
}
