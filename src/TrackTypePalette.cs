/*
 * Builds a row of buttons, one per segment type, under a title in Awake, and each LateUpdate tests
 * the touch tip against them, then retitles the panel and highlights the active type's button. A
 * press gives that type to the selected curve through the builder, or to the next curve laid when
 * nothing is selected. m_Armed lets one touch fire only once: it re-arms after the tip pulls back
 * past releaseDistance, leaves the panel area enlarged by 1.2, or the content is hidden.
 */
using TMPro;
using UnityEngine;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// A flat panel that picks the type of a curve: touch one and the selected curve takes it (or the
    /// next one laid, if nothing is selected). The highlight shows the current pick.
    /// </summary>
    public class TrackTypePalette : ControllerPanel
    {
        /// <summary>
        /// Matched to SegmentTypes.All by index; a missing or null entry leaves that button with
        /// its plain face only.
        /// </summary>
        [Tooltip("One icon per type, in the order Track, Chain lift, Brakes, Friction wheels, Launch.")]
        public Material[] iconMaterials = new Material[0];

        [Tooltip("Button size, in meters.")]
        public float buttonSize = 0.03f;
        public float buttonGap = 0.006f;
        public float margin = 0.008f;
        public float titleHeight = 0.011f;

        [Tooltip("How far a button sinks when pressed, in meters.")]
        public float pressDepth = 0.002f;

        Transform[] m_Buttons;
        Renderer[] m_ButtonRenderers;
        Vector2[] m_Centers;
        float[] m_PressTimers;
        TextMeshPro m_Title;

        Vector2 m_PanelSize;
        bool m_Armed = true;

        protected override void Awake()
        {
            base.Awake();

            int n = SegmentTypes.All.Length;
            // With the defaults and five types: 5 × 0.03 + 4 × 0.006 + 2 × 0.008 = 0.19 m wide.
            float width = n * buttonSize + (n - 1) * buttonGap + margin * 2f;
            // The title gets 1.6 times its text height so the text has room above and below.
            float titleArea = titleHeight * 1.6f;
            m_PanelSize = new Vector2(width, buttonSize + margin * 2f + titleArea);

            CreateQuad(Content, "Background", Vector2.zero, m_PanelSize, 0f, panelMaterial);

            float top = m_PanelSize.y * 0.5f;
            m_Title = CreateText(Content, "Title",
                new Vector2(0f, top - margin * 0.6f - titleArea * 0.5f), new Vector2(width - margin * 2f, titleArea),
                titleHeight, TextAlignmentOptions.Center);

            m_Buttons = new Transform[n];
            m_ButtonRenderers = new Renderer[n];
            m_Centers = new Vector2[n];
            m_PressTimers = new float[n];

            // The buttons sit in one row along the bottom of the panel, below the title.
            float y = -m_PanelSize.y * 0.5f + margin + buttonSize * 0.5f;
            for (int i = 0; i < n; i++)
            {
                // Centers step by buttonSize + buttonGap from the left margin; with the defaults
                // they run from -0.072 to 0.072 m, symmetric about the panel center.
                float x = -width * 0.5f + margin + buttonSize * 0.5f + i * (buttonSize + buttonGap);
                m_Centers[i] = new Vector2(x, y);

                var button = new GameObject(SegmentTypes.Get(SegmentTypes.All[i]).name).transform;
                button.gameObject.layer = gameObject.layer;
                button.SetParent(Content, false);
                button.localPosition = new Vector3(x, y, 0f);
                m_Buttons[i] = button;

                var quad = CreateQuad(button, "Face", Vector2.zero, Vector2.one * buttonSize, 0.001f,
                                      buttonMaterial);
                m_ButtonRenderers[i] = quad.GetComponent<Renderer>();

                if (i < iconMaterials.Length && iconMaterials[i] != null)
                {
                    CreateQuad(button, "Icon", Vector2.zero, Vector2.one * buttonSize * 0.85f, 0.0015f,
                               iconMaterials[i]);
                }
            }
        }

        /// <summary>
        /// A selected curve's type wins; otherwise the builder's next type, and Track when there is
        /// no builder.
        /// </summary>
        SegmentType ActiveType
        {
            get
            {
                if (selector != null && selector.Selected != null)
                    return selector.Selected.segment.type;
                return builder != null ? builder.nextSegment.type : SegmentType.Track;
            }
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();
            if (!Content.gameObject.activeSelf)
            {
                // Re-arming while hidden keeps a touch that was held when the panel closed from
                // blocking the first press after it opens again.
                m_Armed = true;
                return;
            }

            CheckTouch();

            var active = ActiveType;
            bool hasSelection = selector != null && selector.Selected != null;
            m_Title.text = (hasSelection ? "Selected: " : "Next piece: ") + SegmentTypes.Get(active).name;

            for (int i = 0; i < m_Buttons.Length; i++)
            {
                var highlight = SegmentTypes.All[i] == active ? accentMaterial : buttonMaterial;
                // Assigning only on change avoids touching the renderer every frame.
                if (m_ButtonRenderers[i].sharedMaterial != highlight)
                    m_ButtonRenderers[i].sharedMaterial = highlight;

                // The timer keeps counting below zero, which is harmless: the button only sinks by
                // pressDepth while it is positive.
                m_PressTimers[i] -= Time.deltaTime;
                float depth = m_PressTimers[i] > 0f ? pressDepth : 0f;
                m_Buttons[i].localPosition = new Vector3(m_Centers[i].x, m_Centers[i].y, depth);
            }
        }

        void CheckTouch()
        {
            if (!TryGetTip(out var tip))
                return;

            int hovered = -1;
            for (int i = 0; i < m_Centers.Length; i++)
            {
                // Buttons are separated by buttonGap, so at most one square holds the tip.
                if (Inside(tip, m_Centers[i], Vector2.one * buttonSize))
                    hovered = i;
            }

            // A press needs the panel armed, a button under the tip and the tip at the surface; it
            // then disarms until released.
            if (m_Armed && hovered >= 0 && AtSurface(tip))
            {
                m_Armed = false;
                Press(hovered);
            }
            else if (!m_Armed && (tip.z < -releaseDistance || !Inside(tip, Vector2.zero, m_PanelSize * 1.2f)))
            {
                m_Armed = true;
            }
        }

        void Press(int index)
        {
            // The button stays sunk for 0.15 s, counted down in LateUpdate.
            m_PressTimers[index] = 0.15f;
            var type = SegmentTypes.All[index];

            // The selected curve takes the type; with nothing selected, the next curve laid does.
            // The selection itself is left alone.
            if (builder == null)
                return;
            if (selector != null && selector.Selected != null)
                builder.SetSegmentType(selector.Selected, type);
            else
                builder.SetNextSegmentType(type);
        }
    }
}
