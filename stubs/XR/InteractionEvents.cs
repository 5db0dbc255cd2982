// Stand-in for the XR Interaction Toolkit's update phases and hover/select event arguments.
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public static class XRInteractionUpdateOrder
    {
        /// <summary>
        /// Only Dynamic exists here; the toolkit's enum also has Fixed, Late and OnBeforeRender.
        /// </summary>
        public enum UpdatePhase { Dynamic }
    }

    public abstract class BaseInteractionEventArgs
    {
        public XRInteractionManager manager { get; set; }
    }

    public class HoverEnterEventArgs : BaseInteractionEventArgs
    {
        public IXRHoverInteractor interactorObject { get; set; }
        public IXRHoverInteractable interactableObject { get; set; }
    }

    public class HoverExitEventArgs : BaseInteractionEventArgs
    {
        public IXRHoverInteractor interactorObject { get; set; }
        public IXRHoverInteractable interactableObject { get; set; }
    }

    public class SelectEnterEventArgs : BaseInteractionEventArgs
    {
        public IXRSelectInteractor interactorObject { get; set; }
        public IXRSelectInteractable interactableObject { get; set; }
    }

    public class SelectExitEventArgs : BaseInteractionEventArgs
    {
        public IXRSelectInteractor interactorObject { get; set; }
        public IXRSelectInteractable interactableObject { get; set; }
    }
}
