/*
 * Turns XR interaction on this object into one Pressed event, fed from three sources: a select, a
 * trigger pull read this frame from a hovering interactor, and, when pressOnTouch is set, a
 * per-frame distance test from each active poke interactor to the button's colliders. All three go
 * through Press, whose unscaled-time cooldown drops presses that come too close together. Hover
 * events only set a scale target that Update eases toward, multiplied onto the scale captured in
 * Awake. Listeners are added in OnEnable and removed in OnDisable, which also snaps the scale back
 * to its base.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// Floating button for adding, removing and linking track.
    ///
    /// It presses on select, on a trigger pull while hovered, and
    /// optionally when a poke point touches it. It grows while hovered.
    /// </summary>
    [RequireComponent(typeof(XRSimpleInteractable))]
    public class TrackEndButton : MonoBehaviour
    {
        [Tooltip("Scale multiplier while a controller is hovering the button. Use 1 for poke buttons, since growing moves the surface toward the finger and can re-trigger the poke.")]
        public float hoverScale = 1.3f;

        [Header("Touch")]
        [Tooltip("Press when a controller's poke point touches the button. This checks the fingertip directly, so the hand's ray or grab can't claim the button first and block the poke.")]
        public bool pressOnTouch;

        [Tooltip("Minimum time between presses, in seconds. Stops one touch from counting twice (poke jitter, or poke and grab firing together).")]
        [Min(0f)] public float pressCooldown = 0.4f;

        [Tooltip("The poke point counts as touching within this distance of the button's collider, in meters.")]
        [Min(0f)] public float touchDistance = 0.003f;

        [Tooltip("After a touch, the poke point must pull back this far before the button can be touched again, in meters.")]
        [Min(0f)] public float releaseDistance = 0.02f;

        public event System.Action Pressed;

        private XRSimpleInteractable m_Interactable;
        /// <summary>
        /// Gathered once in Awake, so the touch check only measures against colliders present then.
        /// </summary>
        private Collider[] m_Colliders;
        private XRPokeInteractor[] m_Pokers = new XRPokeInteractor[0];
        private float m_NextPokerSearch;
        /// <summary>
        /// Cleared by a touch so a fingertip resting on the button gives one press, not one per
        /// frame; set again only after the pull-back.
        /// </summary>
        private bool m_TouchArmed = true;
        private Vector3 m_BaseScale;

        /// <summary>
        /// Both are multipliers on m_BaseScale, so 1 means the base size.
        /// </summary>
        private float m_ScaleTarget = 1f;
        private float m_Scale = 1f;

        /// <summary>
        /// Starting at negative infinity makes the first press always pass the cooldown check.
        /// </summary>
        private float m_LastPressTime = float.NegativeInfinity;

        private void Awake()
        {
            m_Interactable = GetComponent<XRSimpleInteractable>();
            m_Colliders = GetComponentsInChildren<Collider>();
            m_BaseScale = transform.localScale;
        }

        private void OnEnable()
        {
            m_Interactable.selectEntered.AddListener(OnSelectEntered);
            m_Interactable.hoverEntered.AddListener(OnHoverEntered);
            m_Interactable.hoverExited.AddListener(OnHoverExited);
        }

        private void OnDisable()
        {
            m_Interactable.selectEntered.RemoveListener(OnSelectEntered);
            m_Interactable.hoverEntered.RemoveListener(OnHoverEntered);
            m_Interactable.hoverExited.RemoveListener(OnHoverExited);
            // Reset here so a re-enabled button starts at base size instead of a leftover hover
            // size.
            m_ScaleTarget = m_Scale = 1f;
            transform.localScale = m_BaseScale;
        }

        private void Update()
        {
            // At 4 per second, growing from 1 to a hoverScale of 1.3 takes 0.3 / 4 = 0.075 s.
            m_Scale = Mathf.MoveTowards(m_Scale, m_ScaleTarget, Time.deltaTime * 4f);
            transform.localScale = m_BaseScale * m_Scale;

            // A trigger pull while hovering counts as a press too
            if (TriggerPulledWhileHovering()) Press();

            if (pressOnTouch) CheckTouch();
        }

        private void CheckTouch()
        {
            // Poke interactors are searched for at most once a second
            if (Time.unscaledTime >= m_NextPokerSearch)
            {
                // Refreshing the list picks up poke interactors created later; destroyed ones
                // become null and are skipped below.
                m_Pokers = FindObjectsByType<XRPokeInteractor>();
                m_NextPokerSearch = Time.unscaledTime + 1f;
            }

            // Stays infinite with no active pokers or colliders, which also re-arms the touch,
            // since infinity passes the release test.
            float nearest = float.PositiveInfinity;
            foreach (XRPokeInteractor poker in m_Pokers)
            {
                if (poker == null || !poker.isActiveAndEnabled) continue;
                Vector3 point = poker.attachTransform != null ? poker.attachTransform.position : poker.transform.position;
                foreach (Collider col in m_Colliders)
                {
                    if (col == null || !col.enabled) continue;
                    nearest = Mathf.Min(nearest, Vector3.Distance(col.ClosestPoint(point), point));
                }
            }

            // With the defaults, a fingertip 2 mm from the collider presses; no second touch press
            // happens until it is at least 20 mm away, and between those distances nothing
            // changes.
            if (m_TouchArmed && nearest <= touchDistance)
            {
                // Disarmed before Press, so a touch that the cooldown rejects still needs a
                // pull-back before it can count.
                m_TouchArmed = false;
                Press();
            }
            else if (!m_TouchArmed && nearest >= releaseDistance)
            {
                m_TouchArmed = true;
            }
        }

        private void Press()
        {
            float now = Time.unscaledTime;
            // With the 0.4 s default, a press at 10.0 s blocks every source until 10.4 s; unscaled
            // time keeps this working when the time scale changes.
            if (now - m_LastPressTime < pressCooldown) return;
            m_LastPressTime = now;
            Pressed?.Invoke();
        }

        private bool TriggerPulledWhileHovering()
        {
            if (!m_Interactable.isHovered) return false;

            var hovering = m_Interactable.interactorsHovering;
            for (int i = 0; i < hovering.Count; i++)
            {
                // Only true on the frame the activate action fires, so holding the trigger does
                // not repeat the press.
                if (hovering[i] is XRBaseInputInteractor input && input.activateInput != null &&
                    input.activateInput.ReadWasPerformedThisFrame())
                    return true;
            }
            return false;
        }

        private void OnSelectEntered(SelectEnterEventArgs args)
        {
            // A poke is already handled by the touch check; don't count it twice
            if (pressOnTouch && args.interactorObject is XRPokeInteractor) return;
            Press();
        }

        private void OnHoverEntered(HoverEnterEventArgs args)
        {
            // Update() eases the scale toward this target
            m_ScaleTarget = hoverScale;
        }

        private void OnHoverExited(HoverExitEventArgs args)
        {
            // Only if no other interactor is still hovering us
            m_ScaleTarget = m_Interactable.isHovered ? hoverScale : 1f;
        }
    }
}
