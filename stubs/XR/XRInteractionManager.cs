// Stand-in for the XR Interaction Toolkit's XRInteractionManager: the host drives hover and select through it.
//
// Host API (nothing is found by physics here; the host says what each hand does):
//   hover:    manager.HoverEnter(interactor, interactable) / manager.HoverExit(interactor, interactable)
//   select:   manager.SelectEnter(interactor, interactable)  (refused, silently, when the interactor's
//             allowSelect is false, the interactable's IsSelectableBy says no, or either is
//             inactive/destroyed; a new selector takes the interactable from the previous one)
//   release:  manager.SelectExit(interactor, interactable)
//   ray:      interactor.SetValidTargets(a, b, ...)  (what GetValidTargets reports; see XRBaseInteractor)
//   buttons:  input.activateInput.SetPerformed(true/false), input.selectInput.SetPerformed(true/false)
//   hand:     move interactor.attachTransform (or the interactor's own transform), then Engine.Step.
// Each frame (execution order -105, before the scripts) every selected XRGrabInteractable follows
// its selector's attach pose through its grab transformers. Disabling or destroying either side
// ends its hovers and selections (with exit events).
using System.Collections.Generic;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.XR.Interaction.Toolkit
{
    [DefaultExecutionOrder(-105)]
    public class XRInteractionManager : MonoBehaviour
    {
        public void HoverEnter(IXRHoverInteractor interactor, IXRHoverInteractable interactable)
        {
            if (!IsLive(interactor) || !IsLive(interactable)) return;
            if (!interactor.isHoverActive || !interactable.IsHoverableBy(interactor)) return;
            if (interactable.interactorsHovering.Contains(interactor)) return;

            interactor.interactablesHovered.Add(interactable);
            interactable.interactorsHovering.Add(interactor);
            (interactable as XRBaseInteractable)?.hoverEntered.Invoke(new HoverEnterEventArgs
                { manager = this, interactorObject = interactor, interactableObject = interactable });
        }

        public void HoverExit(IXRHoverInteractor interactor, IXRHoverInteractable interactable)
            => DoHoverExit(this, interactor, interactable);

        public void SelectEnter(IXRSelectInteractor interactor, IXRSelectInteractable interactable)
        {
            if (!IsLive(interactor) || !IsLive(interactable)) return;
            if (!interactor.isSelectActive || !interactable.IsSelectableBy(interactor)) return;
            if (interactable.interactorsSelecting.Contains(interactor)) return;

            // One selector at a time: the new one takes it over.
            foreach (var other in interactable.interactorsSelecting.ToArray())
                SelectExit(other, interactable);

            interactor.interactablesSelected.Add(interactable);
            interactable.interactorsSelecting.Add(interactor);
            (interactable as XRBaseInteractable)?.selectEntered.Invoke(new SelectEnterEventArgs
                { manager = this, interactorObject = interactor, interactableObject = interactable });

            // Goes to the hand at once, not only from the next frame.
            if (interactable is XRGrabInteractable grab && grab.isSelected)
                grab.ProcessGrab(XRInteractionUpdateOrder.UpdatePhase.Dynamic);
        }

        public void SelectExit(IXRSelectInteractor interactor, IXRSelectInteractable interactable)
            => DoSelectExit(this, interactor, interactable);

        protected virtual void Update()
        {
            foreach (var grab in FindObjectsByType<XRGrabInteractable>())
            {
                if (grab != null && grab.isSelected)
                    grab.ProcessGrab(XRInteractionUpdateOrder.UpdatePhase.Dynamic);
            }
        }

        static void DoHoverExit(XRInteractionManager manager, IXRHoverInteractor interactor, IXRHoverInteractable interactable)
        {
            if (interactor == null || interactable == null) return;
            if (!interactable.interactorsHovering.Remove(interactor)) return;

            interactor.interactablesHovered.Remove(interactable);
            (interactable as XRBaseInteractable)?.hoverExited.Invoke(new HoverExitEventArgs
                { manager = manager, interactorObject = interactor, interactableObject = interactable });
        }

        static void DoSelectExit(XRInteractionManager manager, IXRSelectInteractor interactor, IXRSelectInteractable interactable)
        {
            if (interactor == null || interactable == null) return;
            if (!interactable.interactorsSelecting.Remove(interactor)) return;

            interactor.interactablesSelected.Remove(interactable);
            (interactable as XRBaseInteractable)?.selectExited.Invoke(new SelectExitEventArgs
                { manager = manager, interactorObject = interactor, interactableObject = interactable });
        }

        /// <summary>
        /// Ends every hover and selection of an interactor or interactable that is being disabled
        /// or destroyed; the events carry the scene's manager, if there is one.
        /// </summary>
        internal static void LetGo(object side)
        {
            XRInteractionManager manager = null;
            if (side is IXRSelectInteractable selectable)
                foreach (var interactor in selectable.interactorsSelecting.ToArray())
                    DoSelectExit(manager ??= Find(), interactor, selectable);
            if (side is IXRSelectInteractor selector)
                foreach (var interactable in selector.interactablesSelected.ToArray())
                    DoSelectExit(manager ??= Find(), selector, interactable);
            if (side is IXRHoverInteractable hoverable)
                foreach (var interactor in hoverable.interactorsHovering.ToArray())
                    DoHoverExit(manager ??= Find(), interactor, hoverable);
            if (side is IXRHoverInteractor hoverer)
                foreach (var interactable in hoverer.interactablesHovered.ToArray())
                    DoHoverExit(manager ??= Find(), hoverer, interactable);
        }

        static XRInteractionManager Find()
        {
            var all = FindObjectsByType<XRInteractionManager>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Not null, not destroyed, and (for a behaviour) active and enabled.</summary>
        internal static bool IsLive(object o)
        {
            if (o is Object u)
                return u != null && (u is not Behaviour b || b.isActiveAndEnabled);
            return o != null;
        }
    }
}
