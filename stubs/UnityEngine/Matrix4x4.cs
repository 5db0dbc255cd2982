// Stand-in for UnityEngine's Matrix4x4: a column-major 4x4 matrix (fields m<row><column>) for TRS transforms, with
// a general inverse; == compares columns approximately, as Unity does.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace UnityEngine;

[Serializable]
public struct Matrix4x4
{
    // Declared column by column, so this[index] has index = row + column * 4.
    public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

    public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3) : this()
    {
        SetColumn(0, column0); SetColumn(1, column1); SetColumn(2, column2); SetColumn(3, column3);
    }

    public float this[int index] { get => Slot(index); set => Slot(index) = value; }
    public float this[int row, int column] { get => Slot(row + column * 4); set => Slot(row + column * 4) = value; }

    [UnscopedRef]
    ref float Slot(int index)
    {
        if ((uint)index > 15) throw new IndexOutOfRangeException("Invalid matrix index!");
        return ref Unsafe.Add(ref m00, index);
    }

    public static Matrix4x4 zero => default;

    public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new Matrix4x4(
        rotation * Vector3.right * scale.x, rotation * Vector3.up * scale.y, rotation * Vector3.forward * scale.z,
        new Vector4(position.x, position.y, position.z, 1f));

    public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
    public void SetColumn(int index, Vector4 c) { this[0, index] = c.x; this[1, index] = c.y; this[2, index] = c.z; this[3, index] = c.w; }

    /// <summary>Gauss-Jordan inverse; the zero matrix when singular.</summary>
    public Matrix4x4 inverse
    {
        get
        {
            var a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++) a[r, c] = this[r, c];
                a[r, 4 + r] = 1.0;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
                if (Math.Abs(a[pivot, col]) < 1e-20) return zero;
                for (int k = 0; k < 8; k++) (a[col, k], a[pivot, k]) = (a[pivot, k], a[col, k]);
                double d = a[col, col];
                for (int k = 0; k < 8; k++) a[col, k] /= d;
                for (int r = 0; r < 4; r++)
                {
                    double f = a[r, col];
                    if (r != col && f != 0.0)
                        for (int k = 0; k < 8; k++) a[r, k] -= f * a[col, k];
                }
            }
            var m = new Matrix4x4();
            for (int i = 0; i < 16; i++) m[i] = (float)a[i % 4, 4 + i / 4];
            return m;
        }
    }

    public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
    {
        var m = new Matrix4x4();
        for (int r = 0; r < 4; r++)
            for (int c = 0; c < 4; c++)
                m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
        return m;
    }

    public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);

    public Vector3 MultiplyVector(Vector3 v) => new Vector3(
        m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);

    public static bool operator ==(Matrix4x4 a, Matrix4x4 b) =>
        a.GetColumn(0) == b.GetColumn(0) && a.GetColumn(1) == b.GetColumn(1) && a.GetColumn(2) == b.GetColumn(2) && a.GetColumn(3) == b.GetColumn(3);
    public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !(a == b);

    public override bool Equals(object other) => other is Matrix4x4 m && GetColumn(0).Equals(m.GetColumn(0)) && GetColumn(1).Equals(m.GetColumn(1)) && GetColumn(2).Equals(m.GetColumn(2)) && GetColumn(3).Equals(m.GetColumn(3));
    public override int GetHashCode() => HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));
}
