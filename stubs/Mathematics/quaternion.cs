// Stand-in for Unity.Mathematics quaternion (com.unity.mathematics), with its conversions to and from UnityEngine.Quaternion.
#pragma warning disable CS8981 // lower-case type names, as in Unity.Mathematics
namespace Unity.Mathematics
{
    // The real type keeps its components in a float4 `value`; no caller reads them, so plain fields serve.
    public struct quaternion
    {
        public float x, y, z, w;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion { x = q.x, y = q.y, z = q.z, w = q.w };
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
    }
}
