using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// Collects vertices, normals and triangles for a mesh with several submeshes. Triangles are
    /// wound so that their front face looks along the normal they are given.
    /// </summary>
    public class MeshBuilder
    {
        readonly List<Vector3> m_Vertices = new List<Vector3>();
        readonly List<Vector3> m_Normals = new List<Vector3>();
        readonly List<List<int>> m_Triangles = new List<List<int>> { new List<int>() };
        int m_Submesh;

        /// <summary>The submesh that new triangles go to. Setting it makes every slot up to it exist.</summary>
        public int Submesh
        {
            get => m_Submesh;
            set
            {
                while (m_Triangles.Count <= value)
                    m_Triangles.Add(new List<int>());
                m_Submesh = value;
            }
        }

        public int AddVertex(Vector3 position, Vector3 normal)
        {
            m_Vertices.Add(position);
            m_Normals.Add(normal.normalized);
            return m_Vertices.Count - 1;
        }

        public Vector3 GetNormal(int index) => m_Normals[index];

        public void AddTriangle(int a, int b, int c, Vector3 normal)
        {
            // Unity's front faces are those where Cross(b - a, c - a) points at the viewer.
            Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
            bool flip = Vector3.Dot(face, normal) < 0f;
            List<int> triangles = m_Triangles[m_Submesh];
            triangles.Add(a);
            triangles.Add(flip ? c : b);
            triangles.Add(flip ? b : c);
        }

        /// <summary>A quad of existing vertices, in order around its edge.</summary>
        public void AddQuad(int a, int b, int c, int d, Vector3 normal)
        {
            AddTriangle(a, b, c, normal);
            AddTriangle(a, c, d, normal);
        }

        /// <summary>A flat quad with four vertices of its own, all with the given normal.</summary>
        public void AddFlatQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
        {
            int first = AddVertex(a, normal);
            AddVertex(b, normal);
            AddVertex(c, normal);
            AddVertex(d, normal);
            AddQuad(first, first + 1, first + 2, first + 3, normal);
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Normals.Clear();
            m_Triangles.RemoveRange(1, m_Triangles.Count - 1);
            m_Triangles[0].Clear();
            m_Submesh = 0;
        }

        public void WriteTo(Mesh mesh)
        {
            mesh.Clear();
            // 16-bit indices reach only 65535 vertices; a long track needs more.
            mesh.indexFormat = m_Vertices.Count > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.SetVertices(m_Vertices);
            mesh.SetNormals(m_Normals);
            mesh.subMeshCount = m_Triangles.Count;
            for (int i = 0; i < m_Triangles.Count; i++)
                mesh.SetTriangles(m_Triangles[i], i);
            mesh.RecalculateBounds();
        }
    }
}
