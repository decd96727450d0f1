// Stand-in for the Unity engine: UnityEngine.Random over a seeded System.Random (seed 0 until InitState).
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Unity seeds its generator differently each run, and System.Random gives other numbers
        /// than Unity's generator for the same seed, so no sequence here matches Unity's.
        /// </summary>
        private static System.Random generator = new System.Random(0);

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        // A number in [0, 1].
        public static float value => (float)generator.NextDouble();

        // An int in [minInclusive, maxExclusive); minInclusive when the range is empty.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return generator.Next(minInclusive, maxExclusive);
        }

        // A float in [minInclusive, maxInclusive].
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + value * (maxInclusive - minInclusive);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 point = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (point.sqrMagnitude <= 1f)
                    {
                        return point;
                    }
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 point = insideUnitSphere;
                    if (point.sqrMagnitude > 1e-4f)
                    {
                        return point.normalized;
                    }
                }
            }
        }
    }
}
