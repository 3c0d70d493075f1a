// Stand-in for the Unity engine: Gradient, GradientColorKey, GradientAlphaKey, GradientMode.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] m_ColorKeys;
        GradientAlphaKey[] m_AlphaKeys;

        // Unity's default gradient: opaque white from 0 to 1.
        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientMode mode { get; set; } = GradientMode.Blend;

        // Getters hand out copies, as Unity does.
        public GradientColorKey[] colorKeys => (GradientColorKey[])m_ColorKeys.Clone();
        /// <summary>
        /// colorKeys and alphaKeys have no setter here, so keys can be replaced only through
        /// SetKeys; in Unity both properties can also be assigned.
        /// </summary>
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])m_AlphaKeys.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortedColorKeys(colorKeys);
            m_AlphaKeys = SortedAlphaKeys(alphaKeys);
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        Color EvaluateColor(float t)
        {
            var keys = m_ColorKeys;
            if (keys.Length == 0) return Color.white;
            int next = FirstKeyAtOrAfter(keys.Length, i => keys[i].time, t);
            if (next < 0) return keys[keys.Length - 1].color;
            if (next == 0 || mode == GradientMode.Fixed) return keys[next].color;
            GradientColorKey a = keys[next - 1], b = keys[next];
            return Color.Lerp(a.color, b.color, Fraction(a.time, b.time, t));
        }

        float EvaluateAlpha(float t)
        {
            var keys = m_AlphaKeys;
            if (keys.Length == 0) return 1f;
            int next = FirstKeyAtOrAfter(keys.Length, i => keys[i].time, t);
            if (next < 0) return keys[keys.Length - 1].alpha;
            if (next == 0 || mode == GradientMode.Fixed) return keys[next].alpha;
            GradientAlphaKey a = keys[next - 1], b = keys[next];
            return Mathf.Lerp(a.alpha, b.alpha, Fraction(a.time, b.time, t));
        }

        static int FirstKeyAtOrAfter(int count, Func<int, float> timeOf, float t)
        {
            for (int i = 0; i < count; i++)
                if (timeOf(i) >= t) return i;
            return -1;
        }

        static float Fraction(float t0, float t1, float t) => t1 > t0 ? (t - t0) / (t1 - t0) : 1f;

        // Stable sort by time, so keys sharing a time keep their order.
        static GradientColorKey[] SortedColorKeys(GradientColorKey[] keys) =>
            keys == null ? Array.Empty<GradientColorKey>() : keys.OrderBy(k => k.time).ToArray();

        static GradientAlphaKey[] SortedAlphaKeys(GradientAlphaKey[] keys) =>
            keys == null ? Array.Empty<GradientAlphaKey>() : keys.OrderBy(k => k.time).ToArray();
    }
}
