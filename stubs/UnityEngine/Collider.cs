// Stand-in for UnityEngine's Collider, SphereCollider and MeshCollider: shapes for ClosestPoint (world
// space) only; there is no physics engine.
namespace UnityEngine;

public class Collider : Component
{
    [SerializeField] bool m_Enabled = true;

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }

    /// <summary>The collider's point nearest to position, in world space; position itself when inside.</summary>
    public virtual Vector3 ClosestPoint(Vector3 position) => position;

    /// <summary>Closest point on a box given in the transform's local space (so scaled with it).</summary>
    internal static Vector3 ClosestOnBox(Transform t, Bounds local, Vector3 position) =>
        t.TransformPoint(Vector3.Min(Vector3.Max(t.InverseTransformPoint(position), local.min), local.max));
}

public class SphereCollider : Collider
{
    [SerializeField] Vector3 m_Center;
    [SerializeField] float m_Radius = 0.5f;

    public float radius { get => m_Radius; set => m_Radius = value; }

    /// <summary>The radius grows with the largest component of the lossy scale.</summary>
    public override Vector3 ClosestPoint(Vector3 position)
    {
        Vector3 s = transform.lossyScale, c = transform.TransformPoint(m_Center), d = position - c;
        float r = m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
    }
}

/// <summary>Stands in for its mesh by the mesh's bounds box.</summary>
public class MeshCollider : Collider
{
    [SerializeField] Mesh m_Mesh;

    public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    public override Vector3 ClosestPoint(Vector3 position) => m_Mesh != null ? ClosestOnBox(transform, m_Mesh.bounds, position) : position;
}
