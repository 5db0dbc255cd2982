// Stand-in for the XR Interaction Toolkit's XRGrabInteractable and grab transformers (IXRGrabTransformer, XRBaseGrabTransformer).
using System.Collections.Generic;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

namespace UnityEngine.XR.Interaction.Toolkit.Transformers
{
    public interface IXRGrabTransformer
    {
        bool canProcess { get; }
        void Process(XRGrabInteractable grabInteractable, XRInteractionUpdateOrder.UpdatePhase updatePhase,
            ref Pose targetPose, ref Vector3 localScale);
    }

    /// <summary>A grab transformer component, put on the grab interactable's own object.</summary>
    public abstract class XRBaseGrabTransformer : MonoBehaviour, IXRGrabTransformer
    {
        public virtual bool canProcess => isActiveAndEnabled;

        public abstract void Process(XRGrabInteractable grabInteractable, XRInteractionUpdateOrder.UpdatePhase updatePhase,
            ref Pose targetPose, ref Vector3 localScale);
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    using UnityEngine.XR.Interaction.Toolkit.Transformers;

    /// <summary>
    /// Follows its selecting interactor: the target pose is the interactor's attach transform's
    /// world pose, passed through every enabled IXRGrabTransformer on this object in component
    /// order, then written to this transform (and its local scale). XRInteractionManager runs this
    /// each frame while it is selected, and once on select enter.
    /// </summary>
    public class XRGrabInteractable : XRBaseInteractable
    {
        readonly List<MonoBehaviour> m_Components = new List<MonoBehaviour>();

        internal void ProcessGrab(XRInteractionUpdateOrder.UpdatePhase phase)
        {
            if (interactorsSelecting.Count == 0) return;
            var attach = interactorsSelecting[0].GetAttachTransform(this);
            if (attach == null) return;

            var pose = new Pose(attach.position, attach.rotation);
            var scale = transform.localScale;

            m_Components.Clear();
            m_Components.AddRange(GetComponents<MonoBehaviour>());
            foreach (var component in m_Components)
            {
                if (component is IXRGrabTransformer transformer && component != null &&
                    component.isActiveAndEnabled && transformer.canProcess)
                    transformer.Process(this, phase, ref pose, ref scale);
            }

            transform.SetPositionAndRotation(pose.position, pose.rotation);
            transform.localScale = scale;
        }
    }
}
