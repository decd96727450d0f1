// Stand-in for the Unity engine: the axis-aligned Bounds box.
using System;
using System.Globalization;

namespace UnityEngine
{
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

        public Vector3 size
        {
            get => boxExtents * 2f;
            set => boxExtents = value * 0.5f;
        }

        public Vector3 extents
        {
            get => boxExtents;
            set => boxExtents = value;
        }

        public Vector3 min => boxCenter - boxExtents;
        public Vector3 max => boxCenter + boxExtents;

        public bool Contains(Vector3 point)
        {
            Vector3 low = min;
            Vector3 high = max;
            return point.x >= low.x && point.x <= high.x
                && point.y >= low.y && point.y <= high.y
                && point.z >= low.z && point.z <= high.z;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", boxCenter, boxExtents);
        }
    }
}
