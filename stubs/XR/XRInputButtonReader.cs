// Stand-in for the XR Interaction Toolkit's XRInputButtonReader: a button whose state the host sets.
using UnityEngine;

namespace UnityEngine.XR.Interaction.Toolkit.Inputs.Readers
{
    /// <summary>
    /// A controller button. The host calls SetPerformed(true/false) between frames (or during one);
    /// like input events, a change is seen from the next frame: ReadWasPerformedThisFrame is true
    /// during exactly that one frame. ReadIsPerformed follows SetPerformed at once.
    /// </summary>
    public class XRInputButtonReader
    {
        bool m_Performed;
        // Time.frameCount of the frame that sees the last press; -1 when never.
        int m_PerformedFrame = -1;

        /// <summary>Host: press (true) or release (false) the button.</summary>
        public void SetPerformed(bool performed)
        {
            if (performed == m_Performed) return;
            m_Performed = performed;
            // Time.frameCount goes up at the start of each frame, so the next frame is this + 1.
            if (performed) m_PerformedFrame = Time.frameCount + 1;
        }

        public bool ReadIsPerformed() => m_Performed;

        public bool ReadWasPerformedThisFrame() => m_PerformedFrame == Time.frameCount;
    }
}
