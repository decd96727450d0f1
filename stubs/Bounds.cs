// Stand-in for the Unity engine: the axis-aligned Bounds box.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Bounds, has no size, extents or max.
    /// </summary>
    [Serializable]
    public struct Bounds
    {
        private Vector3 boxCenter;
        private Vector3 boxExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            boxCenter = center;
            boxExtents = size * 0.5f;
        }

        public Vector3 center
        {
            get => boxCenter;
            set => boxCenter = value;
        }

        public Vector3 min => boxCenter - boxExtents;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", boxCenter, boxExtents);
        }
    }
}
