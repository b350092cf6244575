// Stand-in for UnityEngine's Random (Unity engine, not rebuilt): one global xorshift128 generator,
// seeded with 0 at start so every run repeats. InitState reseeds, state saves and restores it,
// value is in [0, 1] inclusive, Range(int,int) excludes max, Range(float,float) includes it.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0;
            internal uint s1;
            internal uint s2;
            internal uint s3;
        }

        static State current = Seeded(0);

        static State Seeded(int seed)
        {
            // Successive words of a linear sequence from the seed, each scrambled so nearby seeds
            // give unrelated states.
            uint x = (uint)seed;
            State s;
            s.s0 = Mix(x);
            x = x * 1812433253u + 1u;
            s.s1 = Mix(x);
            x = x * 1812433253u + 1u;
            s.s2 = Mix(x);
            x = x * 1812433253u + 1u;
            s.s3 = Mix(x) | 1u;
            return s;
        }

        static uint Mix(uint h)
        {
            h ^= h >> 16;
            h *= 0x85EBCA6Bu;
            h ^= h >> 13;
            h *= 0xC2B2AE35u;
            h ^= h >> 16;
            return h;
        }

        static uint Next()
        {
            uint t = current.s0 ^ (current.s0 << 11);
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
            return current.s3;
        }

        public static void InitState(int seed)
        {
            current = Seeded(seed);
        }

        public static State state
        {
            get { return current; }
            set { current = value; }
        }

        public static float value
        {
            get { return (Next() & 0x7FFFFFu) / 8388607f; }
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // [min, max); with min > max the result lies in (max, min]; min == max gives min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                uint span = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(Next() % span));
            }
            uint back = (uint)((long)minInclusive - maxExclusive);
            return (int)(minInclusive - (long)(Next() % back));
        }
    }
}
