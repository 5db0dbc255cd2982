using UnityEngine;

namespace BrameNix.CoasterCreator
{
    public partial class TrackSettingsPanel
    {
        // Takes hold of the slider whose bar the tip is near when the grab button goes down, moves
        // its value with the tip along the bar while the button is held, and lets go on release.
        // Returns whether the settings changed.
        bool Drag(SegmentTypeInfo rule, ref SegmentSettings settings)
        {
            var input = grabInteractor != null ? grabInteractor.selectInput : null;
            if (input == null || !input.ReadIsPerformed() || !TryGetTip(out var tip))
            {
                m_Dragging = null;
                return false;
            }

            if (m_Dragging == null)
            {
                // Only a fresh press takes hold, so sweeping past a bar with the button held does not.
                if (!input.ReadWasPerformedThisFrame())
                    return false;
                if (rule.speed.Exists && NearBar(m_Speed, tip))
                    m_Dragging = m_Speed;
                else if (rule.force.Exists && NearBar(m_Force, tip))
                    m_Dragging = m_Force;
                else
                    return false;
            }

            var range = m_Dragging == m_Speed ? rule.speed : rule.force;
            var along = Mathf.InverseLerp(m_Dragging.barLeft, m_Dragging.barRight, tip.x - m_Dragging.root.localPosition.x);
            var value = Mathf.Lerp(range.min, range.max, along);

            ref var field = ref m_Dragging == m_Speed ? ref settings.speed : ref settings.force;
            if (field == value)
                return false;
            field = value;
            return true;
        }
    }
}
