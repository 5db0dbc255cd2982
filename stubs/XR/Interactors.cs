// Stand-in for the XR Interaction Toolkit's interactor interfaces, XRBaseInteractor, XRBaseInputInteractor, NearFarInteractor and XRPokeInteractor.
//
// Host API:
//   ray:      interactor.SetValidTargets(a, b, ...) says what the interactor points at, nearest
//             first (none: no arguments); GetValidTargets reports them, skipping any that are
//             destroyed or inactive.
//   hand:     move interactor.attachTransform (defaults to the interactor's own transform).
//   buttons:  activateInput.SetPerformed(bool) (trigger), selectInput.SetPerformed(bool) (grab).
//   hover, select, release: through XRInteractionManager (see there).
using System.Collections.Generic;
using UnityEngine.XR.Interaction.Toolkit.Inputs.Readers;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    public interface IXRInteractor
    {
        Transform GetAttachTransform(IXRInteractable interactable);
    }

    public interface IXRHoverInteractor : IXRInteractor
    {
        bool isHoverActive { get; }
        List<IXRHoverInteractable> interactablesHovered { get; }
    }

    public interface IXRSelectInteractor : IXRInteractor
    {
        bool isSelectActive { get; }
        List<IXRSelectInteractable> interactablesSelected { get; }
    }

    /// <summary>
    /// A hand or pointer. What it hovers and selects changes only through XRInteractionManager;
    /// disabling or destroying it ends them.
    /// </summary>
    public abstract class XRBaseInteractor : MonoBehaviour, IXRHoverInteractor, IXRSelectInteractor
    {
        [SerializeField] Transform m_AttachTransform;
        readonly List<IXRInteractable> m_ValidTargets = new List<IXRInteractable>();

        /// <summary>The point that holds and pokes; the interactor's own transform unless set.</summary>
        public Transform attachTransform
        {
            get => m_AttachTransform != null ? m_AttachTransform : transform;
            set => m_AttachTransform = value;
        }

        [field: SerializeField] public bool allowHover { get; set; } = true;
        [field: SerializeField] public bool allowSelect { get; set; } = true;

        public bool isHoverActive => allowHover;
        public bool isSelectActive => allowSelect;

        public List<IXRHoverInteractable> interactablesHovered { get; } = new List<IXRHoverInteractable>();
        public List<IXRSelectInteractable> interactablesSelected { get; } = new List<IXRSelectInteractable>();

        public bool hasSelection => interactablesSelected.Count > 0;

        public virtual Transform GetAttachTransform(IXRInteractable interactable) => attachTransform;

        /// <summary>Host: what the interactor points at, nearest first.</summary>
        public void SetValidTargets(params IXRInteractable[] targets)
        {
            m_ValidTargets.Clear();
            foreach (var target in targets)
                if (target != null) m_ValidTargets.Add(target);
        }

        /// <summary>Fills the list (cleared first) with the live targets the host set.</summary>
        public virtual void GetValidTargets(List<IXRInteractable> targets)
        {
            targets.Clear();
            foreach (var target in m_ValidTargets)
                if (XRInteractionManager.IsLive(target)) targets.Add(target);
        }

        protected virtual void OnDisable() => XRInteractionManager.LetGo(this);
        protected virtual void OnDestroy() => XRInteractionManager.LetGo(this);
    }

    /// <summary>An interactor with controller buttons.</summary>
    public abstract class XRBaseInputInteractor : XRBaseInteractor
    {
        public XRInputButtonReader selectInput { get; set; } = new XRInputButtonReader();
        public XRInputButtonReader activateInput { get; set; } = new XRInputButtonReader();
    }

    /// <summary>The hand's combined near grab and far ray.</summary>
    public class NearFarInteractor : XRBaseInputInteractor
    {
    }

    /// <summary>A fingertip that pokes; its attach transform is the tip.</summary>
    public class XRPokeInteractor : XRBaseInteractor
    {
    }
}
