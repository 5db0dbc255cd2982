// Stand-in for UnityEngine's Mesh: vertices, normals, submesh triangle lists, index format and bounds. Nothing is
// uploaded or drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public sealed class Mesh : Object
{
    List<Vector3> m_Vertices = new List<Vector3>(), m_Normals = new List<Vector3>();
    List<int[]> m_SubMeshes = new List<int[]> { new int[0] };

    public IndexFormat indexFormat { get; set; }
    public Bounds bounds { get; set; }
    /// <summary>
    /// The body is empty in this stub. In Unity, MarkDynamic hints that the mesh will be updated
    /// often, so dynamic buffers are used for it.
    /// </summary>
    public void MarkDynamic() { }

    /// <summary>Drops vertices, normals and every submesh's triangles (the submesh count stays).</summary>
    public void Clear() { m_Vertices.Clear(); m_Normals.Clear(); for (int i = 0; i < m_SubMeshes.Count; i++) m_SubMeshes[i] = new int[0]; bounds = default; }

    public int vertexCount => m_Vertices.Count;
    public Vector3[] vertices { get => m_Vertices.ToArray(); set => m_Vertices = new List<Vector3>(value); }
    public void SetVertices(List<Vector3> inVertices) => m_Vertices = new List<Vector3>(inVertices);
    /// <summary>
    /// This stub does not check the length. Unity logs an error when the number of normals differs
    /// from the vertex count.
    /// </summary>
    public void SetNormals(List<Vector3> inNormals) => m_Normals = new List<Vector3>(inNormals);

    public int subMeshCount
    {
        get => m_SubMeshes.Count;
        set
        {
            while (m_SubMeshes.Count > Math.Max(0, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
            while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
        }
    }

    public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetTriangles(triangles.ToArray(), submesh, calculateBounds);

    /// <summary>Throws (where Unity logs an error) for a missing submesh, a partial triangle or an index past the vertices.</summary>
    public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
    {
        if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new ArgumentOutOfRangeException(nameof(submesh), "Failed setting triangles. Submesh index is out of bounds.");
        if (triangles.Length % 3 != 0) throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
        if (Array.Exists(triangles, i => i < 0 || i >= m_Vertices.Count)) throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
        m_SubMeshes[submesh] = (int[])triangles.Clone();
        if (calculateBounds) RecalculateBounds();
    }

    public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
    public uint GetIndexCount(int submesh) => (uint)m_SubMeshes[submesh].Length;

    public void RecalculateBounds()
    {
        var b = new Bounds(m_Vertices.Count > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
        foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
        bounds = b;
    }

    internal override Object CloneAsset()
    {
        var copy = (Mesh)base.CloneAsset();
        copy.m_Vertices = new List<Vector3>(m_Vertices);
        copy.m_Normals = new List<Vector3>(m_Normals);
        copy.m_SubMeshes = new List<int[]>(m_SubMeshes);
        return copy;
    }
}
