// Stand-in for the Unity engine (UnityEngine): AnimationCurve, Keyframe and Gradient.
using System;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum WeightedMode { None = 0, In = 1, Out = 2, Both = 3 }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public float inWeight { get; set; }
        public float outWeight { get; set; }
        public WeightedMode weightedMode { get; set; }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
            inWeight = 1f / 3f; outWeight = 1f / 3f; weightedMode = WeightedMode.None;
        }

        /// <summary>
        /// Weighted on both sides, so the segments next to this key are Bezier curves.
        /// </summary>
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
            this.inWeight = inWeight; this.outWeight = outWeight; weightedMode = WeightedMode.Both;
        }
    }

    /// <summary>
    /// Keys are kept sorted by time; of keys at the same time only the first stays. The curve holds its end
    /// values outside its keys, and an empty curve gives 0. Evaluate reads an array that is replaced, never
    /// changed, so it is safe on any thread.
    /// </summary>
    public sealed class AnimationCurve
    {
        volatile Keyframe[] sorted = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])sorted.Clone();
            set
            {
                Keyframe[] byTime = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
                int n = 0;
                for (int i = 0; i < byTime.Length; i++)
                    if (n == 0 || byTime[i].time != byTime[n - 1].time) byTime[n++] = byTime[i];
                sorted = byTime.Take(n).ToArray();
            }
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = sorted;
            int n = k.Length;
            if (n == 0) return 0;
            if (n == 1 || time <= k[0].time) return k[0].value;
            if (time >= k[n - 1].time) return k[n - 1].value;
            int lo = 0, hi = n - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (k[mid].time <= time) lo = mid; else hi = mid;
            }
            return EvaluateSegment(k[lo], k[hi], time);
        }

        static float EvaluateSegment(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            float m0 = a.outTangent, m1 = b.inTangent;
            // An infinite tangent holds the value until the next key.
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return a.value;
            float s = (time - a.time) / dt;
            bool outWeighted = (a.weightedMode & WeightedMode.Out) != 0;
            bool inWeighted = (b.weightedMode & WeightedMode.In) != 0;
            if (!outWeighted && !inWeighted)
            {
                // Cubic Hermite.
                float s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * m0
                    + (3 * s2 - 2 * s3) * b.value + (s3 - s2) * dt * m1;
            }
            // Cubic Bezier whose inner control points lie at the weights' fractions of the segment along the
            // tangents. An unweighted side uses 1/3, which is the Hermite segment.
            float w0 = outWeighted ? Mathf.Clamp01(a.outWeight) : 1f / 3f;
            float w1 = inWeighted ? Mathf.Clamp01(b.inWeight) : 1f / 3f;
            float u = SolveBezier(w0, 1 - w1, s);
            return Bezier(a.value, a.value + w0 * dt * m0, b.value - w1 * dt * m1, b.value, u);
        }

        static float Bezier(float p0, float p1, float p2, float p3, float u)
        {
            float v = 1 - u;
            return v * v * v * p0 + 3 * v * v * u * p1 + 3 * v * u * u * p2 + u * u * u * p3;
        }

        // The parameter u where the Bezier with x controls 0, c1, c2, 1 reaches x. With weights in [0, 1] the
        // x of the curve only grows, so Newton steps kept inside a shrinking bracket converge.
        static float SolveBezier(float c1, float c2, float x)
        {
            float lo = 0, hi = 1, u = x;
            for (int i = 0; i < 24; i++)
            {
                float err = Bezier(0, c1, c2, 1, u) - x;
                if (MathF.Abs(err) < 1e-6f) break;
                if (err > 0) hi = u; else lo = u;
                float v = 1 - u;
                float slope = 3 * (v * v * c1 + 2 * v * u * (c2 - c1) + u * u * (1 - c2));
                float next = slope > 1e-6f ? u - err / slope : -1;
                u = next > lo && next < hi ? next : (lo + hi) / 2;
            }
            return u;
        }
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

    /// <summary>
    /// Blends its colour keys and its alpha keys linearly, each on its own, and holds the end keys outside
    /// them. The key setters sort copies and the getters return copies. Evaluate is safe on any thread.
    /// </summary>
    public class Gradient
    {
        volatile GradientColorKey[] colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        volatile GradientAlphaKey[] alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set => colors = (value ?? new GradientColorKey[0]).OrderBy(k => k.time).ToArray();
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set => alphas = (value ?? new GradientAlphaKey[0]).OrderBy(k => k.time).ToArray();
        }

        public Color Evaluate(float time)
        {
            GradientColorKey[] c = colors;
            GradientAlphaKey[] a = alphas;
            Color result = Color.white;
            int n = c.Length;
            if (n > 0)
            {
                if (time <= c[0].time) result = c[0].color;
                else if (time >= c[n - 1].time) result = c[n - 1].color;
                else
                {
                    int i = 1;
                    while (c[i].time < time) i++;
                    result = Color.LerpUnclamped(c[i - 1].color, c[i].color, (time - c[i - 1].time) / (c[i].time - c[i - 1].time));
                }
            }
            n = a.Length;
            if (n == 0) result.a = 1;
            else if (time <= a[0].time) result.a = a[0].alpha;
            else if (time >= a[n - 1].time) result.a = a[n - 1].alpha;
            else
            {
                int i = 1;
                while (a[i].time < time) i++;
                result.a = Mathf.LerpUnclamped(a[i - 1].alpha, a[i].alpha, (time - a[i - 1].time) / (a[i].time - a[i - 1].time));
            }
            return result;
        }
    }
}
