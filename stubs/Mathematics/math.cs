// Stand-in for Unity.Mathematics math (com.unity.mathematics): the float3 and quaternion functions the scripts and the spline stand-in use.
#pragma warning disable CS8981 // lower-case type names, as in Unity.Mathematics
using System;

namespace Unity.Mathematics
{
    public static class math
    {
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));

        /// <summary>Unit vector; like the real one, zero in gives NaN out.</summary>
        public static float3 normalize(float3 v) => v * (1f / MathF.Sqrt(dot(v, v)));

        public static float dot(quaternion a, quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static quaternion normalize(quaternion q)
        {
            float lsq = dot(q, q);
            // A near-zero quaternion gives identity in this stub, as Unity.Mathematics
            // normalizesafe does; the library's normalize has no such check and returns NaN
            // components for it.
            if (lsq <= 1.17549435e-38f)
                return quaternion.identity;
            float s = 1f / MathF.Sqrt(lsq);
            return new quaternion(q.x * s, q.y * s, q.z * s, q.w * s);
        }

        /// <summary>The vector v rotated by q.</summary>
        public static float3 mul(quaternion q, float3 v)
        {
            var u = new float3(q.x, q.y, q.z);
            var t = 2f * cross(u, v);
            return v + q.w * t + cross(u, t);
        }

        public static float3 rotate(quaternion q, float3 v) => mul(q, v);

        /// <summary>Spherical interpolation along the shorter arc.</summary>
        public static quaternion slerp(quaternion a, quaternion b, float t)
        {
            float d = dot(a, b);
            if (d < 0f)
            {
                d = -d;
                b = new quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            float wa, wb;
            if (d > 0.9995f)
            {
                wa = 1f - t;
                wb = t;
            }
            else
            {
                float angle = MathF.Acos(d);
                float s = 1f / MathF.Sin(angle);
                wa = MathF.Sin((1f - t) * angle) * s;
                wb = MathF.Sin(t * angle) * s;
            }
            return normalize(new quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
        }
    }
}
