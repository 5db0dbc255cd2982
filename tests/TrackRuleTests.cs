/*
 * Checks the rules beneath the player commands: when the builder may link, add or remove, how
 * chain lifts and brakes constrain arrow poses, how SegmentConstraints clamps angles and places a
 * free end on a fixed line, how TrackSplineConnector turns anchor transforms into spline knots,
 * and how MeshBuilder winds triangles and sizes submeshes. Most tests call the builder or static
 * helpers directly instead of pressing scene buttons. The connector tests reset the engine, build
 * bare anchors and call Rebuild themselves, and one steps frames to see a destroyed anchor
 * dropped.
 */
using System.Linq;
using BrameNix.CoasterCreator.Example;
using UnityEngine;
using UnityEngine.Splines;
using Xunit;

namespace BrameNix.CoasterCreator.Tests
{
    public class TrackRuleTests
    {
        /// <summary>
        /// Every position check here uses the same 1e-3 distance tolerance.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);

        /// <summary>
        /// Pitch in degrees from a unit forward vector, positive meaning up; a forward.y of 0.5
        /// gives 30 degrees.
        /// </summary>
        static float Pitch(Vector3 forward) => Mathf.Asin(forward.y) * Mathf.Rad2Deg;

        [Theory]
        [InlineData(0.9f, true)]
        [InlineData(1.1f, false)]
        public void LinkingNeedsTheLastArrowWithinLinkDistanceOfTheEntry(float share, bool links)
        {
            var builder = new CoasterScene().builder;
            builder.AddSegment();
            // Places the only arrow sideways from the station entry at 0.9 or 1.1 times
            // linkDistance, so the toggle links only in the first case.
            builder.anchors[0].position = builder.stationEntry.position + Vector3.right * (builder.linkDistance * share);

            builder.ToggleLink();

            Assert.Equal(links, builder.closed);
        }

        [Fact]
        public void AddAndRemoveAreRefusedWhileClosedAndRemoveNeedsAnArrow()
        {
            var builder = new CoasterScene().builder;
            // Removing with no arrows leaves the list empty rather than failing.
            builder.RemoveSegment();
            Assert.Empty(builder.anchors);

            builder.AddSegment();
            // At 0.1 from the entry the toggle closes the loop, and after that both add and remove
            // must leave the single arrow in place.
            builder.anchors[0].position = builder.stationEntry.position + Vector3.right * 0.1f;
            builder.ToggleLink();
            builder.AddSegment();
            Assert.Single(builder.anchors);
            builder.RemoveSegment();
            Assert.Single(builder.anchors);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AChainLiftStraightensItsStartAndGivesItBackWhenRemovedOrRetyped(bool retype)
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            var arrow = scene.Arrow(1);
            // Euler x = 30 points arrow 1 downward in Unity's frame, giving the later chain lift a
            // real change to make.
            scene.Grab(arrow, arrow.position, Quaternion.Euler(30f, 0f, 0f));
            // The rotation before the lift is saved so the test can check it is restored.
            var before = arrow.rotation;

            scene.TouchType("Chain lift");
            scene.Press(scene.addButton);
            // Once a chain lift follows arrow 1, its start pitch is pulled to the chain lift's
            // minPitch.
            Assert.Equal(SegmentTypes.Get(SegmentType.ChainLift).minPitch, Pitch(arrow.forward), 2);

            // Each branch ends the chain lift, either by retyping curve 2 to track or by removing
            // the last arrow, and each must restore the earlier rotation within 0.1 degree.
            if (retype)
            {
                scene.SelectCurve(2);
                scene.TouchType("Track");
            }
            else scene.Press(scene.removeButton);
            Assert.True(Quaternion.Angle(before, arrow.rotation) < 0.1f);
        }

        [Fact]
        public void ANewArrowAfterOnePointingDownStaysAtMinHeight()
        {
            var builder = new CoasterScene().builder;
            builder.AddSegment();
            // Euler x = 60 points the first arrow steeply down, so a step along its forward would
            // end below the floor.
            builder.anchors[0].rotation = Quaternion.Euler(60f, 0f, 0f);

            builder.AddSegment();

            // The next arrow's height is held at minHeight instead, to four decimals.
            Assert.Equal(builder.minHeight, builder.anchors[1].position.y, 4);
        }

        [Theory]
        [InlineData(-30f, 10f)]
        [InlineData(70f, 50f)]
        [InlineData(25f, 25f)]
        public void ClampAnglesKeepsTheHeadingClampsThePitchAndDropsTheRoll(float pitch, float expected)
        {
            // The pitch is negated because positive Euler x tilts down; the expected values (10
            // for -30, 50 for 70, 25 unchanged) put the chain lift's allowed pitch between 10 and
            // 50 degrees.
            var rotation = SegmentConstraints.ClampAngles(Quaternion.Euler(-pitch, 40f, 25f), SegmentTypes.Get(SegmentType.ChainLift));

            Vector3 forward = rotation * Vector3.forward;
            Assert.Equal(expected, Pitch(forward), 2);
            // Heading is read back with atan2(x, z) and must stay at the 40 degree yaw.
            Assert.Equal(40f, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 2);
            // A level right vector (zero y) shows the 25 degree roll was dropped.
            Assert.Equal(0f, (rotation * Vector3.right).y, 4);
        }

        /// <summary>
        /// As an end, a free pose 0.5 ahead stays at 0.5 and one 0.2 behind is moved forward to
        /// 0.099; as a start, 0.5 behind is kept.
        /// </summary>
        [Theory]
        [InlineData(true, 0.5f, 0.5f)]
        [InlineData(false, -0.5f, -0.5f)]
        [InlineData(true, -0.2f, 0.099f)]
        public void ConstrainToPutsTheFreeEndOnTheFixedLineNoShorterThanTheMinimum(bool freeIsEnd, float along, float expected)
        {
            var fixedPose = new Pose(new Vector3(1f, 0.5f, 2f), Quaternion.Euler(-20f, 30f, 0f));
            Vector3 line = fixedPose.rotation * Vector3.forward;
            // The free pose lies `along` units down the fixed line plus 0.3 to the side, with an
            // unrelated rotation, so the result must lose the sideways offset and take the fixed
            // rotation.
            var free = new Pose(fixedPose.position + line * along + fixedPose.rotation * Vector3.right * 0.3f, Quaternion.Euler(10f, 80f, 5f));

            var pose = SegmentConstraints.ConstrainTo(free, fixedPose, SegmentTypes.Get(SegmentType.Brakes), freeIsEnd, 0.33f);

            Near(fixedPose.position + line * expected, pose.position);
            Assert.True(Quaternion.Angle(fixedPose.rotation, pose.rotation) < 0.01f);
        }

        [Fact]
        public void ConstrainSlidesASectionsEndOnItsStartLineAndTurnsItsStartWithinTheRule()
        {
            var start = new Pose(Vector3.zero, Quaternion.Euler(0f, 30f, 0f));
            var held = new Pose(new Vector3(0.2f, 0.4f, 1f), Quaternion.Euler(-40f, 90f, 20f));

            // With no following section (null type and a default pose), a brakes end stays on the
            // start's forward line: start is at the origin, so a near-zero cross product of end
            // position and direction means collinear. It also takes the start's rotation.
            var end = SegmentConstraints.Constrain(held, SegmentTypes.Get(SegmentType.Brakes), start, null, default, 0.33f);
            Assert.True(Vector3.Cross(end.position, start.rotation * Vector3.forward).magnitude < 1e-4f);
            Assert.True(Quaternion.Angle(start.rotation, end.rotation) < 0.01f);

            var wheels = SegmentTypes.Get(SegmentType.FrictionWheels);
            // For plain track followed by friction wheels, the held position is kept but the pitch
            // is clamped to the wheels' maxPitch, which the assert shows is below the 40 degree
            // upward hold.
            var begin = SegmentConstraints.Constrain(held, SegmentTypes.Get(SegmentType.Track), start, wheels, new Pose(Vector3.one, Quaternion.identity), 0.33f);
            Near(held.position, begin.position);
            Assert.Equal(wheels.maxPitch, Pitch(begin.rotation * Vector3.forward), 2);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void GrabbingEitherEndOfBrakesKeepsTheSectionStraight(int number)
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            scene.TouchType("Brakes");
            scene.Press(scene.addButton);
            // Arrow 1 starts the brakes and arrow 2 ends them; the theory grabs one or the other.
            Transform first = scene.Arrow(1), second = scene.Arrow(2), held = scene.Arrow(number);
            var target = held.position + new Vector3(0.3f, 0.2f, 0.1f);
            // Grabbing the start moves it to the target, while grabbing the end leaves the start
            // where it was.
            var start = number == 1 ? target : first.position;

            scene.Grab(held, target, Quaternion.Euler(-20f, 35f, 10f));

            Near(start, first.position);
            // The section stays straight: both ends share a rotation, and the end lies on the
            // start's forward line (zero cross product) and ahead of it (positive dot).
            Assert.True(Quaternion.Angle(first.rotation, second.rotation) < 0.1f);
            Assert.True(Vector3.Cross(second.position - first.position, first.forward).magnitude < 1e-3f);
            Assert.True(Vector3.Dot(second.position - first.position, first.forward) > 0f);
        }

        /// <summary>
        /// Sets the closed flag, rebuilds and returns the spline, so one connector can be read open
        /// and then closed.
        /// </summary>
        static Spline Connect(TrackSplineConnector connector, bool closed)
        {
            connector.closed = closed;
            connector.Rebuild();
            return connector.GetComponent<SplineContainer>().Spline;
        }

        static TrackSplineConnector Connector(params Vector3[] points)
        {
            // Resets the engine so each connector test starts from an empty world; new anchors get
            // identity rotations at the given points.
            Engine.Reset();
            var connector = new GameObject("Track").AddComponent<TrackSplineConnector>();
            connector.anchors = points.Select(p => new GameObject("Anchor") { transform = { position = p } }.transform).ToArray();
            return connector;
        }

        [Fact]
        public void KnotTangentsRunAlongTheAnchorScaledByTheNearerNeighbour()
        {
            var connector = Connector(Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, 3f));
            var anchor = connector.anchors[1];
            // Rotating the middle anchor away from its neighbours' line shows the tangents follow
            // the anchor's forward.
            anchor.rotation = Quaternion.Euler(-10f, 30f, 0f);

            var knot = Connect(connector, false)[1];

            // Knot tangents are stored in the knot's local frame, so they are rotated by
            // knot.Rotation before comparing; the neighbours are 1 and 2 away, so the length is
            // tangentScale times 1.
            Near(anchor.forward * connector.tangentScale, (Quaternion)knot.Rotation * knot.TangentOut);
            Near(-anchor.forward * connector.tangentScale, (Quaternion)knot.Rotation * knot.TangentIn);
        }

        [Fact]
        public void TheClosedFlagClosesTheSplineThroughTheFirstAnchor()
        {
            // The last anchor is 0.5 from the first, so closing adds a short curve back to it.
            var connector = Connector(Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(0.5f, 0f, 0f));
            float open = Connect(connector, false).GetLength();

            var spline = Connect(connector, true);

            Assert.True(spline.Closed);
            // Once closed, the last knot's nearer neighbour is the first anchor at 0.5, against
            // about 1.118 to the middle one, so its tangent is tangentScale times 0.5.
            Assert.Equal(connector.tangentScale * 0.5f, ((Vector3)spline[2].TangentOut).magnitude, 4);
            // The closing curve adds more than the 0.5 straight gap to the length.
            Assert.True(spline.GetLength() > open + 0.5f);
        }

        [Fact]
        public void ADestroyedAnchorDropsItsKnotAtTheNextFrame()
        {
            var connector = Connector(Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(0f, 0f, 3f));
            // Steps a frame before destroying the anchor.
            Engine.Step(0.02f);
            Object.Destroy(connector.anchors[2].gameObject);

            // Destroy takes effect at the end of a frame, so the knot count is checked only after
            // two more steps.
            Engine.Step(0.02f);
            Engine.Step(0.02f);

            Assert.Equal(2, connector.GetComponent<SplineContainer>().Spline.Count);
        }

        [Fact]
        public void TrianglesFaceTheNormalGivenWhicheverOrderTheyComeIn()
        {
            var builder = new MeshBuilder();
            int a = builder.AddVertex(Vector3.zero, Vector3.up), b = builder.AddVertex(Vector3.right, Vector3.up), c = builder.AddVertex(Vector3.forward, Vector3.up);
            // The third triangle repeats the first order but asks for the opposite normal, so the
            // builder has to flip its winding.
            Vector3[] normals = { Vector3.up, Vector3.up, Vector3.down };
            builder.AddTriangle(a, b, c, normals[0]);
            builder.AddTriangle(a, c, b, normals[1]);
            builder.AddTriangle(a, b, c, normals[2]);
            var mesh = new Mesh();

            builder.WriteTo(mesh);

            int[] t = mesh.GetTriangles(0);
            Vector3[] v = mesh.vertices;
            for (int i = 0; i < 3; i++)
            {
                Vector3 p = v[t[3 * i]], q = v[t[3 * i + 1]], r = v[t[3 * i + 2]];
                // Each written triangle's cross product must point along its requested normal.
                Assert.True(Vector3.Dot(Vector3.Cross(q - p, r - p), normals[i]) > 0f);
            }
        }

        [Fact]
        public void SettingTheSubmeshMakesEverySlotUpToItAndClearDropsThem()
        {
            var builder = new MeshBuilder();
            var mesh = new Mesh();

            // Setting Submesh to 3 creates slots 0 through 3, so the mesh reports four submeshes
            // with no triangles in them.
            builder.Submesh = 3;
            builder.WriteTo(mesh);
            Assert.Equal(4, mesh.subMeshCount);

            // Clear drops the extra slots back to one submesh.
            builder.Clear();
            builder.WriteTo(mesh);
            Assert.Equal(1, mesh.subMeshCount);
        }
    }
}
