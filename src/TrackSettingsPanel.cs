using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using TMPro;

namespace BrameNix.CoasterCreator
{
    // One track piece's settings, on a panel behind it: the sliders its type has.
    // A hand's grab button holds a slider and drags its knob along the bar.
    public partial class TrackSettingsPanel : ControllerPanel
    {
        [Tooltip("Interactor on the hand that drags the sliders. Its grab (select) button holds a slider.")]
        public XRBaseInputInteractor grabInteractor;

        [Tooltip("How close the poke point must be to a slider for the grab button to take hold of it, in meters.")]
        public float grabReach = 0.02f;

        public float width = 0.2f;
        public float margin = 0.01f;
        public float titleHeight = 0.012f;
        public float labelHeight = 0.009f;
        public float rowHeight = 0.032f;

        [Tooltip("Width of the value readout to the right of each slider, in meters.")]
        public float valueWidth = 0.045f;

        // One settable field: its slider and readout, under the content root.
        class Row
        {
            public Transform root;
            public TextMeshPro label;
            public TextMeshPro value;
            public Transform knob;
            public float barLeft, barRight, barY;
        }

        Transform m_Background;
        TextMeshPro m_Title;
        Row m_Speed, m_Force, m_Dragging;
        bool m_BlockingGrab;

        protected override void Awake()
        {
            base.Awake();

            // Unit size here; Layout scales it to the panel's real width and height every frame.
            m_Background = CreateQuad(Content, "Background", Vector2.zero, Vector2.one, 0.0f, panelMaterial);

            m_Title = CreateText(Content, "Title", Vector2.zero,
                new Vector2(width - margin * 2.0f, titleHeight * 1.5f), titleHeight,
                TextAlignmentOptions.Left);

            m_Speed = CreateRow("Speed");
            m_Force = CreateRow("Force");

            // Hidden until the base panel decides there is something to show.
            Content.gameObject.SetActive(false);
        }

        Row CreateRow(string name)
        {
            var row = new Row { root = new GameObject(name).transform };
            row.root.gameObject.layer = gameObject.layer;
            row.root.SetParent(Content, false);

            // The bar spans from the left margin to just before the readout.
            var left = -width * 0.5f + margin;
            // Small inset so the knob at the minimum stays inside the margin.
            row.barLeft = left + 0.006f;
            row.barRight = width * 0.5f - margin - valueWidth;
            // The bar sits below the row centre and the label above it, sharing one row.
            row.barY = -rowHeight * 0.2f;

            // The label box is 0.1 m wide, from the left margin.
            row.label = CreateText(row.root, "Label", new Vector2(left + 0.05f, rowHeight * 0.22f),
                new Vector2(0.1f, labelHeight * 1.5f), labelHeight,
                TextAlignmentOptions.Left);
            row.label.text = name;

            CreateQuad(row.root, "Bar", new Vector2((row.barLeft + row.barRight) * 0.5f, row.barY),
                new Vector2(row.barRight - row.barLeft, 0.003f), 0.001f, buttonMaterial);
            row.knob = CreateDot(row.root, "Knob", 0.012f, 0.003f, accentMaterial);

            row.value = CreateText(row.root, "Value",
                new Vector2(row.barRight + valueWidth * 0.5f + 0.004f, row.barY),
                new Vector2(valueWidth, labelHeight * 1.5f), labelHeight,
                TextAlignmentOptions.Right);

            return row;
        }

        // The type's settings live on the rule (a new type is one table row);
        // the panel reads what it declared.
        SegmentTypeInfo SelectedRule
        {
            get
            {
                // Null when nothing is selected, which also hides the content through ShowContent.
                if (selector == null || selector.Selected == null)
                    return null;

                return SegmentTypes.Get(selector.Selected.segment.type);
            }
        }

        /// <summary>
        /// Types without any settings show no panel at all.
        /// </summary>
        protected override bool ShowContent =>
            base.ShowContent && SelectedRule != null && SelectedRule.HasSettings;

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // Hidden: drop any held slider and give the grab button back.
            if (!Content.gameObject.activeSelf)
            {
                m_Dragging = null;
                BlockGrabbing(false);
                return;
            }

            var piece = selector.Selected;
            var rule = SelectedRule;
            Layout(rule);

            var settings = piece.segment;
            // Settings are a value copy, written back through the builder only when a drag changed
            // them.
            if (Drag(rule, ref settings))
                builder.SetSegmentSettings(piece, settings);

            // While the grab button holds a slider or is about to (poke point over
            // one), keep the grab interactor from selecting - a press must drag this
            // panel's slider, not grab a track nearby or the panel itself.
            var holding = m_Dragging != null;
            var grabbable = TryGetTip(out var tip)
                && ((rule.speed.Exists && NearBar(m_Speed, tip))
                || (rule.force.Exists && NearBar(m_Force, tip)));
            // Blocked while merely hovering too, so the press that starts a drag is not first
            // taken by the interactor.
            BlockGrabbing(holding || grabbable);

            m_Title.text = rule.name;
            ShowValue(m_Speed, rule.speed, settings.speed, "m/s");
            ShowValue(m_Force, rule.force, settings.force, "m/s<sup>2</sup>");
        }

        // Size the background and stack the shown rows below the title.
        void Layout(SegmentTypeInfo rule)
        {
            var rows = (rule.speed.Exists ? 1 : 0) + (rule.force.Exists ? 1 : 0);
            var titleRow = titleHeight * 1.5f;
            // Example: two rows with defaults give 0.02 + 0.018 + 0.064 = 0.102 m tall.
            var height = margin * 2.0f + titleRow + rows * rowHeight;
            m_Background.localScale = new Vector3(width, height, 1.0f);

            // Origin is the panel centre, so rows stack downward from the top edge.
            var y = height * 0.5f - margin - titleRow * 0.5f;
            m_Title.rectTransform.localPosition = new Vector3(0.0f, y, -0.002f);

            y -= titleRow * 0.5f + rowHeight * 0.5f;
            m_Speed.root.gameObject.SetActive(rule.speed.Exists);
            if (rule.speed.Exists)
            {
                m_Speed.root.localPosition = new Vector3(0.0f, y, 0.0f);
                y -= rowHeight;
            }
            m_Force.root.gameObject.SetActive(rule.force.Exists);
            if (rule.force.Exists)
                m_Force.root.localPosition = new Vector3(0.0f, y, 0.0f);
        }

        // Keeps the held controllers' select buttons off unrelated things: no
        // grabbing a nearby track under a slider, and no grabbing this panel's
        // body to drag it away. Only blocks/releases what it blocked itself.
        void BlockGrabbing(bool block)
        {
            if (grabInteractor == null)
                return;

            // Never blocks while the interactor already holds something, so a grab in progress is
            // not cut off.
            if (block && !m_BlockingGrab && !grabInteractor.hasSelection)
            {
                grabInteractor.allowSelect = false;
                m_BlockingGrab = true;
            }
            else if (!block && m_BlockingGrab)
            {
                grabInteractor.allowSelect = true;
                m_BlockingGrab = false;
            }
        }

        void OnDisable()
        {
            // Without this, disabling the panel mid-block would leave the grab button dead.
            BlockGrabbing(false);
        }

        // Is the point over this slider's bar (its height and depth, with a little
        // reach to either end) - where the grab button takes hold of the knob.
        bool NearBar(Row row, Vector3 tip)
        {
            // The tip is taken in the content's space, so only the row offset is removed.
            var local = tip - row.root.localPosition;
            return local.x >= row.barLeft - grabReach
                && local.x <= row.barRight + grabReach
                && Mathf.Abs(local.y - row.barY) <= grabReach
                && Mathf.Abs(local.z) <= grabReach;
        }

        static void ShowValue(Row row, SettingRange range, float value, string unit)
        {
            if (!range.Exists)
                return;

            // InverseLerp clamps, so values outside the range pin the knob to a bar end.
            var t = Mathf.InverseLerp(range.min, range.max, value);
            row.knob.localPosition = new Vector3(
                Mathf.Lerp(row.barLeft, row.barRight, t), row.barY, -0.003f);
            // The readout shows the real value, even when the knob is clamped.
            row.value.text = value.ToString("0.0") + " " + unit;
        }
    }
}
