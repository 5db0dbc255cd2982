// Stand-in for UnityEngine.Splines Spline (com.unity.splines): knots, the closed flag, cubic Bézier curve lengths and the static Changed event.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    /// <summary>
    /// Curve i runs from knot i to knot i + 1 (closed: the last back to the first), with control
    /// points at each knot's position plus its rotated out / in tangent. Curve lengths come from an
    /// arc-length table per curve, rebuilt lazily after any change.
    /// </summary>
    public class Spline
    {
        const int k_Samples = 128;

        readonly List<BezierKnot> m_Knots = new List<BezierKnot>();
        readonly List<TangentMode> m_Modes = new List<TangentMode>();
        bool m_Closed;
        float[][] m_Tables;  // per curve: arc length at k_Samples + 1 evenly spaced Bézier parameters
        float[] m_Ends;      // per curve: distance from the spline's start to the curve's end

        /// <summary>Raised for every spline on any knot change or Closed change.</summary>
        public static event Action<Spline, int, SplineModification> Changed;

        public int Count => m_Knots.Count;

        public BezierKnot this[int index] => m_Knots[index];

        public bool Closed
        {
            get => m_Closed;
            set
            {
                if (m_Closed == value)
                    return;
                m_Closed = value;
                Modified(-1, SplineModification.ClosedModified);
            }
        }

        public void Add(BezierKnot knot, TangentMode tangentMode)
        {
            m_Knots.Add(knot);
            m_Modes.Add(tangentMode);
            Modified(m_Knots.Count - 1, SplineModification.KnotInserted);
        }

        public void Clear()
        {
            m_Knots.Clear();
            m_Modes.Clear();
            Modified(-1, SplineModification.Default);
        }

        /// <summary>Stores the knot as given (the callers already pass mirrored tangents).</summary>
        public void SetKnot(int index, BezierKnot knot, BezierTangent main = BezierTangent.Out)
        {
            m_Knots[index] = knot;
            Modified(index, SplineModification.KnotModified);
        }

        public float GetLength()
        {
            EnsureCache();
            return m_Ends.Length == 0 ? 0f : m_Ends[m_Ends.Length - 1];
        }

        public float GetCurveLength(int curveIndex)
        {
            EnsureCache();
            return curveIndex >= 0 && curveIndex < m_Tables.Length ? m_Tables[curveIndex][k_Samples] : 0f;
        }

        void Modified(int index, SplineModification modification)
        {
            m_Tables = null;
            m_Ends = null;
            Changed?.Invoke(this, index, modification);
        }

        // --- Internal helpers for SplineUtility -------------------------------------------------

        /// <summary>Open: one fewer than the knots; closed: one per knot; none below two knots.</summary>
        internal int CurveCount => m_Knots.Count < 2 ? 0 : m_Closed ? m_Knots.Count : m_Knots.Count - 1;

        internal void GetControlPoints(int curve, out float3 p0, out float3 p1, out float3 p2, out float3 p3)
        {
            var a = m_Knots[curve];
            var b = m_Knots[(curve + 1) % m_Knots.Count];
            p0 = a.Position;
            p1 = a.Position + math.rotate(a.Rotation, a.TangentOut);
            p3 = b.Position;
            p2 = b.Position + math.rotate(b.Rotation, b.TangentIn);
        }

        internal static float3 BezierPosition(float3 p0, float3 p1, float3 p2, float3 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        internal static float3 BezierDerivative(float3 p0, float3 p1, float3 p2, float3 p3, float t)
        {
            float u = 1f - t;
            return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        /// <summary>Distance from the spline's start to the start of the curve.</summary>
        internal float CurveStart(int curve)
        {
            EnsureCache();
            return curve <= 0 ? 0f : m_Ends[Math.Min(curve, m_Ends.Length) - 1];
        }

        /// <summary>Arc length along the curve up to Bézier parameter t.</summary>
        internal float CurveDistanceAt(int curve, float t)
        {
            EnsureCache();
            var table = m_Tables[curve];
            float f = Math.Clamp(t, 0f, 1f) * k_Samples;
            int j = Math.Min((int)f, k_Samples - 1);
            return table[j] + (table[j + 1] - table[j]) * (f - j);
        }

        /// <summary>
        /// The curve holding the distance from the spline's start (clamped to the spline), the
        /// Bézier parameter there, and the fraction of the curve's length reached.
        /// </summary>
        internal void Locate(float distance, out int curve, out float t, out float fraction)
        {
            EnsureCache();
            int last = m_Ends.Length - 1;
            curve = 0;
            while (curve < last && distance > m_Ends[curve])
                curve++;

            var table = m_Tables[curve];
            float length = table[k_Samples];
            if (length <= 0f)
            {
                t = fraction = 0f;
                return;
            }
            float local = Math.Clamp(distance - CurveStart(curve), 0f, length);
            fraction = local / length;

            // Last sample whose distance is at most the local distance, then linear between it and the next.
            int lo = 0, hi = k_Samples;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (table[mid] <= local)
                    lo = mid;
                else
                    hi = mid;
            }
            float span = table[lo + 1] - table[lo];
            float within = span > 0f ? (local - table[lo]) / span : 0f;
            t = Math.Clamp((lo + within) / k_Samples, 0f, 1f);
        }

        void EnsureCache()
        {
            if (m_Tables != null)
                return;
            int curves = CurveCount;
            var tables = new float[curves][];
            var ends = new float[curves];
            float total = 0f;
            for (int c = 0; c < curves; c++)
            {
                GetControlPoints(c, out var p0, out var p1, out var p2, out var p3);
                var table = new float[k_Samples + 1];
                var previous = p0;
                for (int i = 1; i <= k_Samples; i++)
                {
                    var point = BezierPosition(p0, p1, p2, p3, i / (float)k_Samples);
                    table[i] = table[i - 1] + math.length(point - previous);
                    previous = point;
                }
                tables[c] = table;
                total += table[k_Samples];
                ends[c] = total;
            }
            m_Tables = tables;
            m_Ends = ends;
        }
    }
}
