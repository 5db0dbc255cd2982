using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Transformers;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// Grab transformer that keeps the held object level: it turns only about world up.
    /// </summary>
    public class LevelGrabTransformer : XRBaseGrabTransformer
    {
        public override void Process(XRGrabInteractable grabInteractable, XRInteractionUpdateOrder.UpdatePhase updatePhase,
            ref Pose targetPose, ref Vector3 localScale)
        {
            targetPose.rotation = Flatten(targetPose.rotation);
        }

        /// <summary>Keeps only the rotation's heading about world up.</summary>
        public static Quaternion Flatten(Quaternion rotation)
        {
            Vector3 forward = rotation * Vector3.forward;
            Vector3 heading = new Vector3(forward.x, 0f, forward.z);
            // Pointing straight up or down has no heading of its own; the top then points along
            // it (backward when pointing up).
            if (heading.sqrMagnitude < 1e-8f)
            {
                heading = rotation * (forward.y > 0f ? Vector3.down : Vector3.up);
                heading.y = 0f;
            }
            return heading.sqrMagnitude < 1e-8f ? Quaternion.identity : Quaternion.LookRotation(heading, Vector3.up);
        }
    }
}
