// Stand-in for Unity's player loop (host API, not Unity's): Engine.Step runs one frame, Engine.Reset clears the
// scene; the script messages are found by name and cached. Also Unity's Time, Application and Debug.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    internal enum Message { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }

    static readonly string[] s_Names = Enum.GetNames(typeof(Message));
    static readonly Dictionary<Type, MethodInfo[]> s_Methods = new Dictionary<Type, MethodInfo[]>();
    static readonly Dictionary<Type, int> s_Orders = new Dictionary<Type, int>();

    /// <summary>
    /// One frame: Time advances; Start for behaviours not yet started; Update, then LateUpdate, over active and
    /// enabled behaviours by [DefaultExecutionOrder] then creation order; then the deferred destroys.
    /// </summary>
    public static void Step(float deltaTime)
    {
        Time.Advance(deltaTime);
        var list = new List<MonoBehaviour>();
        foreach (GameObject go in GameObject.s_All)
            if (go.activeInHierarchy)
                foreach (Component c in go.m_Components)
                    if (c is MonoBehaviour mb && mb.enabled) list.Add(mb);
        list.Sort((a, b) => Order(a.GetType()) != Order(b.GetType()) ? Order(a.GetType()).CompareTo(Order(b.GetType())) : a.m_Serial.CompareTo(b.m_Serial));

        foreach (MonoBehaviour b in list)
            if (!b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; Call(b, Message.Start); }
        foreach (MonoBehaviour b in list)
            if (b.m_Started && b.isActiveAndEnabled) Call(b, Message.Update);
        foreach (MonoBehaviour b in list)
            if (b.m_Started && b.isActiveAndEnabled) Call(b, Message.LateUpdate);
        Object.FlushDestroys();
    }

    /// <summary>Destroys every GameObject now (OnDisable, OnDestroy) and resets Time, for a fresh scene.</summary>
    public static void Reset()
    {
        foreach (GameObject go in GameObject.s_All.ToArray())
            if (go.transform.parent == null) Object.DestroyImmediate(go);
        Object.FlushDestroys();
        GameObject.s_All.Clear();
        Time.Reset();
    }

    static int Order(Type type)
    {
        if (!s_Orders.TryGetValue(type, out int order))
            s_Orders[type] = order = ((DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true))?.order ?? 0;
        return order;
    }

    /// <summary>The most derived parameterless instance declaration of a message (any access), below MonoBehaviour.</summary>
    static MethodInfo Find(Type type, Message message)
    {
        if (!s_Methods.TryGetValue(type, out MethodInfo[] methods))
        {
            methods = new MethodInfo[s_Names.Length];
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int i = 0; i < s_Names.Length; i++)
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && methods[i] == null; t = t.BaseType)
                    methods[i] = t.GetMethod(s_Names[i], flags, null, Type.EmptyTypes, null);
            s_Methods[type] = methods;
        }
        return methods[(int)message];
    }

    /// <summary>Invokes a message; exceptions propagate unwrapped.</summary>
    internal static void Call(MonoBehaviour behaviour, Message message) =>
        Find(behaviour.GetType(), message)?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);

    internal static void ActiveChanged(GameObject go, bool wasActive)
    {
        bool now = go.activeInHierarchy;
        if (!wasActive && now) Wake(go);
        else if (wasActive && !now)
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) SleepComponent(mb);
    }

    /// <summary>The subtree just became active: per component in hierarchy order, Awake (once) then OnEnable.</summary>
    internal static void Wake(GameObject root)
    {
        foreach (Component c in root.GetComponentsInChildren<Component>())
            if (Object.Alive(c) && c.gameObject.activeInHierarchy) WakeComponent(c);
    }

    internal static void WakeComponent(Component c)
    {
        if (!(c is MonoBehaviour mb)) return;
        if (!mb.m_Awoken) { mb.m_Awoken = true; Call(mb, Message.Awake); }
        if (mb.enabled && !mb.m_Active && Object.Alive(mb) && mb.gameObject.activeInHierarchy) { mb.m_Active = true; Call(mb, Message.OnEnable); }
    }

    internal static void SleepComponent(MonoBehaviour mb) { if (mb.m_Active) { mb.m_Active = false; Call(mb, Message.OnDisable); } }
}

public static class Time
{
    public static float deltaTime { get; private set; }
    public static float time { get; private set; }
    public static float unscaledTime { get; private set; }
    public static int frameCount { get; private set; }

    internal static void Advance(float dt) { deltaTime = dt; time += dt; unscaledTime += dt; frameCount++; }

    internal static void Reset() { deltaTime = time = unscaledTime = 0f; frameCount = 0; }
}

public static class Application { public static bool isPlaying => true; }

public static class Debug
{
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
}
