// Stand-in for UnityEngine's Pose (a position and a rotation) and Bounds (an axis-aligned box, as Mesh.bounds).
using System;

namespace UnityEngine;

[Serializable]
public struct Pose
{
    public Vector3 position;
    public Quaternion rotation;

    public Pose(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
}

[Serializable]
public struct Bounds
{
    public Vector3 center, extents;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;
    public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
    public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
}
