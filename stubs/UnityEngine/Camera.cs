// Stand-in for UnityEngine's Camera: a Behaviour marking a viewpoint; Camera.main is the first active, enabled
// camera on a GameObject tagged "MainCamera". Nothing renders.
namespace UnityEngine;

public class Camera : Behaviour
{
    public static Camera main
    {
        get
        {
            foreach (GameObject go in GameObject.s_All)
                if (go.tag == "MainCamera" && go.activeInHierarchy)
                    foreach (Component c in go.m_Components)
                        if (c is Camera camera && camera.enabled) return camera;
            return null;
        }
    }
}
