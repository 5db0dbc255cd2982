// Stand-in for UnityEngine's Transform and RectTransform: the hierarchy and the local/world pose. The world pose
// composes the parents' TRS matrices; RectTransform only adds sizeDelta.
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component
{
    internal Transform m_Parent;
    internal readonly List<Transform> m_Children = new List<Transform>();

    protected Transform() { }

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => m_Parent; set => SetParent(value, true); }

    /// <summary>A direct child by name, or a path of names separated by '/'.</summary>
    public Transform Find(string name)
    {
        Transform t = this;
        foreach (string part in name.Split('/'))
            if ((t = t.m_Children.Find(c => c.name == part)) == null) return null;
        return t;
    }

    /// <summary>True when <paramref name="parent"/> is this transform or one of its ancestors.</summary>
    public bool IsChildOf(Transform parent)
    {
        for (Transform t = this; t != null; t = t.m_Parent)
            if (ReferenceEquals(t, parent)) return true;
        return false;
    }

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        GameObject go = gameObject;
        if (m_Destroyed || go == null) return;
        bool was = go.activeInHierarchy;
        if (SetParentCore(parent, worldPositionStays)) Engine.ActiveChanged(go, was);
    }

    /// <summary>Reparents without messages; false when nothing changed or the parent is this or a descendant.</summary>
    internal bool SetParentCore(Transform parent, bool worldPositionStays)
    {
        if (ReferenceEquals(parent, m_Parent) || (parent != null && parent.IsChildOf(this))) return false;
        Vector3 position = this.position, scale = lossyScale;
        Quaternion rotation = this.rotation;
        m_Parent?.m_Children.Remove(this);
        m_Parent = parent;
        parent?.m_Children.Add(this);
        if (!worldPositionStays) return true;
        this.position = position;
        this.rotation = rotation;
        Vector3 p = parent != null ? parent.lossyScale : Vector3.one;
        localScale = new Vector3(p.x != 0f ? scale.x / p.x : scale.x, p.y != 0f ? scale.y / p.y : scale.y, p.z != 0f ? scale.z / p.z : scale.z);
        return true;
    }

    public Vector3 position
    {
        get => m_Parent == null ? localPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
        set => localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
    }

    public Quaternion rotation
    {
        get => m_Parent == null ? localRotation : m_Parent.rotation * localRotation;
        set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
    }

    /// <summary>
    /// Multiplies the scales axis by axis and ignores rotation; Unity derives lossyScale from the
    /// world matrix, so the two differ under a rotated parent with non-uniform scale.
    /// </summary>
    public Vector3 lossyScale => m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

    public Matrix4x4 localToWorldMatrix => m_Parent == null ? Matrix4x4.TRS(localPosition, localRotation, localScale)
        : m_Parent.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);

    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

    public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
    public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
    public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
}

public class RectTransform : Transform
{
    [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

    public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
}
