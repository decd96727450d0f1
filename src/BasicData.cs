using UnityEngine;

namespace Sytatia
{
    [System.Serializable]
    public struct BasicData
    {
        public string guid;
        public Vector3 scale;
        public Vector3 position;
        public Quaternion rotation;
    }
}
