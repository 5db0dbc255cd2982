// Stand-in for UnityEngine's Object: name, hideFlags, Instantiate (clones a whole hierarchy), Destroy (deferred to
// the end of the frame), DestroyImmediate, FindObjectsByType, and "a destroyed object == null".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags { DontSave = 52 }

public class Object
{
    static int s_NextId;
    static readonly List<Object> s_Pending = new List<Object>();

    int m_InstanceID = ++s_NextId;
    string m_Name = "";
    internal bool m_Destroyed, m_Dying;

    public string name { get => GetName(); set => SetName(value); }
    internal virtual string GetName() => m_Name;
    internal virtual void SetName(string value) => m_Name = value ?? "";
    public HideFlags hideFlags { get; set; }
    public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

    internal static bool Alive(Object o) => (object)o != null && !o.m_Destroyed;
    public static bool operator ==(Object a, Object b) => Alive(a) && Alive(b) ? ReferenceEquals(a, b) : Alive(a) == Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    // Null-equality as ==; otherwise identity, so collections never confuse two destroyed objects.
    public override bool Equals(object other) => other == null ? !Alive(this) : ReferenceEquals(this, other);
    public override int GetHashCode() => m_InstanceID;

    /// <summary>Deferred: the object goes at the end of the current frame (Engine.Step).</summary>
    public static void Destroy(Object obj, float t = 0f) { if (Alive(obj) && !obj.m_Dying && !s_Pending.Contains(obj)) s_Pending.Add(obj); }

    public static void DestroyImmediate(Object obj) { if (Alive(obj) && !obj.m_Dying) { obj.m_Dying = true; obj.DestroyNow(); } }

    internal virtual void DestroyNow() => m_Destroyed = true;

    internal static void FlushDestroys()
    {
        // Destroys requested from OnDestroy are appended and handled in the same pass.
        for (int i = 0; i < s_Pending.Count; i++) DestroyImmediate(s_Pending[i]);
        s_Pending.Clear();
    }

    /// <summary>GameObjects or components of type T on GameObjects active in the hierarchy, in creation order.</summary>
    public static T[] FindObjectsByType<T>() where T : Object
    {
        var result = new List<T>();
        foreach (GameObject go in GameObject.s_All)
        {
            if (!go.activeInHierarchy) continue;
            if (go is T g) result.Add(g);
            foreach (Component c in go.m_Components)
                if (c is T t) result.Add(t);
        }
        return result.ToArray();
    }

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object =>
        (T)Clone(original, parent, worldPositionStays, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object =>
        (T)Clone(original, parent, true, new Pose(position, rotation));

    /// <summary>Copy of an asset-like object (Mesh, Material); GameObjects and components go through Clone.</summary>
    internal virtual Object CloneAsset() { var copy = (Object)MemberwiseClone(); copy.m_InstanceID = ++s_NextId; return copy; }

    static Object Clone(Object original, Transform parent, bool worldStays, Pose? pose)
    {
        if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        if (source == null) { Object asset = original.CloneAsset(); asset.name = original.name + "(Clone)"; return asset; }

        // Objects and components first (no messages), then their fields, then placement, then Awake/OnEnable.
        var map = new Dictionary<Object, Object>();
        GameObject root = CloneTree(source, map);
        foreach (KeyValuePair<Object, Object> pair in map)
            if (pair.Key is Component c) CopyFields(c, pair.Value, map, c is Transform ? typeof(Transform) : typeof(Component), 0);
        root.name = source.name + "(Clone)";

        Transform t = root.transform, st = source.transform;
        if (pose == null && (parent == null || worldStays)) { t.localPosition = st.position; t.localRotation = st.rotation; t.localScale = st.lossyScale; }
        t.SetParentCore(parent, pose == null && worldStays);
        if (pose != null) t.SetPositionAndRotation(pose.Value.position, pose.Value.rotation);

        if (root.activeInHierarchy) Engine.Wake(root);
        return original is GameObject ? root : map[original];
    }

    static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
    {
        Transform st = source.transform;
        GameObject go = GameObject.Create(source.name, st.GetType());
        go.m_ActiveSelf = source.m_ActiveSelf;
        (go.layer, go.tag, go.hideFlags) = (source.layer, source.tag, source.hideFlags);
        Transform t = go.transform;
        (t.localPosition, t.localRotation, t.localScale) = (st.localPosition, st.localRotation, st.localScale);
        map[source] = go;
        map[st] = t;
        foreach (Component c in source.m_Components)
            if (!(c is Transform)) map[c] = go.Attach(c.GetType());
        foreach (Transform child in st.m_Children)
            CloneTree(child.gameObject, map).transform.SetParentCore(t, false);
        return go;
    }

    static readonly object k_Skip = new object();

    /// <summary>Copies what Unity would serialize: public or [SerializeField] instance fields, not readonly or
    /// [NonSerialized], through the class chain down to (not including) <paramref name="stop"/>.</summary>
    static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type stop, int depth)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type type = source.GetType(); type != null && type != stop && type != typeof(object); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(flags))
            {
                if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) continue;
                object value = CloneValue(field.GetValue(source), field.FieldType, map, depth);
                if (value != k_Skip) field.SetValue(target, value);
            }
        }
    }

    static object CloneValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
    {
        if (declared.IsInterface || declared == typeof(object) || typeof(Delegate).IsAssignableFrom(declared) || depth > 10) return k_Skip;
        if (value == null) return null;
        // References into the cloned hierarchy point at the clones; anything else is shared.
        if (value is Object o) return Alive(o) && map.TryGetValue(o, out Object clone) ? clone : value;
        Type type = value.GetType();
        if (type.IsValueType || value is string) return value;
        Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        if (element != null)
        {
            if (type.IsArray && type.GetArrayRank() != 1) return k_Skip;
            var items = new List<object>();
            foreach (object item in (IList)value)
            {
                object c = CloneValue(item, element, map, depth + 1);
                items.Add(c == k_Skip ? null : c);
            }
            IList copy = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Count; i++)
                if (type.IsArray) copy[i] = items[i]; else copy.Add(items[i]);
            return copy;
        }
        // Plain [Serializable] classes (UnityEvents included) are copied field by field; BCL types are not.
        if (!type.IsDefined(typeof(SerializableAttribute), false) || (type.Namespace ?? "").StartsWith("System")) return k_Skip;
        object instance = Activator.CreateInstance(type, true);
        CopyFields(value, instance, map, typeof(object), depth + 1);
        return instance;
    }
}
