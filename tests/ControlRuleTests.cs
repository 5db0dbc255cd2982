/*
 * Checks the control rules of a fresh CoasterScene in each test: one press per trigger cooldown,
 * touch presses that rearm only after the poke tip backs off past a release distance, which
 * actions clear the selection, the speed bar's clamping and its hold on the grab button, and when
 * the settings panel shows. Tests act through hovering, buttons or the poke transform, then step
 * or wait frames so the scene sees each change before the next one.
 */
using BrameNix.CoasterCreator.Example;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using Xunit;

namespace BrameNix.CoasterCreator.Tests
{
    public class ControlRuleTests
    {
        /// <summary>
        /// The panel's direct child named "Content", or null when there is none; rows and palette
        /// entries are found by name under it.
        /// </summary>
        static Transform Content(Component panel) => panel.transform.Find("Content");

        [Fact]
        public void AButtonGivesOnePressPerCooldown()
        {
            var scene = new CoasterScene();
            var button = scene.testButton;
            int presses = 0;
            button.Pressed += () => presses++;
            // The hand must hover the button's interactable for its trigger pulls to count as
            // presses of this button.
            scene.manager.HoverEnter(scene.hand, button.GetComponent<XRSimpleInteractable>());

            scene.PullTrigger();
            scene.PullTrigger();
            Assert.Equal(1, presses);

            // Waiting the full pressCooldown lets the next pull count again, giving 2.
            scene.Wait(button.pressCooldown);
            scene.PullTrigger();
            Assert.Equal(2, presses);
        }

        [Fact]
        public void ATouchPressesOnceUntilThePokePullsBackPastReleaseDistance()
        {
            var scene = new CoasterScene();
            var button = scene.testButton;
            button.pressOnTouch = true;
            int presses = 0;
            button.Pressed += () => presses++;
            // The point on the button's collider nearest a spot one unit behind its centre along
            // -z, that is, the face the tip approaches from.
            var surface = button.GetComponent<Collider>().ClosestPoint(button.transform.position + Vector3.back);
            // Holds the tip distance in front of that face for half a second, then on it for half
            // a second: a back-off followed by a touch.
            void TouchFrom(float distance)
            {
                scene.poke.transform.position = surface + Vector3.back * distance;
                scene.Wait(0.5f);
                scene.poke.transform.position = surface;
                scene.Wait(0.5f);
            }

            TouchFrom(0.1f);
            scene.Wait(1f);
            Assert.Equal(1, presses);
            // A back-off of half the release distance does not rearm the button, so this touch is
            // not counted; 1.5 times the distance does rearm it, giving the second press.
            TouchFrom(button.releaseDistance * 0.5f);
            Assert.Equal(1, presses);
            TouchFrom(button.releaseDistance * 1.5f);
            Assert.Equal(2, presses);
        }

        [Fact]
        public void APaletteTouchPressesOnceUntilTheTipBacksOffPastReleaseDistance()
        {
            var scene = new CoasterScene();
            var content = Content(scene.palette);
            // Puts the tip at the centre of the named palette entry, at depth z in Content's local
            // space (negative z is the backed-off side), then steps three frames.
            void Tip(string type, float z)
            {
                var center = content.Find(type).localPosition;
                scene.poke.transform.position = content.TransformPoint(new Vector3(center.x, center.y, z));
                scene.Step(3);
            }

            Tip("Brakes", -0.03f);
            Tip("Brakes", 0f);
            Tip("Brakes", 0f);
            // Sliding over to Launch while still touching picks nothing new, so Brakes stays the
            // next segment.
            Tip("Launch", 0f);
            Assert.Equal(SegmentType.Brakes, scene.builder.nextSegment.type);

            Tip("Launch", -0.5f * scene.palette.releaseDistance);
            Tip("Launch", 0f);
            Assert.Equal(SegmentType.Brakes, scene.builder.nextSegment.type);

            Tip("Launch", -1.5f * scene.palette.releaseDistance);
            Tip("Launch", 0f);
            Assert.Equal(SegmentType.Launch, scene.builder.nextSegment.type);
        }

        [Theory]
        [InlineData("same sleeve", false)]
        [InlineData("empty space", false)]
        [InlineData("button", true)]
        [InlineData("test run", false)]
        [InlineData("remove", false)]
        public void TheSelectionClearsOnlyByTheDeselectRules(string action, bool kept)
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            scene.Press(scene.addButton);
            scene.SelectCurve(2);
            var piece = scene.selector.Selected;
            Assert.NotNull(piece);

            // Only pressing the add button keeps the piece selected; picking the same sleeve
            // again, empty space (curve -1), a test run or removal each clear it.
            switch (action)
            {
                case "same sleeve": scene.SelectCurve(2); break;
                case "empty space": scene.SelectCurve(-1); break;
                case "button": scene.Press(scene.addButton); break;
                case "test run": scene.Press(scene.testButton); break;
                case "remove": scene.Press(scene.removeButton); break;
            }

            Assert.Same(kept ? piece : null, scene.selector.Selected);
        }

        static CoasterScene WithBrakesSelected()
        {
            var scene = new CoasterScene();
            scene.TouchType("Brakes");
            scene.Press(scene.addButton);
            scene.SelectCurve(1);
            return scene;
        }

        /// <summary>
        /// World point on the Speed row's bar, x along the row from its origin, at the bar's height
        /// and on Content's z = 0 plane.
        /// </summary>
        static Vector3 OnSpeedBar(CoasterScene scene, float x)
        {
            var content = Content(scene.settingsPanel);
            var row = content.Find("Speed");
            return content.TransformPoint(row.localPosition + new Vector3(x, row.Find("Bar").localPosition.y, 0f));
        }

        [Fact]
        public void DraggingPastTheBarsEndsClampsTheValueToTheRange()
        {
            var scene = WithBrakesSelected();
            var piece = scene.selector.Selected;
            var range = SegmentTypes.Get(SegmentType.Brakes).speed;
            // Each Step lets the scene see one change at a time: the tip on the knob, the grab
            // press, the move while held, then the release.
            void DragTo(float x)
            {
                scene.poke.transform.position = OnSpeedBar(scene, Content(scene.settingsPanel).Find("Speed/Knob").localPosition.x);
                scene.Step();
                scene.hand.selectInput.SetPerformed(true);
                scene.Step();
                scene.poke.transform.position = OnSpeedBar(scene, x);
                scene.Step();
                scene.hand.selectInput.SetPerformed(false);
                scene.Step();
            }

            // x = 0.3 and -0.3 lie past the bar's ends, so the speed must land exactly on the
            // range's max and then its min.
            DragTo(0.3f);
            Assert.Equal(range.max, piece.segment.speed);
            DragTo(-0.3f);
            Assert.Equal(range.min, piece.segment.speed);
        }

        [Fact]
        public void TheGrabButtonIsHeldBackOnlyWhileTheTipIsOverABar()
        {
            var scene = WithBrakesSelected();

            scene.poke.transform.position = OnSpeedBar(scene, 0f);
            scene.Step();
            // While the tip is over a bar, the hand cannot select; moving it 0.2 up leaves the bar
            // and gives select back.
            Assert.False(scene.hand.allowSelect);

            scene.poke.transform.position += Vector3.up * 0.2f;
            scene.Step();
            Assert.True(scene.hand.allowSelect);
        }

        [Fact]
        public void TheSettingsPanelShowsOnlyForAPieceWithSettingsWhileEditing()
        {
            var scene = new CoasterScene();
            // The first piece is added before Brakes is picked, so it has the starting type, which
            // has no settings and keeps the content hidden.
            scene.Press(scene.addButton);
            scene.TouchType("Brakes");
            scene.Press(scene.addButton);
            var content = Content(scene.settingsPanel).gameObject;

            scene.SelectCurve(1);
            Assert.False(content.activeSelf);
            scene.SelectCurve(2);
            Assert.True(content.activeSelf);

            var brakes = scene.selector.Selected;
            // A test run clears the selection, so the brakes piece is reselected directly; outside
            // editing, the content must still stay hidden.
            scene.Press(scene.testButton);
            scene.selector.Select(brakes);
            scene.Step();
            Assert.False(content.activeSelf);
        }
    }
}
