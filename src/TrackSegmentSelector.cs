/*
 * Builds an invisible box "sleeve" around each curve of this object's spline except curve 0, lets
 * the scene's near-far interactors hover them and pick a track piece with the activate button, and
 * shows the hovered and selected sleeves. Spline.Changed only marks the sleeves dirty. LateUpdate
 * then rebuilds them if needed, clears a selection whose piece was destroyed, shows the sleeves
 * only while the builder is editing, reads each interactor's target and press, and finally sets
 * each sleeve's renderer and material. Each sleeve's piece is looked up through
 * TrackSplineConnector's anchors, the same way that component finds a curve's settings.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// Order 150 runs this LateUpdate after components with the default order 0, such as
    /// TrackSplineConnector, so the sleeves are built from a spline already rebuilt this frame.
    /// </summary>
    [DefaultExecutionOrder(150)]
    [RequireComponent(typeof(SplineContainer), typeof(TrackSplineConnector))]
    public class TrackSegmentSelector : MonoBehaviour
    {
        [Tooltip("Selection is cleared and pointing is ignored while this builder isn't editing (during a test run).")]
        public TrackBuilder builder;

        [Tooltip("Sleeve width, in meters.")]
        public float sleeveWidth = 0.1f;

        [Tooltip("How far the sleeve reaches above the rails, in meters.")]
        public float sleeveTop = 0.016f;

        [Tooltip("How far the sleeve reaches below the rails, in meters.")]
        public float sleeveBottom = 0.064f;

        [Tooltip("Sleeve sections per meter.")]
        [Min(1.0f)]
        public float sectionsPerMeter = 16.0f;

        public Material hoverMaterial;
        public Material selectedMaterial;

        // The selected piece of track, or null. Fires only on a change.
        public event Action<TrackPiece> SelectionChanged;
        public TrackPiece Selected { get; private set; }

        SplineContainer m_Container;
        TrackSplineConnector m_Connector;

        /// <summary>
        /// Sleeve i covers spline curve i + 1. Each sleeve owns its own Mesh, which has to be
        /// destroyed separately from its GameObject.
        /// </summary>
        readonly List<TrackSegmentInteractable> m_Sleeves = new List<TrackSegmentInteractable>();
        /// <summary>
        /// Reused buffer for GetValidTargets, cleared before each interactor.
        /// </summary>
        readonly List<IXRInteractable> m_Targets = new List<IXRInteractable>();
        /// <summary>
        /// Rebuilt every frame: the sleeves that any active interactor's first valid target points
        /// at.
        /// </summary>
        readonly HashSet<TrackSegmentInteractable> m_Hovered = new HashSet<TrackSegmentInteractable>();

        // The scene's near-far interactors, searched again once a second.
        NearFarInteractor[] m_Interactors = new NearFarInteractor[0];
        /// <summary>
        /// Unscaled time, so the search still runs while timeScale is 0.
        /// </summary>
        float m_NextInteractorSearch;

        /// <summary>
        /// Starts true so the first LateUpdate builds the sleeves.
        /// </summary>
        bool m_Dirty = true;

        void Awake()
        {
            m_Container = GetComponent<SplineContainer>();
            m_Connector = GetComponent<TrackSplineConnector>();
        }

        void OnEnable()
        {
            Spline.Changed += OnSplineChanged;
            m_Dirty = true;
        }

        void OnDisable()
        {
            Spline.Changed -= OnSplineChanged;
        }

        void OnSplineChanged(Spline spline, int knotIndex, SplineModification modification)
        {
            // Spline.Changed is static and fires for every spline, so only this container's spline
            // marks the sleeves dirty.
            if (spline == m_Container.Spline)
                m_Dirty = true;
        }

        void LateUpdate()
        {
            if (m_Dirty)
                RebuildSleeves();

            // Unity's == reports a destroyed piece as null while the reference itself is not, and
            // the cast to object tells the two apart. Select(null) would compare equal here and
            // return without the event, so the selection is cleared directly.
            if ((object)Selected != null && Selected == null)
            {
                Selected = null;
                SelectionChanged?.Invoke(null);
            }
            
            // With no builder assigned, the selector always counts as editing.
            var editing = builder == null || builder.Editing;
            foreach (var sleeve in m_Sleeves)
            {
                if (sleeve.gameObject.activeSelf != editing)
                    sleeve.gameObject.SetActive(editing);
            }
            
            if (!editing)
            {
                // This only notifies listeners if something was selected.
                Select(null);
                return;
            }
            UpdatePointing();
            RefreshHighlights();
        }

        public void Select(TrackPiece piece)
        {
            if (piece == Selected)
                return;

            Selected = piece;
            SelectionChanged?.Invoke(piece);
        }

        void UpdatePointing()
        {
            // FindObjectsByType runs at most once a second, so a new interactor can be missed for
            // up to a second. A destroyed one is skipped by the null check below.
            if (Time.unscaledTime >= m_NextInteractorSearch)
            {
                m_Interactors = FindObjectsByType<NearFarInteractor>();
                m_NextInteractorSearch = Time.unscaledTime + 1.0f;
            }

            m_Hovered.Clear();

            foreach (var interactor in m_Interactors)
            {
                if (interactor == null || !interactor.isActiveAndEnabled)
                    continue;

                m_Targets.Clear();
                interactor.GetValidTargets(m_Targets);
                // Only the first valid target counts, so a sleeve behind another target is not
                // hovered.
                var target = m_Targets.Count > 0 ? m_Targets[0] : null;

                var sleeve = target as TrackSegmentInteractable;
                if (sleeve != null)
                    m_Hovered.Add(sleeve);

                // On a press, a sleeve toggles its piece, and pressing the selected piece again
                // deselects it. Pointing at nothing deselects. Pointing at some other interactable
                // leaves the selection alone. Interactors are handled in order, so two presses on
                // the same piece in one frame cancel out.
                if (interactor.activateInput != null && interactor.activateInput.ReadWasPerformedThisFrame())
                {
                    if (sleeve != null)
                        Select(sleeve.piece == Selected ? null : sleeve.piece);
                    else if (target == null)
                        Select(null);
                }
            }
        }

        void RefreshHighlights()
        {
            foreach (var sleeve in m_Sleeves)
            {
                // The null check keeps a sleeve with no piece from matching an empty selection.
                // Selected wins over hovered when choosing the material.
                var selected = sleeve.piece != null && sleeve.piece == Selected;
                var hovered = m_Hovered.Contains(sleeve);

                sleeve.meshRenderer.enabled = selected || hovered;

                var material = selected ? selectedMaterial : hoverMaterial;
                // Assigns only on a change.
                if (sleeve.meshRenderer.sharedMaterial != material)
                    sleeve.meshRenderer.sharedMaterial = material;
            }
        }

        void RebuildSleeves()
        {
            m_Dirty = false;

            var spline = m_Container.Spline;
            // An open spline with n knots has n - 1 curves and a closed one has n. Fewer than 2
            // knots gives none. For example, 5 open knots give 4 curves and 3 sleeves for curves 1
            // to 3. Closed, they give 5 curves and 4 sleeves, including the closing curve 4.
            var curveCount = spline.Count < 2
                ? 0
                : spline.Closed ? spline.Count : spline.Count - 1;
            var segmentCount = Mathf.Max(0, curveCount - 1);

            // Extra sleeves are removed from the end, and the remaining ones are reused in place.
            while (m_Sleeves.Count > segmentCount)
            {
                var last = m_Sleeves.Count - 1;
                // Destroying the object leaves its mesh asset behind, so the mesh goes too.
                Destroy(m_Sleeves[last].meshFilter.sharedMesh);
                Destroy(m_Sleeves[last].gameObject);
                m_Sleeves.RemoveAt(last);
            }

            while (m_Sleeves.Count < segmentCount)
            {
                // Named after the curve it will cover, which is its index + 1.
                m_Sleeves.Add(CreateSleeve(m_Sleeves.Count + 1));
            }
            
            // Curve 0 gets no sleeve; sleeve i covers curve i + 1, starting where
            // the curves before it end.
            var start = spline.Count < 2 ? 0.0f : spline.GetCurveLength(0);
            // start accumulates distance along the spline. With curve lengths 2, 3 and 4 m, sleeve
            // 0 spans 2 to 5 m and sleeve 1 spans 5 to 9 m.
            for (var i = 0; i < m_Sleeves.Count; i++)
            {
                var interactable = m_Sleeves[i];
                var curve = i + 1;
                var length = spline.GetCurveLength(curve);

                interactable.curve = curve;

                // The curve's piece is the one on its destination anchor (curve + 1),
                // the same one TrackSplineConnector.GetCurveSettings reads.
                var anchor = m_Connector.anchors[(curve + 1) % m_Connector.anchors.Length];
                interactable.piece = anchor != null ? anchor.GetComponent<TrackPiece>() : null;

                // Rewrites the sleeve's existing mesh in place.
                BuildSleeveMesh(spline, start, length, interactable.meshFilter.sharedMesh);

                // Clear then assign, so the collider picks up the changed mesh.
                interactable.meshCollider.sharedMesh = null;
                interactable.meshCollider.sharedMesh = interactable.meshFilter.sharedMesh;

                start += length;
            }
        }

        TrackSegmentInteractable CreateSleeve(int curve)
        {
            // Shares this object's layer, so layer-based filtering treats sleeves like the track.
            var go = new GameObject("Segment " + curve) { layer = gameObject.layer };
            go.transform.SetParent(transform, false);

            var mesh = new Mesh { name = "Segment Sleeve" };
            // Marked dynamic because every rebuild rewrites it.
            mesh.MarkDynamic();

            var meshFilter = go.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh;

            var meshRenderer = go.AddComponent<MeshRenderer>();
            // Stays hidden until RefreshHighlights finds the sleeve hovered or selected.
            meshRenderer.enabled = false;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;

            var meshCollider = go.AddComponent<MeshCollider>();

            var interactable = go.AddComponent<TrackSegmentInteractable>();
            interactable.meshFilter = meshFilter;
            interactable.meshRenderer = meshRenderer;
            interactable.meshCollider = meshCollider;

            return interactable;
        }

        /// <summary>
        /// Child GameObjects go with this object, but their meshes do not, so they are destroyed
        /// here.
        /// </summary>
        void OnDestroy()
        {
            foreach (var sleeve in m_Sleeves)
            {
                if (sleeve != null)
                    Destroy(sleeve.meshFilter.sharedMesh);
            }
        }

        void BuildSleeveMesh(Spline spline, float start, float length, Mesh mesh)
        {
            var builder = new MeshBuilder();
            // For example, 2.5 m at 16 per meter gives 40 columns and 41 cross-sections. The
            // minimum of 1 still gives a zero-length curve a box.
            var columns = Mathf.Max(1, Mathf.CeilToInt(length * sectionsPerMeter));
            var halfWidth = sleeveWidth * 0.5f;

            // The profile's corners, a closed loop: bottom left, bottom right, top right, top left
            var profile = new[]
            {
                new Vector2(-halfWidth, -sleeveBottom), new Vector2(halfWidth, -sleeveBottom),
                new Vector2(halfWidth, sleeveTop), new Vector2(-halfWidth, sleeveTop)
            };

            // positions[i, c] is corner c of the profile at cross-section i.
            var positions = new Vector3[columns + 1, 4];
            var lengthwise = new Vector3[columns + 1];

            for (var i = 0; i <= columns; i++)
            {
                // Converts the distance from the spline start to a normalized t, which Evaluate
                // takes.
                var t = SplineUtility.ConvertIndexUnit(spline, start + length * i / columns,
                    PathIndexUnit.Distance, PathIndexUnit.Normalized);
                SplineUtility.Evaluate(spline, t, out var position, out var tangent, out var up);

                // A near-zero tangent cannot be normalized, so forward stands in.
                var lengthAxis = math.lengthsq(tangent) > 1e-8f ? (Vector3)math.normalize(tangent) : Vector3.forward;

                // Across and up follow the spline's own twist
                var across = Vector3.Cross(up, lengthAxis).normalized;
                // If up is parallel to the tangent, the cross product is zero, so world up is used
                // instead.
                if (across.sqrMagnitude < 1e-8f)
                    across = Vector3.Cross(Vector3.up, lengthAxis).normalized;
                // Both inputs are perpendicular unit vectors, so this is already unit length.
                var vertical = Vector3.Cross(lengthAxis, across);

                lengthwise[i] = lengthAxis;

                for (var c = 0; c < 4; c++)
                {
                    positions[i, c] = (Vector3)position + across * profile[c].x + vertical * profile[c].y;
                }
            }

            // Each side faces away from its section's middle; the two ends face
            // along the tangent.
            for (var side = 0; side < 4; side++)
            {
                // Side c runs from corner c to corner c + 1, and side 3 wraps back to corner 0.
                var next = (side + 1) % 4;
                for (var i = 0; i < columns; i++)
                {
                    // The midpoint of diagonal corners 0 and 2 is the section's centre. The vector
                    // from it to the edge's midpoint gives the face normal, taken from the first
                    // section of each quad.
                    var middle = (positions[i, 0] + positions[i, 2]) * 0.5f;
                    var outward =
                        (positions[i, side] + positions[i, next]) * 0.5f
                        - middle;

                    builder.AddFlatQuad(
                        positions[i, side], positions[i, next],
                        positions[i + 1, next], positions[i + 1, side],
                        outward.normalized);
                }
            }

            // End caps: the start faces back along the first tangent, and the end faces along the
            // last.
            builder.AddFlatQuad(positions[0, 0], positions[0, 1], positions[0, 2], positions[0, 3], -lengthwise[0]);
            builder.AddFlatQuad(positions[columns, 0], positions[columns, 1], positions[columns, 2], positions[columns, 3], lengthwise[columns]);
            
            builder.WriteTo(mesh);
        }
    }
}
