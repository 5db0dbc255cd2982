// Stand-in for UnityEngine's GameObject: a scene node with name, layer, tag, active state, a Transform and
// components; AddComponent honours [RequireComponent] and wakes components on objects active in the hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public sealed class GameObject : Object
{
    /// <summary>Every live GameObject, in creation order.</summary>
    internal static readonly List<GameObject> s_All = new List<GameObject>();
    static long s_NextSerial;

    internal readonly List<Component> m_Components = new List<Component>();
    internal bool m_ActiveSelf = true;
    Transform m_Transform;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(typeof(Transform), name) { }

    GameObject(Type transformType, string name) { this.name = name; s_All.Add(this); m_Transform = (Transform)Attach(transformType); }

    internal static GameObject Create(string name, Type transformType) => new GameObject(transformType, name);

    public Transform transform => m_Transform;
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool activeSelf => m_ActiveSelf;

    public bool activeInHierarchy
    {
        get
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                if (!t.gameObject.m_ActiveSelf) return false;
            return !m_Destroyed;
        }
    }

    public void SetActive(bool value)
    {
        // On a destroyed GameObject this returns silently, while Unity throws a
        // MissingReferenceException when a destroyed object is used.
        if (m_Destroyed || m_ActiveSelf == value) return;
        bool was = activeInHierarchy;
        m_ActiveSelf = value;
        Engine.ActiveChanged(this, was);
    }

    /// <summary>Creates (field initializers run) and registers a component, without any messages.</summary>
    internal Component Attach(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.m_GameObject = this;
        c.m_Serial = ++s_NextSerial;
        m_Components.Add(c);
        return c;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            throw new ArgumentException("AddComponent: " + type + " is not a concrete component type.");
        // A destroyed GameObject gives null here, while Unity throws a MissingReferenceException.
        if (m_Destroyed) return null;
        if (typeof(Transform).IsAssignableFrom(type)) return type.IsInstanceOfType(m_Transform) ? m_Transform : ReplaceTransform(type);
        foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                if (needed != null && !needed.IsAbstract && GetComponent(needed) == null) AddComponent(needed);
        Component c = Attach(type);
        if (activeInHierarchy) Engine.WakeComponent(c);
        return c;
    }

    /// <summary>Swaps the Transform for a subclass (RectTransform), keeping pose, parent and children.</summary>
    Transform ReplaceTransform(Type type)
    {
        Transform old = m_Transform, t = (Transform)Attach(type);
        m_Components.Remove(t);
        m_Components[0] = m_Transform = t;
        (t.localPosition, t.localRotation, t.localScale) = (old.localPosition, old.localRotation, old.localScale);
        if ((t.m_Parent = old.m_Parent) != null) t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
        t.m_Children.AddRange(old.m_Children);
        foreach (Transform child in t.m_Children) child.m_Parent = t;
        old.m_Children.Clear();
        old.m_Parent = null;
        old.m_Destroyed = true;
        return t;
    }

    public Component GetComponent(Type type) => m_Components.Find(type.IsInstanceOfType);

    public T GetComponent<T>()
    {
        foreach (Component c in m_Components)
            if (c is T t) return t;
        return default;
    }

    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public T[] GetComponents<T>()
    {
        var list = new List<T>();
        foreach (Component c in m_Components)
            if (c is T t) list.Add(t);
        return list.ToArray();
    }

    /// <summary>Self, then children depth first; inactive children (and theirs) are skipped unless includeInactive.</summary>
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Gather(this, list, includeInactive);
        return list.ToArray();
    }

    static void Gather<T>(GameObject go, List<T> list, bool includeInactive)
    {
        foreach (Component c in go.m_Components)
            if (c is T t) list.Add(t);
        foreach (Transform child in go.m_Transform.m_Children)
            if (includeInactive || child.gameObject.m_ActiveSelf) Gather(child.gameObject, list, includeInactive);
    }

    /// <summary>Self, then each ancestor in turn (active or not).</summary>
    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        // The includeInactive argument is ignored here, so a match on an inactive GameObject or
        // ancestor is still returned. Unity skips components on inactive GameObjects unless
        // includeInactive is true.
        for (Transform t = m_Transform; t != null; t = t.m_Parent)
            if (t.gameObject.TryGetComponent(out T found)) return found;
        return default;
    }

    internal override void DestroyNow()
    {
        Transform[] subtree = GetComponentsInChildren<Transform>(true);
        var behaviours = new List<MonoBehaviour>(GetComponentsInChildren<MonoBehaviour>(true));
        foreach (MonoBehaviour mb in behaviours) Engine.SleepComponent(mb);
        foreach (MonoBehaviour mb in behaviours)
            if (mb.m_Awoken && !mb.m_Destroyed) Engine.Call(mb, Engine.Message.OnDestroy);
        foreach (Transform t in subtree)
        {
            GameObject go = t.gameObject;
            go.m_Destroyed = true;
            foreach (Component c in go.m_Components) c.m_Destroyed = true;
            s_All.Remove(go);
        }
        m_Transform.m_Parent?.m_Children.Remove(m_Transform);
    }
}
