/*
 * Keeps the container's spline passing through the anchor transforms, in play mode and in the
 * editor. Each non-null anchor becomes a knot in the container's local space, with the anchor's
 * rotation and tangents along its forward axis, sized by the distance to its nearest neighbour.
 * LateUpdate compares cached anchor poses and the closed flag, and rebuilds only on a change.
 * GetCurveSettings finds a curve's settings on the TrackPiece of the anchor where that curve ends.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Splines;

namespace BrameNix.CoasterCreator
{
    [ExecuteAlways]
    [RequireComponent(typeof(SplineContainer))]
    public class TrackSplineConnector : MonoBehaviour
    {
        [Tooltip("Anchors the spline passes through, in order.")]
        public Transform[] anchors = new Transform[0];

        [Tooltip("Connect the last anchor back to the first, making a loop.")]
        public bool closed;

        [Tooltip("Tangent length as a fraction of the distance to the neighbouring anchor. ~0.33 gives smooth curves.")]
        [Range(0.0f, 1.0f)]
        public float tangentScale = 0.33f;

        SplineContainer m_Container;

        /// <summary>
        /// One cached localToWorldMatrix per anchor slot, including null slots. An empty array
        /// always differs in length, so it forces a rebuild.
        /// </summary>
        Matrix4x4[] m_LastPoses = new Matrix4x4[0];
        bool m_LastClosed;

        void OnEnable()
        {
            m_Container = GetComponent<SplineContainer>();
            m_LastPoses = new Matrix4x4[0];
            Rebuild();
        }

        void LateUpdate()
        {
            if (AnchorsMoved())
                Rebuild();
        }

        bool AnchorsMoved()
        {
            // A resized anchor array or a toggled loop counts as a change even if no pose moved.
            if (m_LastPoses.Length != anchors.Length || m_LastClosed != closed)
                return true;

            for (var i = 0; i < anchors.Length; i++)
            {
                // A null anchor's slot in the cached poses is a zero matrix, so an anchor destroyed
                // since the last rebuild counts as moved.
                var pose = anchors[i] != null ? anchors[i].localToWorldMatrix : new Matrix4x4();
                if (pose != m_LastPoses[i])
                    return true;
            }
            return false;
        }

        public void Rebuild()
        {
            if (m_Container == null)
                return;

            var spline = m_Container.Spline;
            var worldToLocal = transform.worldToLocalMatrix;
            var inverseRotation = Quaternion.Inverse(transform.rotation);

            var count = 0;
            for (var i = 0; i < anchors.Length; i++)
            {
                if (anchors[i] != null)
                    count++;
            }

            // Knots are recreated only when the count changes. Otherwise the existing knots are
            // overwritten below.
            if (spline.Count != count)
            {
                spline.Clear();
                for (var i = 0; i < count; i++)
                {
                    spline.Add(new BezierKnot(float3.zero), TangentMode.Mirrored);
                }
            }

            spline.Closed = closed;
            m_LastClosed = closed;

            // Sized to every slot, so null slots stay zero matrices, as AnchorsMoved expects.
            m_LastPoses = new Matrix4x4[anchors.Length];

            var knotIndex = 0;
            for (var i = 0; i < anchors.Length; i++)
            {
                var anchor = anchors[i];
                if (anchor == null)
                    continue;

                m_LastPoses[i] = anchor.localToWorldMatrix;

                // For example, with tangentScale 0.33 and neighbours 3 m and 6 m away, the tangent
                // is 0.99 m.
                var tangent = tangentScale * NeighbourDistance(i);
                var position = (float3)worldToLocal.MultiplyPoint3x4(anchor.position);
                var rotation = (quaternion)(inverseRotation * anchor.rotation);

                // Knot tangents are in the knot's own frame, so with the anchor's rotation they
                // point along its forward axis, in mirrored pairs.
                var t = new float3(0.0f, 0.0f, tangent);
                // Out marks the tangent kept if the Mirrored mode has to reconcile the two.
                spline.SetKnot(knotIndex, new BezierKnot(position, -t, t, rotation), BezierTangent.Out);
                knotIndex++;
            }
        }

        // Settings the track rides at for the given curve: those of the
        // destination anchor, its end. No anchor->track mapping stored.
        public SegmentSettings GetCurveSettings(int curve)
        {
            if (anchors.Length == 0)
                return new SegmentSettings();

            // Curve c ends at anchor c + 1, and the modulo wraps a loop's closing curve to anchor
            // 0. This indexes anchor slots, including null ones.
            var anchor = anchors[(curve + 1) % anchors.Length];
            if (anchor != null && anchor.TryGetComponent<TrackPiece>(out var piece))
                return piece.segment;

            return new SegmentSettings();
        }

        float NeighbourDistance(int index)
        {
            // The nearest non-null anchors before and after this one.
            var previous = FindAnchor(index, -1);
            var next = FindAnchor(index, 1);

            var position = anchors[index].position;
            if (previous != null && next != null)
                return Mathf.Min(Vector3.Distance(position, previous.position), Vector3.Distance(position, next.position));
            
            if (next != null)
                return Vector3.Distance(position, next.position);
            
            if (previous != null)
                return Vector3.Distance(position, previous.position);
            
            // A lone anchor gets zero-length tangents.
            return 0.0f;
        }

        Transform FindAnchor(int index, int step)
        {
            // At most Length - 1 steps, so a wrapped search never returns the anchor itself.
            for (var i = 1; i < anchors.Length; i++)
            {
                var candidate = index + step * i;
                if (closed)
                    candidate = ((candidate % anchors.Length) + anchors.Length) % anchors.Length;
                else if (candidate < 0 || candidate >= anchors.Length)
                    return null;

                if (anchors[candidate] != null)
                    return anchors[candidate];
            }
            return null;
        }
    }
}
