// Stand-in for Unity.Mathematics float3 (com.unity.mathematics), with its conversions to and from UnityEngine.Vector3.
namespace Unity.Mathematics
{
    /// <summary>
    /// Three-component float vector with componentwise add, subtract and negate, scaling by a
    /// float, and implicit conversion both ways with Vector3.
    /// </summary>
    public struct float3
    {
        public float x, y, z;

        public static readonly float3 zero = default;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);

        public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3 { x = v.x, y = v.y, z = v.z };
        public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
    }
}
