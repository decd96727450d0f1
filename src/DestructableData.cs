using UnityEngine;

namespace Sytatia
{
    [System.Serializable]
    public struct DestructableData
    {
        public string guid;
        public Vector3 scale;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 velocity;
        public float currentHealth;
    }
}
