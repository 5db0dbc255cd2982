using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// One placed piece of track: its segment settings, and the start anchor's pose from before
    /// the segment's limits adjusted it.
    /// </summary>
    public class TrackPiece : MonoBehaviour
    {
        public SegmentSettings segment;
        /// <summary>
        /// The saved pose exists only while the flag is true, so readers must check the flag before
        /// using it.
        /// </summary>
        [Tooltip("True while the segment's start anchor has been moved to fit this segment's limits, and savedStart holds where it was before.")]
        public bool hasSavedStart;
        [Tooltip("World pose of the start anchor before this segment's limits adjusted it.")]
        public Pose savedStart;
    }

    /// <summary>
    /// One hoverable curve of a track piece. Selection is disabled: it is only hovered, so the
    /// designer sees the target.
    /// </summary>
    public class TrackSegmentInteractable : XRSimpleInteractable
    {
        /// <summary>
        /// This is the curve index within the piece's spline. It matches the index the connector's
        /// curve settings use.
        /// </summary>
        public int curve;
        public TrackPiece piece;
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public MeshCollider meshCollider;

        /// <summary>
        /// Refusing every selector keeps the interactable hoverable only. Hover still highlights
        /// the target, but grabbing does nothing.
        /// </summary>
        public override bool IsSelectableBy(IXRSelectInteractor interactor)
        {
            return false;
        }
    }
}
