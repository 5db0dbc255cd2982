using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Transformers;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// The arrows' grab transformer: a held arrow goes where the TrackBuilder it was laid under
    /// lets it, so every constrained segment keeps to its rule.
    /// </summary>
    public class AnchorGrabTransformer : XRBaseGrabTransformer
    {
        TrackBuilder m_Builder;

        public override void Process(XRGrabInteractable grabInteractable, XRInteractionUpdateOrder.UpdatePhase updatePhase,
            ref Pose targetPose, ref Vector3 localScale)
        {
            if (m_Builder == null) m_Builder = GetComponentInParent<TrackBuilder>();
            if (m_Builder != null) targetPose = m_Builder.ConstrainAnchor(transform, targetPose);
        }
    }
}
