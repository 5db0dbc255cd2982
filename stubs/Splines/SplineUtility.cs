// Stand-in for UnityEngine.Splines SplineUtility (com.unity.splines): index unit conversion and evaluation along a Spline.
using System;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public static class SplineUtility
    {
        /// <summary>
        /// Converts between distance, normalized t (distance over the whole length) and knot index
        /// (curve index plus Bézier parameter). Clamps on open splines, wraps out-of-range values on closed ones.
        /// </summary>
        public static float ConvertIndexUnit(Spline spline, float value, PathIndexUnit from, PathIndexUnit to)
        {
            if (from == to || spline == null)
                return value;
            float length = spline.GetLength();
            int curves = spline.CurveCount;

            float distance;
            switch (from)
            {
                case PathIndexUnit.Normalized:
                    distance = Fit(spline, value, 1f) * length;
                    break;
                case PathIndexUnit.Knot:
                    if (curves == 0)
                        return 0f;
                    float k = Fit(spline, value, curves);
                    int curve = Math.Min((int)MathF.Floor(k), curves - 1);
                    distance = spline.CurveStart(curve) + spline.CurveDistanceAt(curve, k - curve);
                    break;
                default:
                    distance = Fit(spline, value, length);
                    break;
            }

            switch (to)
            {
                case PathIndexUnit.Normalized:
                    return length > 0f ? distance / length : 0f;
                case PathIndexUnit.Knot:
                    if (curves == 0)
                        return 0f;
                    spline.Locate(distance, out int c, out float t, out _);
                    return c + t;
                default:
                    return distance;
            }
        }

        /// <summary>
        /// Position, tangent (the Bézier derivative, not normalized) and up vector at normalized t,
        /// in the spline's space. Up turns from one knot's rotation to the next along the curve and
        /// is made perpendicular to the tangent. False for a spline without knots.
        /// </summary>
        public static bool Evaluate(this Spline spline, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            var up = new float3(0f, 1f, 0f);
            position = tangent = float3.zero;
            upVector = up;
            if (spline == null || spline.Count == 0)
                return false;
            if (spline.CurveCount == 0)
            {
                position = spline[0].Position;
                upVector = math.rotate(spline[0].Rotation, up);
                return true;
            }

            float length = spline.GetLength();
            spline.Locate(Fit(spline, t, 1f) * length, out int curve, out float bt, out float fraction);
            spline.GetControlPoints(curve, out var p0, out var p1, out var p2, out var p3);
            position = Spline.BezierPosition(p0, p1, p2, p3, bt);
            tangent = Spline.BezierDerivative(p0, p1, p2, p3, bt);

            var rotation = math.slerp(spline[curve].Rotation, spline[(curve + 1) % spline.Count].Rotation, fraction);
            upVector = math.rotate(rotation, up);
            float tangentSq = math.lengthsq(tangent);
            if (tangentSq > 1e-12f)
            {
                var flat = upVector - tangent * (math.dot(upVector, tangent) / tangentSq);
                if (math.lengthsq(flat) > 1e-12f)
                    upVector = math.normalize(flat);
            }
            return true;
        }

        /// <summary>Clamps the value to [0, range] on an open spline; wraps it into range on a closed one.</summary>
        static float Fit(Spline spline, float value, float range)
        {
            if (value >= 0f && value <= range)
                return value;
            if (!spline.Closed || range <= 0f)
                return Math.Clamp(value, 0f, Math.Max(range, 0f));
            return value - MathF.Floor(value / range) * range;
        }
    }
}
