// Stand-in for UnityEngine's Vector2 and Vector4 (matrix columns).
using System;

namespace UnityEngine;

/// <summary>
/// ToString is not overridden here, so it gives the type name rather than Unity's "(0.00, 1.00)"
/// form.
/// </summary>
[Serializable]
public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 zero => new Vector2(0f, 0f);
    public static Vector2 one => new Vector2(1f, 1f);

    public float sqrMagnitude => x * x + y * y;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public Vector2 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
}

[Serializable]
public struct Vector4
{
    public float x, y, z, w;

    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static bool operator ==(Vector4 a, Vector4 b) => ((Vector3)a - b).sqrMagnitude + (a.w - b.w) * (a.w - b.w) < 1e-10f;
    public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);
    public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);
    public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);

    public override bool Equals(object other) => other is Vector4 v && x == v.x && y == v.y && z == v.z && w == v.w;
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
}
