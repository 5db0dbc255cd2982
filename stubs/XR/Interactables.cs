// Stand-in for the XR Interaction Toolkit's interactable interfaces, XRBaseInteractable and XRSimpleInteractable.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public interface IXRInteractable
    {
    }

    public interface IXRHoverInteractable : IXRInteractable
    {
        List<IXRHoverInteractor> interactorsHovering { get; }
        bool IsHoverableBy(IXRHoverInteractor interactor);
    }

    public interface IXRSelectInteractable : IXRInteractable
    {
        List<IXRSelectInteractor> interactorsSelecting { get; }
        bool IsSelectableBy(IXRSelectInteractor interactor);
    }

    /// <summary>
    /// Something a hand can hover and select. Its state and events change only through
    /// XRInteractionManager; disabling or destroying it ends its hovers and selections.
    /// </summary>
    public abstract class XRBaseInteractable : MonoBehaviour, IXRHoverInteractable, IXRSelectInteractable
    {
        public UnityEvent<HoverEnterEventArgs> hoverEntered { get; set; } = new UnityEvent<HoverEnterEventArgs>();
        public UnityEvent<HoverExitEventArgs> hoverExited { get; set; } = new UnityEvent<HoverExitEventArgs>();
        public UnityEvent<SelectEnterEventArgs> selectEntered { get; set; } = new UnityEvent<SelectEnterEventArgs>();
        public UnityEvent<SelectExitEventArgs> selectExited { get; set; } = new UnityEvent<SelectExitEventArgs>();

        public List<IXRHoverInteractor> interactorsHovering { get; } = new List<IXRHoverInteractor>();
        public List<IXRSelectInteractor> interactorsSelecting { get; } = new List<IXRSelectInteractor>();

        public bool isHovered => interactorsHovering.Count > 0;
        public bool isSelected => interactorsSelecting.Count > 0;

        public virtual bool IsHoverableBy(IXRHoverInteractor interactor) => true;
        public virtual bool IsSelectableBy(IXRSelectInteractor interactor) => true;

        protected virtual void OnDisable() => XRInteractionManager.LetGo(this);
        protected virtual void OnDestroy() => XRInteractionManager.LetGo(this);
    }

    /// <summary>An interactable with no behaviour of its own beyond the events.</summary>
    public class XRSimpleInteractable : XRBaseInteractable
    {
    }
}
