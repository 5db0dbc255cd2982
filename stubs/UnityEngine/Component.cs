// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: a part of a GameObject; Behaviour adds
// enabled (toggling OnEnable/OnDisable); MonoBehaviour gets the script messages through Engine.
namespace UnityEngine;

public class Component : Object
{
    internal GameObject m_GameObject;
    internal long m_Serial; // creation order, the tie-break for execution order

    public GameObject gameObject => m_GameObject;
    public Transform transform => m_GameObject?.transform;
    internal override string GetName() => m_GameObject != null ? m_GameObject.name : "";
    internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; }

    public T GetComponent<T>() => m_GameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
    public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

    internal override void DestroyNow()
    {
        if (this is Transform) { m_Dying = false; Debug.LogError("Can't destroy a Transform; destroy its GameObject."); return; }
        if (this is MonoBehaviour mb) { Engine.SleepComponent(mb); if (mb.m_Awoken) Engine.Call(mb, Engine.Message.OnDestroy); }
        m_GameObject.m_Components.Remove(this);
        m_Destroyed = true;
    }
}

public class Behaviour : Component
{
    [SerializeField] bool m_Enabled = true;

    public bool enabled
    {
        get => m_Enabled;
        set
        {
            if (m_Enabled == value) return;
            m_Enabled = value;
            if (this is MonoBehaviour mb && !m_Destroyed && gameObject.activeInHierarchy)
            {
                if (value) Engine.WakeComponent(mb);
                else Engine.SleepComponent(mb);
            }
        }
    }

    public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    // Lifecycle: Awake ran; OnEnable ran without a matching OnDisable yet; Start ran.
    internal bool m_Awoken, m_Active, m_Started;
}
