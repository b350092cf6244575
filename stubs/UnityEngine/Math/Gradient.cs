// Stand-in for UnityEngine's Gradient, GradientColorKey, GradientAlphaKey and GradientMode (Unity
// engine, not rebuilt): colour and alpha keys sorted by time; Evaluate blends linearly between the
// neighbouring keys (Fixed mode takes the next key's colour), clamped outside the keys. A new
// Gradient runs white to white, fully opaque.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys;
        GradientAlphaKey[] m_AlphaKeys;

        public GradientMode mode;

        public Gradient()
        {
            m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set
            {
                m_ColorKeys = value == null ? new GradientColorKey[0] : (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set
            {
                m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time, out float t);
                c = Color.LerpUnclamped(m_ColorKeys[Math.Max(i - 1, 0)].color, m_ColorKeys[i].color, t);
            }
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int j = Segment(m, k => m_AlphaKeys[k].time, time, out float t);
                c.a = Mathf.LerpUnclamped(m_AlphaKeys[Math.Max(j - 1, 0)].alpha, m_AlphaKeys[j].alpha, t);
            }
            else
            {
                c.a = 1f;
            }
            return c;
        }

        // Index of the first key at or after time (clamped to the keys) and the blend weight toward it
        // from the key before; Fixed mode always takes that key outright.
        int Segment(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 1f;
            if (time <= timeOf(0))
            {
                return 0;
            }
            for (int i = 1; i < count; i++)
            {
                float t1 = timeOf(i);
                if (time <= t1)
                {
                    float t0 = timeOf(i - 1);
                    if (mode != GradientMode.Fixed && t1 > t0)
                    {
                        t = (time - t0) / (t1 - t0);
                    }
                    return i;
                }
            }
            return count - 1;
        }
    }
}
