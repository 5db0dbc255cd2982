/*
 * Turns a SplineContainer's spline into a renderable mesh: either a thick half-pipe trough, or a
 * B&M track of two round rails, a box spine and tie plates, plus decorative chain, brake, wheel
 * and motor rows for curves that a TrackSplineConnector on the same object marks. Spline edits,
 * inspector changes and MarkDirty set a dirty flag, and edit-mode spline edits also rebuild at
 * once; OnEnable and LateUpdate call Rebuild. Rebuild samples the spline into Frames at evenly
 * stepped normalized parameters and hands them to a style builder that sweeps cross-sections
 * through them. All geometry goes through one reused MeshBuilder, whose current submesh slot
 * selects the material, and is written into a single dynamic mesh this component creates and
 * destroys.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// Chosen through the style field; Rebuild's switch sends HalfPipe to BuildHalfPipe and BM to
    /// BuildBM, and any other value adds no geometry.
    /// </summary>
    public enum TrackStyle
    {
        /// <summary>A single smooth tube with a U-shaped cross-section (a half-pipe).</summary>
        HalfPipe,
        /// <summary>The standard B&M coaster: two round running rails on a boxy spine, with steel tie plates.</summary>
        BM
    }

    /// <summary>
    /// Builds the visible mesh for a track piece from its spline. The trough follows the spline
    /// (including roll), so banking and inversions both work.
    /// Attach it to the same GameObject as the <see cref="SplineContainer"/> it reads.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(100)]
    [RequireComponent(typeof(SplineContainer), typeof(MeshFilter), typeof(MeshRenderer))]
    public class TrackMeshBuilder : MonoBehaviour
    {
        /// <summary>
        /// Only the B&amp;M path reads the rail, spine and tie fields below and adds segment
        /// details; the half-pipe path uses radius, thickness, arcSegments and openSideDown.
        /// </summary>
        public TrackStyle style = TrackStyle.BM;

        /// <summary>
        /// Sets how finely Rebuild samples the whole spline, and every swept surface shares those
        /// rings; at the default 20, a 1.23 m spline gets ceil(24.6) + 1 = 26 rings.
        /// </summary>
        [Tooltip("Rings per meter along the spline.")]
        [Min(1)] public float segmentsPerMeter = 20;

        /// <summary>
        /// Read only by the half-pipe builder, where it flips the sign that sends the arc below or
        /// above the spline.
        /// </summary>
        [Tooltip("Flip the trough so the open side faces down (a dome).")]
        public bool openSideDown;

        /// <summary>
        /// The inner surface uses radius minus thickness, held to at least 0.001 m, so a thickness
        /// at or above the radius still leaves a thin wall.
        /// </summary>
        [Header("Half-pipe")]
        [Tooltip("Outer radius of the half-pipe, in meters.")]
        [Min(0.01f)] public float radius = 0.08f;
        /// <summary>
        /// With the defaults the inner surface sits at 0.08 - 0.015 = 0.065 m from the spline.
        /// </summary>
        [Tooltip("Wall thickness, in meters.")]
        [Min(0.001f)] public float thickness = 0.015f;
        /// <summary>
        /// Each ring gets arcSegments + 1 points, so both lips of the U have their own vertices.
        /// </summary>
        [Tooltip("Segments around the half circle.")]
        [Range(2, 32)] public int arcSegments = 12;

        /// <summary>
        /// Each rail sits half the gauge to either side of the spline at up = 0, so the spline runs
        /// midway between the rails.
        /// </summary>
        [Header("B&M")]
        [Tooltip("Distance between the centers of the two running rails, in meters.")]
        [Min(0.01f)] public float railGauge = 0.07f;
        /// <summary>
        /// Radius of each rail's round cross-section, a polygon with railSides corners whose facets
        /// the smooth normals soften.
        /// </summary>
        [Min(0.001f)] public float railRadius = 0.0055f;
        [Range(4, 24)] public int railSides = 10;
        /// <summary>
        /// Full width and height of the spine's box section; all decorative rows mount on its top
        /// face, SpineTop.
        /// </summary>
        [Min(0.005f)] public float spineWidth = 0.03f;
        [Min(0.005f)] public float spineHeight = 0.03f;
        /// <summary>
        /// Also moves every decorative row, since each rises from SpineTop.
        /// </summary>
        [Tooltip("How far the spine's center sits below the rails, in meters.")]
        [Min(0)] public float spineDrop = 0.04f;
        /// <summary>
        /// The real spacing is stretched so a whole number of ties fits the spline length.
        /// </summary>
        [Tooltip("Distance between tie plates along the track, in meters.")]
        [Min(0.01f)] public float tieSpacing = 0.05f;
        [Tooltip("Tie plate thickness along the track, in meters.")]
        [Min(0.001f)] public float tieThickness = 0.005f;
        /// <summary>
        /// Measured in the cross-section plane, perpendicular to the plate's run from rail to
        /// spine.
        /// </summary>
        [Tooltip("Tie plate width across its face, in meters.")]
        [Min(0.001f)] public float tieWidth = 0.008f;

        // Submeshes, indexed by segment type, so the chain lift, friction wheels, and brakes render
        // in their own materials.
        private const int k_TrackSlot = 0;
        /// <summary>
        /// Slots 1 to 4 take only decorative B&amp;M geometry; rails, spine, ties and the half-pipe
        /// go to slot 0.
        /// </summary>
        private const int k_ChainSlot = 1;
        private const int k_BrakeSlot = 2;
        private const int k_TireSlot = 3;
        private const int k_MotorSlot = 4;

        private SplineContainer m_Container;
        /// <summary>
        /// Fetched without a RequireComponent, so it may be null, and then no segment details are
        /// built.
        /// </summary>
        private TrackSplineConnector m_Connector;
        /// <summary>
        /// Created once and kept across disable and enable; DontSave keeps it out of saved scenes,
        /// so OnDestroy must free it.
        /// </summary>
        private Mesh m_Mesh;
        /// <summary>
        /// Starts true; set by OnValidate, MarkDirty and spline changes, and cleared at the top of
        /// Rebuild.
        /// </summary>
        private bool m_Dirty = true;
        /// <summary>
        /// Reused for every rebuild and cleared at its start, so whatever it holds is scratch state
        /// between rebuilds.
        /// </summary>
        private readonly MeshBuilder m_Builder = new MeshBuilder();

        private void OnEnable()
        {
            m_Container = GetComponent<SplineContainer>();
            m_Connector = GetComponent<TrackSplineConnector>();
            // The mesh survives a disable and enable cycle, so it is created only the first time;
            // MarkDynamic hints that it will be rewritten often.
            if (m_Mesh == null)
            {
                m_Mesh = new Mesh { name = "Track Mesh", hideFlags = HideFlags.DontSave };
                m_Mesh.MarkDynamic();
            }
            // Assigned on every enable so the filter shows this component's mesh even if something
            // replaced it meanwhile.
            GetComponent<MeshFilter>().sharedMesh = m_Mesh;

            // Spline.Changed is static and fires for every spline, hence the filter in
            // OnSplineChanged and the unsubscribe in OnDisable.
            Spline.Changed += OnSplineChanged;
            m_Dirty = true;
            // Builds at once so the mesh is current before the first LateUpdate.
            Rebuild();
        }

        private void OnDisable()
        {
            // Without this the static event would keep calling into a disabled or destroyed
            // component.
            Spline.Changed -= OnSplineChanged;
        }

        private void OnDestroy()
        {
            if (m_Mesh == null)
            {
                return;
            }
            // Destroy cannot be used outside play mode, so the editor path uses DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(m_Mesh);
            }
            else
            {
                DestroyImmediate(m_Mesh);
            }
        }

        private void OnValidate()
        {
            // Only flags the change; the rebuild runs later in LateUpdate rather than inside
            // OnValidate.
            m_Dirty = true;
        }

        private void OnSplineChanged(Spline spline, int knotIndex, SplineModification modification)
        {
            // Changes to other splines, or any that arrive before OnEnable has found the
            // container, are ignored.
            if (m_Container == null || spline != m_Container.Spline)
            {
                return;
            }
            m_Dirty = true;
            // In edit mode the mesh follows spline edits immediately; in play mode several changes
            // in one frame collapse into one LateUpdate rebuild.
            if (!Application.isPlaying)
            {
                Rebuild();
            }
        }

        private void LateUpdate()
        {
            // With ExecuteAlways this also runs in edit mode, which is how OnValidate and
            // MarkDirty requests get built there.
            if (m_Dirty)
            {
                Rebuild();
            }
        }

        /// <summary>Call after editing the spline directly (the editor tools rebuild as they go).</summary>
        public void MarkDirty() => m_Dirty = true;

        /// <summary>
        /// Samples the spline into frames, dispatches to the style's builder and writes the result
        /// into m_Mesh; when the container or mesh is missing it only clears the flag.
        /// </summary>
        public void Rebuild()
        {
            // Cleared first, so even the early returns below count as a rebuild and LateUpdate
            // does not retry every frame.
            m_Dirty = false;
            if (m_Container == null || m_Mesh == null)
            {
                return;
            }

            Spline spline = m_Container.Spline;
            m_Builder.Clear();
            // Both slots are selected before any geometry, first the highest, k_MotorSlot, then
            // the track slot, which the sweeps and ties below write into.
            m_Builder.Submesh = k_MotorSlot;
            m_Builder.Submesh = k_TrackSlot;
            // A spline with zero or one knot has no curve; the cleared builder is still written
            // out before returning.
            if (spline.Count < 2)
            {
                m_Builder.WriteTo(m_Mesh);
                return;
            }

            // At least 2 rings, so there is always one span to stitch; a zero-length spline gives
            // ceil(0) + 1 = 1, raised to 2.
            int rings = Mathf.Max(2, Mathf.CeilToInt(spline.GetLength() * segmentsPerMeter) + 1);
            Frame[] frames = new Frame[rings];
            // Carried from ring to ring so a vanishing tangent reuses the previous ring's
            // direction.
            var lastForward = Vector3.forward;
            for (int i = 0; i < rings; i++)
            {
                // t runs from exactly 0 at ring 0 to exactly 1 at the last ring, so the sweep
                // reaches both ends.
                frames[i] = EvaluateFrame(spline, i / (float)(rings - 1), ref lastForward);
            }

            switch (style)
            {
                case TrackStyle.HalfPipe:
                    BuildHalfPipe(frames, spline.Closed);
                    break;
                case TrackStyle.BM:
                    BuildBM(frames, spline);
                    break;
            }

            m_Builder.WriteTo(m_Mesh);
        }

        /// <summary>
        /// The trough's local frame at a spline parameter: +forward, and +right / +up across the
        /// track with the spline's roll applied. Forward holds its last value where the tangent
        /// vanishes, so the frame can't flip.
        /// </summary>
        private static Frame EvaluateFrame(Spline spline, float t, ref Vector3 lastForward)
        {
            SplineUtility.Evaluate(spline, t, out float3 position, out float3 tangent, out float3 normal);
            Vector3 forward = ((Vector3)tangent).sqrMagnitude > 1e-8f ? ((Vector3)tangent).normalized : lastForward;
            lastForward = forward;
            // right is normal x forward; if the normal is zero or parallel to forward the cross
            // product vanishes and world up is used instead.
            Vector3 right = Vector3.Cross(normal, forward).normalized;
            if (right.sqrMagnitude < 1e-8f)
            {
                right = Vector3.Cross(Vector3.up, forward).normalized;
            }
            // forward and right are unit and perpendicular, so up = forward x right is already
            // unit length and needs no normalize.
            return new Frame { position = position, forward = forward, right = right, up = Vector3.Cross(forward, right) };
        }

        /// <summary>
        /// Sweeps two round rails and a box spine through the shared frames, adds a pair of tie
        /// plates at evenly stretched distances, then the segment decorations, which pick their own
        /// submesh slots.
        /// </summary>
        private void BuildBM(Frame[] frames, Spline spline)
        {
            float halfGauge = railGauge * 0.5f;
            var round = new Vector2[railSides];
            // A railSides-gon of radius railRadius centred on the origin; Offset then copies it
            // out to each rail.
            for (int i = 0; i < railSides; i++)
            {
                float angle = 2 * Mathf.PI * i / railSides;
                round[i] = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * railRadius;
            }
            SweepConvex(frames, Offset(round, -halfGauge, 0), true, spline.Closed);
            SweepConvex(frames, Offset(round, halfGauge, 0), true, spline.Closed);

            float halfWidth = spineWidth * 0.5f;
            float halfHeight = spineHeight * 0.5f;
            // Listed counter-clockwise in the right/up plane, so the hard-edge normals in
            // SweepConvex point outward: the first edge runs along +right and gets a downward
            // normal.
            var spine = new[]
            {
                new Vector2(-halfWidth, -spineDrop - halfHeight), new Vector2(halfWidth, -spineDrop - halfHeight),
                new Vector2(halfWidth, -spineDrop + halfHeight), new Vector2(-halfWidth, -spineDrop + halfHeight)
            };
            // Not smooth: each side gets its own vertices and normal, giving square corners.
            SweepConvex(frames, spine, false, spline.Closed);

            float length = spline.GetLength();
            // Stretches the requested spacing to fit: 1.02 m at 0.05 m gives floor(20.4) = 20
            // ties, 0.051 m apart, and a spline shorter than one spacing still gets one.
            int tieCount = Mathf.Max(1, Mathf.FloorToInt(length / tieSpacing));
            float spacing = length / tieCount;
            var lastForward = frames[0].forward;
            for (int i = 0; i < tieCount; i++)
            {
                // A closed loop starts at distance 0, where distance length would land on the same
                // spot, so the seam gets one tie; an open piece shifts by half a step so its end
                // ties sit spacing/2 in from each end.
                float distance = spline.Closed ? i * spacing : (i + 0.5f) * spacing;
                float t = SplineUtility.ConvertIndexUnit(spline, distance, PathIndexUnit.Distance, PathIndexUnit.Normalized);
                // Ties are evaluated from the spline at their own distances rather than taken from
                // the ring frames, so they don't snap to ring positions.
                Frame frame = EvaluateFrame(spline, t, ref lastForward);
                for (int side = -1; side <= 1; side += 2)
                {
                    var rail = new Vector2(side * halfGauge, 0);
                    // A point just inside the spine's top corners: with the defaults the left
                    // plate runs from the rail at (-0.035, 0) to (-0.012, -0.0265), just under the
                    // spine top at -0.025.
                    var onSpine = new Vector2(side * halfWidth * 0.8f, -spineDrop + halfHeight * 0.9f);
                    AddTiePlate(frame, rail, onSpine);
                }
            }

            // Runs last and leaves the track slot selected again.
            BuildSegmentDetails(spline);
        }

        // --- Lift and brake details ---------------------------------------------------------
        //
        // These are decorative: the chain, the motors and friction wheels on the spine, and the
        // brake fins. Every spacing snaps to fit the piece a whole number of times, so two
        // back-to-back lifts look like one long one instead of meeting out of step.

        private const float k_ChainPitch = 0.02f;
        /// <summary>
        /// Independent of k_ChainPitch, so the small blocks form their own denser row on top of the
        /// chain plates.
        /// </summary>
        private const float k_ChainBlockPitch = 0.007f;
        private const float k_WheelPitch = 0.022f;
        private const float k_MotorPitch = 0.03f;

        /// <summary>The top of the spine: the decorative rows' mounting face.</summary>
        private float SpineTop => -spineDrop + spineHeight * 0.5f;

        /// <summary>
        /// Walks the spline curve by curve, keeping each curve's starting distance, and lets the
        /// matching decoration builder fill [start, start + length]; curve types without a case add
        /// nothing.
        /// </summary>
        private void BuildSegmentDetails(Spline spline)
        {
            if (m_Connector == null)
            {
                return;
            }

            // A closed spline has a curve from the last knot back to the first, so it has as many
            // curves as knots; an open one has one fewer.
            int curveCount = spline.Closed ? spline.Count : spline.Count - 1;
            float start = 0;
            for (int i = 0; i < curveCount; i++)
            {
                float length = spline.GetCurveLength(i);
                switch (m_Connector.GetCurveSettings(i).type)
                {
                    case SegmentType.ChainLift:
                        BuildChain(spline, start, length);
                        break;
                    case SegmentType.Brakes:
                        BuildBrakes(spline, start, length);
                        break;
                    case SegmentType.FrictionWheels:
                        BuildTires(spline, start, length);
                        break;
                    case SegmentType.Launch:
                        BuildMotors(spline, start, length);
                        break;
                }
                // Distances accumulate in curve order, matching the whole-spline distances
                // PlaceAlong converts to parameters.
                start += length;
            }
            // The decoration builders switch submesh without restoring it, so the track slot is
            // reselected here.
            m_Builder.Submesh = k_TrackSlot;
        }

        /// <summary>Visits each frame of a run of <paramref name="length"/> starting at distance <paramref name="start"/>.</summary>
        private void PlaceAlong(Spline spline, float start, float length, float spacing, System.Action<Frame> place)
        {
            // Snaps the pitch so a whole number fits: a 0.505 m lift at the 0.02 m chain pitch
            // rounds 25.25 to 25 items, 0.0202 m apart, each centred in its step.
            int count = Mathf.Max(1, Mathf.RoundToInt(length / spacing));
            float step = length / count;
            // Reset per run; it only matters where the tangent vanishes.
            var lastForward = Vector3.forward;
            for (int i = 0; i < count; i++)
            {
                // Distances are measured along the whole spline, hence start plus the offset
                // within the run.
                float t = SplineUtility.ConvertIndexUnit(spline, start + (i + 0.5f) * step, PathIndexUnit.Distance, PathIndexUnit.Normalized);
                place(EvaluateFrame(spline, t, ref lastForward));
            }
        }

        private void BuildChain(Spline spline, float start, float length)
        {
            // Two rows in the chain slot: wide plates resting on the spine top, and narrower
            // blocks above them.
            m_Builder.Submesh = k_ChainSlot;
            float top = SpineTop;
            // A plate half-length of 0.0101 against the 0.02 pitch makes neighbours overlap by
            // 0.0002 m when the snapped step equals the pitch; larger steps leave a small gap.
            PlaceAlong(spline, start, length, k_ChainPitch, frame => AddBox(frame, new Vector3(0, top + 0.0015f, 0), new Vector3(0.006f, 0.0015f, 0.0101f)));
            // Blocks span top + 0.0026 to top + 0.005, starting 0.0004 below the plates' tops at
            // top + 0.003.
            PlaceAlong(spline, start, length, k_ChainBlockPitch, frame => AddBox(frame, new Vector3(0, top + 0.0038f, 0), new Vector3(0.0018f, 0.0012f, 0.0025f)));
        }

        private void BuildBrakes(Spline spline, float start, float length)
        {
            m_Builder.Submesh = k_BrakeSlot;
            float top = SpineTop;
            // Fins every 0.09 m before snapping; the shoe spans top to top + 0.003, and each pad
            // spans top + 0.003 to top + 0.012, standing on the shoe.
            PlaceAlong(spline, start, length, 0.09f, frame =>
            {
                // A shoe across the spine, and a pad on each side above it.
                AddBox(frame, new Vector3(0, top + 0.0015f, 0), new Vector3(0.006f, 0.0015f, 0.035f));
                for (int side = -1; side <= 1; side += 2)
                {
                    AddBox(frame, new Vector3(side * 0.003f, top + 0.0075f, 0), new Vector3(0.001f, 0.0045f, 0.033f));
                }
            });
        }

        private void BuildTires(Spline spline, float start, float length)
        {
            m_Builder.Submesh = k_TireSlot;
            float top = SpineTop;
            // The wheel's centre is one radius above the spine top, so its lowest point touches
            // it; the base block spans top to top + 0.002.
            PlaceAlong(spline, start, length, k_WheelPitch, frame =>
            {
                AddWheel(frame, new Vector2(0, top + 0.0075f), 0.0075f, 0.003f);
                AddBox(frame, new Vector3(0, top + 0.001f, 0), new Vector3(0.006f, 0.001f, 0.006f));
            });
        }

        private void BuildMotors(Spline spline, float start, float length)
        {
            m_Builder.Submesh = k_MotorSlot;
            float top = SpineTop;
            // A pair of boxes 0.0035 m each side of centre, rising from the spine top to top +
            // 0.013.
            PlaceAlong(spline, start, length, k_MotorPitch, frame =>
            {
                for (int side = -1; side <= 1; side += 2)
                {
                    AddBox(frame, new Vector3(side * 0.0035f, top + 0.0065f, 0), new Vector3(0.0012f, 0.0065f, 0.014f));
                }
            });
        }

        /// <summary>A flat-shaded brick at an offset from the spline, in the frame's local axes.</summary>
        private void AddBox(Frame frame, Vector3 center, Vector3 half)
        {
            // center.x and center.y go through the frame's right and up; center.z runs along
            // forward.
            Vector3 c = frame.Offset(center.x, center.y) + frame.forward * center.z;
            Vector3 x = frame.right * half.x, y = frame.up * half.y, z = frame.forward * half.z;
            // Each face is its own flat quad with an outward normal, in the order +right, -right,
            // +up, -up, +forward, -forward.
            m_Builder.AddFlatQuad(c + x - y - z, c + x + y - z, c + x + y + z, c + x - y + z, frame.right);
            m_Builder.AddFlatQuad(c - x - y - z, c - x + y - z, c - x + y + z, c - x - y + z, -frame.right);
            m_Builder.AddFlatQuad(c - x + y - z, c + x + y - z, c + x + y + z, c - x + y + z, frame.up);
            m_Builder.AddFlatQuad(c - x - y - z, c + x - y - z, c + x - y + z, c - x - y + z, -frame.up);
            m_Builder.AddFlatQuad(c - x - y + z, c + x - y + z, c + x + y + z, c - x + y + z, frame.forward);
            m_Builder.AddFlatQuad(c - x - y - z, c + x - y - z, c + x + y - z, c - x + y - z, -frame.forward);
        }

        /// <summary>A wheel rolling across the track: faceted around its perimeter, flat each side.</summary>
        private void AddWheel(Frame frame, Vector2 center, float wheelRadius, float halfWidth)
        {
            // The axle lies along frame.right, so the wheel turns in the up/forward plane as it
            // would rolling along the track.
            const int sides = 10;
            Vector3 c = frame.Offset(center.x, center.y);
            int ring = -1;
            for (int i = 0; i < sides; i++)
            {
                float angle = 2 * Mathf.PI * i / sides;
                Vector3 radial = frame.up * Mathf.Cos(angle) + frame.forward * Mathf.Sin(angle);
                // Vertices go in inner/outer pairs, and the index arithmetic below needs AddVertex
                // to hand out consecutive indices: pair i sits at ring + 2i and ring + 2i + 1.
                int inner = m_Builder.AddVertex(c + radial * wheelRadius - frame.right * halfWidth, radial);
                m_Builder.AddVertex(c + radial * wheelRadius + frame.right * halfWidth, radial);
                if (ring < 0)
                {
                    ring = inner;
                }
            }
            for (int i = 0; i < sides; i++)
            {
                // The modulo wraps the last pair back to the first, closing the tread; the normal
                // hint sums the two radial normals.
                int a = ring + i * 2, b = ring + ((i + 1) % sides) * 2;
                m_Builder.AddQuad(a, b, b + 1, a + 1, m_Builder.GetNormal(a) + m_Builder.GetNormal(b));
            }
            // Each side gets its own rim vertices with the side's normal, so it reads as a flat face.
            for (int side = -1; side <= 1; side += 2)
            {
                Vector3 along = frame.right * side;
                int middle = m_Builder.AddVertex(c + along * halfWidth, along);
                int first = -1, previous = -1;
                for (int i = 0; i < sides; i++)
                {
                    float angle = 2 * Mathf.PI * i / sides;
                    Vector3 radial = frame.up * Mathf.Cos(angle) + frame.forward * Mathf.Sin(angle);
                    int rim = m_Builder.AddVertex(c + radial * wheelRadius + along * halfWidth, along);
                    if (previous >= 0)
                    {
                        m_Builder.AddTriangle(middle, previous, rim, along);
                    }
                    else
                    {
                        first = rim;
                    }
                    previous = rim;
                }
                // Closes the fan from the last rim vertex back to the first.
                m_Builder.AddTriangle(middle, previous, first, along);
            }
        }

        /// <summary>
        /// Returns a translated copy, leaving the shared round section untouched for the second
        /// rail.
        /// </summary>
        private static Vector2[] Offset(Vector2[] points, float x, float y)
        {
            var result = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                result[i] = points[i] + new Vector2(x, y);
            }
            return result;
        }

        /// <summary>
        /// Extrudes a cross-section (in the frames' right/up plane) along every frame.
        /// <paramref name="smooth"/> gives the tube's continuous normals; otherwise the section's
        /// edges are hard, faceted corners.
        /// </summary>
        private void SweepConvex(Frame[] frames, Vector2[] section, bool smooth, bool closed)
        {
            // The section centre is the plain average of its points; for a rail polygon that is
            // the rail's own centre.
            int points = section.Length;
            Vector2 center = Vector2.zero;
            foreach (Vector2 point in section)
            {
                center += point;
            }
            center /= points;

            if (smooth)
            {
                int first = -1;
                foreach (Frame frame in frames)
                {
                    for (int i = 0; i < points; i++)
                    {
                        // Radial normal from the section centre: exact for a circle, only
                        // approximate for other shapes.
                        Vector2 n = (section[i] - center).normalized;
                        int vertex = m_Builder.AddVertex(frame.Offset(section[i].x, section[i].y), frame.right * n.x + frame.up * n.y);
                        if (first < 0)
                        {
                            first = vertex;
                        }
                    }
                }
                for (int r = 0; r < frames.Length - 1; r++)
                {
                    for (int i = 0; i < points; i++)
                    {
                        int next = (i + 1) % points;
                        // Frame r's copy of point i is at first + r*points + i; the quad joins
                        // points i and next on ring r to the same pair on ring r + 1.
                        int v00 = first + r * points + i, v01 = first + r * points + next;
                        int v10 = first + (r + 1) * points + next, v11 = first + (r + 1) * points + i;
                        m_Builder.AddQuad(v00, v01, v10, v11, m_Builder.GetNormal(v00) + m_Builder.GetNormal(v10));
                    }
                }
            }
            else
            {
                // Hard edges: each edge gets its own strip with two vertices per frame, so corners
                // don't share normals.
                for (int i = 0; i < points; i++)
                {
                    Vector2 a = section[i], b = section[(i + 1) % points];
                    var edge = b - a;
                    // (edge.y, -edge.x) turns the edge clockwise, which points outward only for
                    // counter-clockwise sections.
                    Vector2 outward = new Vector2(edge.y, -edge.x).normalized;
                    int first = -1;
                    foreach (Frame frame in frames)
                    {
                        Vector3 normal = frame.right * outward.x + frame.up * outward.y;
                        int v = m_Builder.AddVertex(frame.Offset(a.x, a.y), normal);
                        m_Builder.AddVertex(frame.Offset(b.x, b.y), normal);
                        if (first < 0)
                        {
                            first = v;
                        }
                    }
                    for (int r = 0; r < frames.Length - 1; r++)
                    {
                        // Strip vertices alternate a, b per frame, so frame r's pair is v, v + 1
                        // and the next frame's is v + 2, v + 3.
                        int v = first + r * 2;
                        m_Builder.AddQuad(v, v + 1, v + 3, v + 2, m_Builder.GetNormal(v) + m_Builder.GetNormal(v + 2));
                    }
                }
            }

            // Open pieces get flat end caps facing back at the start and forward at the end;
            // closed loops are left uncapped.
            if (!closed)
            {
                AddSectionCap(frames[0], section, center, -frames[0].forward);
                Frame last = frames[frames.Length - 1];
                AddSectionCap(last, section, center, last.forward);
            }
        }

        /// <summary>
        /// A triangle fan from the section centre, which covers a convex section; every vertex
        /// shares the cap normal.
        /// </summary>
        private void AddSectionCap(Frame frame, Vector2[] section, Vector2 center, Vector3 normal)
        {
            int middle = m_Builder.AddVertex(frame.Offset(center.x, center.y), normal);
            int first = -1, previous = -1;
            foreach (Vector2 point in section)
            {
                int vertex = m_Builder.AddVertex(frame.Offset(point.x, point.y), normal);
                if (previous >= 0)
                {
                    m_Builder.AddTriangle(middle, previous, vertex, normal);
                }
                else
                {
                    first = vertex;
                }
                previous = vertex;
            }
            // Closes the fan from the last point back to the first.
            m_Builder.AddTriangle(middle, previous, first, normal);
        }

        /// <summary>A flat plate lying across the track between two local-frame points.</summary>
        private void AddTiePlate(Frame frame, Vector2 a, Vector2 b)
        {
            // ab runs along the plate from rail to spine; across is perpendicular to it in the
            // cross-section plane and half the plate width long.
            Vector2 ab = (b - a).normalized;
            Vector2 across = new Vector2(-ab.y, ab.x) * (tieWidth * 0.5f);
            Vector3 thickness = frame.forward * (tieThickness * 0.5f);
            Vector3 a0 = frame.Offset(a.x - across.x, a.y - across.y);
            Vector3 a1 = frame.Offset(a.x + across.x, a.y + across.y);
            Vector3 b0 = frame.Offset(b.x - across.x, b.y - across.y);
            Vector3 b1 = frame.Offset(b.x + across.x, b.y + across.y);
            // normal faces the +across side and end faces from a toward b; the six quads are the
            // two broad faces along forward and back, the long sides and the two ends.
            Vector3 normal = (frame.right * across.x + frame.up * across.y).normalized;
            Vector3 end = (frame.right * ab.x + frame.up * ab.y).normalized;

            m_Builder.AddFlatQuad(a0 + thickness, a1 + thickness, b1 + thickness, b0 + thickness, frame.forward);
            m_Builder.AddFlatQuad(a0 - thickness, a1 - thickness, b1 - thickness, b0 - thickness, -frame.forward);
            m_Builder.AddFlatQuad(a1 - thickness, a1 + thickness, b1 + thickness, b1 - thickness, normal);
            m_Builder.AddFlatQuad(a0 - thickness, a0 + thickness, b0 + thickness, b0 - thickness, -normal);
            m_Builder.AddFlatQuad(b0 - thickness, b0 + thickness, b1 + thickness, b1 - thickness, end);
            m_Builder.AddFlatQuad(a0 - thickness, a0 + thickness, a1 + thickness, a1 - thickness, -end);
        }

        /// <summary>
        /// Builds a thick half tube: outer and inner arc surfaces from shared directions, flat rims
        /// along both lips, and half-annulus caps on open pieces.
        /// </summary>
        private void BuildHalfPipe(Frame[] frames, bool closed)
        {
            int rings = frames.Length;
            int arcPoints = arcSegments + 1;
            // Angle 0 points along the frame's right and pi along its left; the arc bulges
            // downward, or upward when the open side faces down.
            float innerRadius = Mathf.Max(0.001f, radius - thickness);
            // -1 puts the arc's middle below the spline, open side up; +1 mirrors it above.
            float bottom = openSideDown ? 1 : -1;

            var directions = new Vector3[rings * arcPoints];
            for (int ring = 0; ring < rings; ring++)
            {
                for (int i = 0; i < arcPoints; i++)
                {
                    // Angle runs from 0 to pi inclusive; with 12 segments, point 6 is at pi/2,
                    // pointing straight along bottom times up.
                    float angle = Mathf.PI * i / arcSegments;
                    directions[ring * arcPoints + i] = frames[ring].right * Mathf.Cos(angle) + frames[ring].up * (bottom * Mathf.Sin(angle));
                }
            }

            // Outer normals point away from the spline; inner ones are negated, pointing into the
            // trough.
            int outer = AddSurface(frames, directions, arcPoints, radius, 1);
            int inner = AddSurface(frames, directions, arcPoints, innerRadius, -1);
            StitchSurface(outer, rings, arcPoints, directions, 1);
            StitchSurface(inner, rings, arcPoints, directions, -1);

            // Flat rims joining the outer and inner surfaces along both edges of the U.
            for (int ring = 0; ring < rings - 1; ring++)
            {
                // Rims face the open side, up when the trough opens up; averaging two rings' ups
                // follows any roll between them.
                Vector3 normal = (frames[ring].up + frames[ring + 1].up) * -bottom;
                for (int end = 0; end < 2; end++)
                {
                    // Point 0 and point arcSegments are the two lips of the U.
                    int i = end == 0 ? 0 : arcSegments;
                    Vector3 aDir = directions[ring * arcPoints + i];
                    Vector3 bDir = directions[(ring + 1) * arcPoints + i];
                    m_Builder.AddFlatQuad(
                        frames[ring].position + aDir * radius, frames[ring + 1].position + bDir * radius,
                        frames[ring + 1].position + bDir * innerRadius, frames[ring].position + aDir * innerRadius, normal.normalized);
                }
            }

            // The ends of the U: half annuli closing the ends of an open piece.
            if (!closed)
            {
                AddHalfPipeCap(frames[0].position, directions, 0, arcPoints, innerRadius, -frames[0].forward);
                AddHalfPipeCap(frames[rings - 1].position, directions, (rings - 1) * arcPoints, arcPoints, innerRadius, frames[rings - 1].forward);
            }
        }

        /// <summary>
        /// Adds rings * arcPoints vertices laid out ring by ring and returns the first index, which
        /// StitchSurface needs to address them.
        /// </summary>
        private int AddSurface(Frame[] frames, Vector3[] directions, int arcPoints, float surfaceRadius, float normalSign)
        {
            int first = -1;
            for (int ring = 0; ring < frames.Length; ring++)
            {
                for (int i = 0; i < arcPoints; i++)
                {
                    Vector3 dir = directions[ring * arcPoints + i];
                    int vertex = m_Builder.AddVertex(frames[ring].position + dir * surfaceRadius, dir * normalSign);
                    if (first < 0)
                    {
                        first = vertex;
                    }
                }
            }
            return first;
        }

        /// <summary>
        /// Joins each arc point to the next and to the same points on the next ring; there is no
        /// wrap-around quad because the arc is open.
        /// </summary>
        private void StitchSurface(int start, int rings, int arcPoints, Vector3[] directions, float normalSign)
        {
            for (int ring = 0; ring < rings - 1; ring++)
            {
                for (int i = 0; i < arcPoints - 1; i++)
                {
                    int a = start + ring * arcPoints + i;
                    int b = a + 1;
                    int c = a + arcPoints + 1;
                    int d = a + arcPoints;
                    // The normal hint is the sum of the edge's two directions, negated for the
                    // inner surface.
                    Vector3 mid = (directions[ring * arcPoints + i] + directions[ring * arcPoints + i + 1]) * normalSign;
                    m_Builder.AddQuad(a, b, c, d, mid);
                }
            }
        }

        /// <summary>
        /// offset selects which ring's directions to use; each step along the arc gives one quad
        /// between the outer and inner radius.
        /// </summary>
        private void AddHalfPipeCap(Vector3 center, Vector3[] directions, int offset, int arcPoints, float innerRadius, Vector3 normal)
        {
            for (int i = 0; i < arcPoints - 1; i++)
            {
                Vector3 outerA = directions[offset + i], outerB = directions[offset + i + 1];
                m_Builder.AddFlatQuad(
                    center + outerA * radius, center + outerB * radius,
                    center + outerB * innerRadius, center + outerA * innerRadius, normal);
            }
        }

        /// <summary>A full basis along the spline, in the mesh object's local space.</summary>
        private struct Frame
        {
            public Vector3 position, forward, right, up;

            /// <summary>
            /// Maps cross-section coordinates, x along right and y along up, to a point in the
            /// mesh's local space.
            /// </summary>
            public Vector3 Offset(float x, float y) => position + right * x + up * y;
        }
    }
}
