/*
 * Drives each player-facing job of the coaster editor end to end on a fresh CoasterScene: it
 * presses buttons, touches palette types, pulls the trigger on sleeves, drags sliders and grabs
 * arrows. It then checks the builder's anchors, the spline, the generated mesh, the panel texts
 * and the train. Each test builds its own scene, so no state carries between tests. Within a test
 * the calls must run in order, because selecting, retyping or sliding acts on pieces that earlier
 * adds created.
 */
using BrameNix.CoasterCreator.Example;
using UnityEngine;
using Xunit;

namespace BrameNix.CoasterCreator.Tests
{
    /// <summary>One test per job on DESIGN.md's list, driven the way the player's commands drive it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Compares positions within 1e-3 rather than exactly, since they come out of rotations and
        /// spline math with float rounding; on failure the message shows both vectors.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);

        /// <summary>
        /// Reads the TextMeshPro text under the panel's Content child at the given path, such as
        /// "Speed/Value"; when no child sits at that path the null-conditional yields null, so the
        /// equality check fails instead of throwing.
        /// </summary>
        static string Text(Component panel, string path) =>
            panel.transform.Find("Content/" + path)?.GetComponent<TMPro.TextMeshPro>().text;

        [Fact]
        public void AddLaysAnArrowAheadOfTheLastPiece()
        {
            var scene = new CoasterScene();
            Assert.True(scene.Press(scene.addButton));

            // Assert.Single checks there is exactly one anchor and returns it.
            var arrow = Assert.Single(scene.builder.anchors);
            var exit = scene.builder.stationExit;
            // The new arrow sits one segmentLength along the station exit's forward axis; with the
            // exit at the origin facing +z, it would land at (0, 0, segmentLength).
            Near(exit.position + exit.forward * scene.builder.segmentLength, arrow.position);
            Assert.Equal(SegmentType.Track, arrow.GetComponent<TrackPiece>().segment.type);
            Assert.Equal(3, scene.track.Spline.Count);
            // A non-empty mesh shows that adding also rebuilt the track geometry, not only the
            // spline.
            Assert.True(scene.meshBuilder.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
        }

        [Fact]
        public void RemoveTakesTheLastArrowAway()
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            scene.Press(scene.addButton);
            // The last arrow is kept before removal so the test can check afterwards that its
            // object was destroyed.
            var last = scene.Arrow(2);

            Assert.True(scene.Press(scene.removeButton));

            Assert.Single(scene.builder.anchors);
            // Uses == rather than Assert.Null because a destroyed Unity object compares equal to
            // null through UnityEngine.Object's overloaded operator while the C# reference is
            // still set.
            Assert.True(last == null);
            // The knot count falls back to the value seen after a single add, so the removed
            // arrow's knot went with it.
            Assert.Equal(3, scene.track.Spline.Count);
        }

        [Fact]
        public void LinkClosesTheLoopAndOpensItAgain()
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            // Before the grab the link button is hidden; the grab puts arrow 1 close to the
            // station so the press below can succeed.
            Assert.False(scene.linkButton.gameObject.activeSelf);
            scene.Grab(scene.Arrow(1), new Vector3(0.3f, 0.3f, -0.6f), Quaternion.Euler(0f, 300f, 0f));

            Assert.True(scene.Press(scene.linkButton));
            Assert.True(scene.builder.closed);
            Assert.True(scene.track.Spline.Closed);

            // A second press on the same button unlinks, so the button toggles between the two
            // states.
            Assert.True(scene.Press(scene.linkButton));
            Assert.False(scene.track.Spline.Closed);
        }

        [Fact]
        public void TouchingATypeSetsTheNextPiece()
        {
            var scene = new CoasterScene();
            // With nothing selected, touching a type only sets the template for the next added
            // piece, and the palette title reflects that.
            Assert.True(scene.TouchType("Brakes"));

            Assert.Equal(SegmentSettings.Default(SegmentType.Brakes), scene.builder.nextSegment);
            Assert.Equal("Next piece: Brakes", Text(scene.palette, "Title"));
            // The touched type's button face takes the accent material, marking it as the current
            // choice.
            Assert.Same(scene.palette.accentMaterial,
                scene.palette.transform.Find("Content/Brakes/Face").GetComponent<Renderer>().sharedMaterial);
        }

        [Fact]
        public void PullingTheTriggerOnASleeveSelectsItsPiece()
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            // Curve 1, the sleeve named "Segment 1" and Arrow(1) all belong to the first added
            // piece, as the asserts below confirm.
            var sleeve = scene.selector.transform.Find("Segment 1").GetComponent<MeshRenderer>();

            Assert.True(scene.SelectCurve(1));
            Assert.Same(scene.Arrow(1).GetComponent<TrackPiece>(), scene.selector.Selected);
            Assert.True(sleeve.enabled);
            Assert.Same(scene.selectedMaterial, sleeve.sharedMaterial);

            // Triggering the same sleeve again deselects it.
            scene.SelectCurve(1);
            Assert.Null(scene.selector.Selected);
        }

        [Fact]
        public void TouchingATypeRetypesTheSelectedPieceAndBendsItsStart()
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            scene.Press(scene.addButton);
            // Arrow 1 is the start of curve 2, so retyping that curve can change this arrow's
            // facing.
            var start = scene.Arrow(1);
            scene.SelectCurve(2);

            scene.TouchType("Chain lift");

            Assert.Equal(SegmentSettings.Default(SegmentType.ChainLift), scene.selector.Selected.segment);
            Assert.Equal("Selected: Chain lift", Text(scene.palette, "Title"));
            // A forward.y above 0.1 means the start is tilted up by at least about 5.7 degrees
            // (asin 0.1).
            Assert.True(start.forward.y > 0.1f);

            scene.TouchType("Track");
            // Retyping back to plain track returns the start to straight ahead, so the tilt is not
            // left behind.
            Near(Vector3.forward, start.forward);
        }

        [Fact]
        public void DraggingASliderTunesTheSelectedPiece()
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            scene.SelectCurve(1);
            scene.TouchType("Brakes");

            Assert.True(scene.Slide("Speed", 6f));

            // A precision of 1 compares the speed to one decimal place.
            Assert.Equal(6f, scene.selector.Selected.segment.speed, 1);
            Assert.Equal("6.0 m/s", Text(scene.settingsPanel, "Speed/Value"));
            // The settings panel's title names the selected piece's type.
            Assert.Equal("Brakes", Text(scene.settingsPanel, "Title"));
        }

        [Fact]
        public void GrabbingAnArrowReshapesTheTrack()
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            var target = new Vector3(0.4f, 0.5f, 1.2f);

            scene.Grab(scene.Arrow(1), target, Quaternion.Euler(0f, 30f, 0f));

            Near(target, scene.Arrow(1).position);
            // Knot 2 follows the grab as well, so arrow 1 feeds that spline knot.
            Near(target, scene.track.Spline[2].Position);
        }

        [Fact]
        public void TheTestRunButtonStartsAndStopsTheTrain()
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            scene.Press(scene.addButton);

            scene.Press(scene.testButton);
            Assert.True(scene.train.IsRunning);
            Assert.Equal("STOP", scene.testRun.label.text);
            Assert.Same(scene.stopMaterial, scene.testRun.cap.sharedMaterial);
            // While the train runs, editing handles such as arrows and the add button are hidden.
            Assert.False(scene.Arrow(1).gameObject.activeSelf);
            Assert.False(scene.addButton.gameObject.activeSelf);
            float distance = scene.train.Distance;
            // Half a second of simulated time must move the train further along.
            scene.Wait(0.5f);
            Assert.True(scene.train.Distance > distance);

            scene.Press(scene.testButton);
            Assert.False(scene.train.IsRunning);
            Assert.Equal("START", scene.testRun.label.text);
        }

        [Theory]
        [InlineData(TrackStyle.BM)]
        [InlineData(TrackStyle.HalfPipe)]
        public void TheMeshFollowsTheTrackWithDetailsInTheirOwnSubmeshes(TrackStyle style)
        {
            var scene = new CoasterScene(style);
            // The test keeps this Mesh reference and reads it after the edits, so it relies on
            // rebuilds writing into the same mesh.
            var mesh = scene.meshBuilder.GetComponent<MeshFilter>().sharedMesh;
            int before = mesh.vertexCount;
            scene.TouchType("Chain lift");
            scene.Press(scene.addButton);

            // Both styles keep five submeshes, but submesh 1 only gets triangles for BM and stays
            // empty for the half pipe.
            Assert.Equal(5, mesh.subMeshCount);
            Assert.True(mesh.vertexCount > before);
            Assert.Equal(style == TrackStyle.BM, mesh.GetIndexCount(1) > 0);
        }

        [Fact]
        public void TheTrainsCarsSitOnTheRail()
        {
            var scene = new CoasterScene();
            var train = scene.train;

            Assert.Equal(train.carCount, train.cars.Count);
            // The track point at distance 0 is the reference the cars are measured against.
            scene.track.Evaluate(0f, out var start, out _, out _);
            foreach (var car in train.cars)
                Assert.True(Vector3.Distance(car.position, start) < 0.7f && car.position.y > 0.29f);
            // Car 0 sits further along +z than car 1, so the cars are ordered front to back.
            Assert.True(train.cars[0].position.z > train.cars[1].position.z);
        }
    }
}
