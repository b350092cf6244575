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

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float r = Mathf.Sqrt(value);
                return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = 2f * value - 1f;
                float angle = value * 2f * Mathf.PI;
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                return dir * (float)Math.Pow(value, 1.0 / 3.0);
            }
        }

        // Uniformly distributed rotation from three uniform numbers.
        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = value;
                float a = value * 2f * Mathf.PI;
                float b = value * 2f * Mathf.PI;
                float s1 = Mathf.Sqrt(1f - u1);
                float s2 = Mathf.Sqrt(u1);
                return new Quaternion(s1 * Mathf.Sin(a), s1 * Mathf.Cos(a), s2 * Mathf.Sin(b), s2 * Mathf.Cos(b));
            }
        }

        public static Quaternion rotation
        {
            get { return rotationUniform; }
        }

        public static Color ColorHSV()
        {
            return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax)
        {
            return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
