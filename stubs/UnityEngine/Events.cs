// Stand-in for UnityEngine.Events: UnityAction<T0> and UnityEvent<T0> with runtime listeners only. Invoke walks a
// copy of the listeners, so a listener may add or remove itself (or others) while it runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction<T0>(T0 arg0);

[Serializable]
public abstract class UnityEventBase
{
    // Readonly, so Instantiate gives each clone a fresh event with no listeners.
    readonly List<Delegate> m_Calls = new List<Delegate>();

    protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }
    protected void RemoveCall(Delegate call) => m_Calls.RemoveAll(c => c.Equals(call));
    protected Delegate[] GetCalls() => m_Calls.ToArray();
}

[Serializable]
public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => AddCall(call);
    public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in GetCalls()) call(arg0); }
}
