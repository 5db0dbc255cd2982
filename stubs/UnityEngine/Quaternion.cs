// Stand-in for UnityEngine's Quaternion: rotations in Unity's left-handed space. Euler(x, y, z) turns about z, then
// x, then y (yaw * pitch * roll); q * v rotates v.
using System;

namespace UnityEngine;

[Serializable]
public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        // v + w t + u x t, with u the vector part and t = 2 (u x v)
        var u = new Vector3(q.x, q.y, q.z);
        Vector3 t = 2f * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        if (axis.sqrMagnitude < 1e-12f) return identity;
        axis = axis.normalized;
        float half = angle * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(half);
        return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
    }

    public static Quaternion Euler(float x, float y, float z) =>
        AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    /// <summary>Degrees in [0, 360) that Euler turns back into this rotation.</summary>
    public Vector3 eulerAngles
    {
        get
        {
            Quaternion q = normalized;
            // Entries of the matrix Ry * Rx * Rz: m12 = -sin x; m02, m22 give y; m10, m11 give z.
            float sx = Mathf.Clamp(-2f * (q.y * q.z - q.w * q.x), -1f, 1f), ey, ez = 0f;
            if (Math.Abs(sx) < 0.99999f)
            {
                ey = (float)Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                ez = (float)Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
            }
            else ey = (float)Math.Atan2(2f * (q.w * q.y - q.x * q.z), 1f - 2f * (q.y * q.y + q.z * q.z)); // gimbal lock: all yaw
            return new Vector3(Wrap((float)Math.Asin(sx)), Wrap(ey), Wrap(ez));
        }
        set => this = Euler(value);
    }

    static float Wrap(float radians)
    {
        float degrees = radians * Mathf.Rad2Deg % 360f;
        if (degrees < 0f) degrees += 360f;
        return degrees >= 360f ? 0f : degrees;
    }

    public static Quaternion Inverse(Quaternion q)
    {
        float n = Dot(q, q);
        return n < 1e-20f ? q : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    public Quaternion normalized { get { float m = (float)Math.Sqrt(Dot(this, this)); return m < 1e-20f ? identity : new Quaternion(x / m, y / m, z / m, w / m); } }

    /// <summary>Angle in degrees between two rotations.</summary>
    public static float Angle(Quaternion a, Quaternion b)
    {
        float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
        return d > 0.999999f ? 0f : (float)Math.Acos(d) * 2f * Mathf.Rad2Deg;
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    /// <summary>Z along forward, Y as near to upwards as it can be; identity for a zero forward.</summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        if (forward.sqrMagnitude < 1e-12f) return identity;
        Vector3 z = forward.normalized, x = Vector3.Cross(upwards, z);
        if (x.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, z);
        x = x.normalized;
        return FromBasis(x, Vector3.Cross(z, x), z);
    }

    /// <summary>The rotation whose matrix has the orthonormal columns x, y, z.</summary>
    internal static Quaternion FromBasis(Vector3 x, Vector3 y, Vector3 z)
    {
        float trace = x.x + y.y + z.z, s;
        if (trace > 0f)
        {
            s = (float)Math.Sqrt(trace + 1f) * 2f;
            return new Quaternion((y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s, 0.25f * s).normalized;
        }
        if (x.x > y.y && x.x > z.z)
        {
            s = (float)Math.Sqrt(1f + x.x - y.y - z.z) * 2f;
            return new Quaternion(0.25f * s, (y.x + x.y) / s, (z.x + x.z) / s, (y.z - z.y) / s).normalized;
        }
        if (y.y > z.z)
        {
            s = (float)Math.Sqrt(1f + y.y - x.x - z.z) * 2f;
            return new Quaternion((y.x + x.y) / s, 0.25f * s, (z.y + y.z) / s, (z.x - x.z) / s).normalized;
        }
        s = (float)Math.Sqrt(1f + z.z - x.x - y.y) * 2f;
        return new Quaternion((z.x + x.z) / s, (z.y + y.z) / s, 0.25f * s, (x.y - y.x) / s).normalized;
    }

    public static Quaternion FromToRotation(Vector3 from, Vector3 to)
    {
        Vector3 axis = Vector3.Cross(from, to);
        float angle = Vector3.Angle(from, to);
        if (angle > 1e-4f && axis.sqrMagnitude > 1e-12f * from.sqrMagnitude * to.sqrMagnitude) return AngleAxis(angle, axis);
        if (angle < 90f) return identity;
        // Opposite: half a turn about any axis perpendicular to from.
        axis = Vector3.Cross(from, Vector3.right);
        return AngleAxis(180f, axis.sqrMagnitude > 1e-12f ? axis : Vector3.Cross(from, Vector3.up));
    }
}
