// Stand-in for the Unity engine (UnityEngine): Random, one global seeded stream (xorshift128).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly object gate = new object();
        static uint s0, s1, s2, s3;

        static Random() { InitState(Environment.TickCount); }

        /// <summary>
        /// The same seed gives the same sequence of draws.
        /// </summary>
        public static void InitState(int seed)
        {
            lock (gate)
            {
                ulong z = (uint)seed;
                s0 = SplitMix(ref z); s1 = SplitMix(ref z); s2 = SplitMix(ref z); s3 = SplitMix(ref z);
                if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
            }
        }

        static uint SplitMix(ref ulong z)
        {
            ulong r = z += 0x9E3779B97F4A7C15ul;
            r = (r ^ (r >> 30)) * 0xBF58476D1CE4E5B9ul;
            r = (r ^ (r >> 27)) * 0x94D049BB133111EBul;
            return (uint)((r ^ (r >> 31)) >> 16);
        }

        static uint Next()
        {
            lock (gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        /// <summary>
        /// In [0, 1], both ends included.
        /// </summary>
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        /// <summary>
        /// Both ends included.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1 - t) + maxInclusive * t;
        }

        /// <summary>
        /// The max is excluded, except that Range(n, n) is n. With max below min the result lies in (max, min].
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive)
                return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
            return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
        }
    }
}
