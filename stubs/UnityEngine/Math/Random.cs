// Engine stand-in: global random number source backed by System.Random.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Seeded sequences differ from Unity's, which uses its own xorshift generator rather than
    /// System.Random; members such as state, insideUnitSphere, onUnitSphere and rotation are
    /// absent.
    /// </summary>
    public static class Random
    {
        private static readonly object _lock = new object();
        private static System.Random _random = new System.Random();

        // Uniform in [0, 1], both ends included.
        public static float value
        {
            get
            {
                lock (_lock)
                {
                    return _random.Next(0, (1 << 24) + 1) / (float)(1 << 24);
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static void InitState(int seed)
        {
            lock (_lock)
            {
                _random = new System.Random(seed);
            }
        }

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // The max is excluded; equal ends give the min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            lock (_lock)
            {
                if (minInclusive < maxExclusive)
                {
                    return _random.Next(minInclusive, maxExclusive);
                }
                return minInclusive - _random.Next(0, minInclusive - maxExclusive);
            }
        }
    }
}
