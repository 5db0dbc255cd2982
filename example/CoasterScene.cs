/*
 * Builds a complete coaster-editing scene in code under one root object, then drives it frame by
 * frame as a player's two hands would. The constructor creates every object while the root is
 * inactive and wires the components' fields to one another. Only then does it activate the root
 * and run a few frames. Each public hand action places the right hand, its poke point or its
 * inputs, steps the engine through whole 1/60 s frames, and puts back at rest whatever it moved.
 * The action is therefore finished before the next one starts. The read-only fields let a caller
 * inspect the scene's state between actions.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace BrameNix.CoasterCreator.Example
{
    /// <summary>
    /// The host's part: builds in code the scene that Unity would load, with every field wired as
    /// the scene would have it, and plays what the player's hands do. Art is blank.
    /// </summary>
    public class CoasterScene
    {
        /// <summary>
        /// Every simulated frame advances the engine by this step, so one second of waiting is 60
        /// frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Handles on the built parts. Several hold the same objects the constructor gave to the
        /// builder, selector, panels and test-run button, so reads here see what those components
        /// see.
        /// </summary>
        public readonly TrackBuilder builder;
        public readonly TrackSplineConnector connector;
        public readonly UnityEngine.Splines.SplineContainer track;
        public readonly TrackMeshBuilder meshBuilder;
        public readonly TrackSegmentSelector selector;
        public readonly TrackTrain train;
        public readonly TrackTypePalette palette;
        public readonly TrackSettingsPanel settingsPanel;
        public readonly TrackEndButton addButton, removeButton, linkButton, testButton;
        public readonly TestRunButton testRun;
        public readonly Transform station;
        public readonly XRInteractionManager manager;
        public readonly NearFarInteractor hand;
        public readonly XRPokeInteractor poke;
        public readonly Material hoverMaterial, selectedMaterial, startMaterial, stopMaterial;

        /// <summary>
        /// A child of the right hand, 8 cm ahead of it. The poke point is not parented to the hand
        /// and is moved back to this point's world position after each touch.
        /// </summary>
        readonly Transform m_PokeRest;

        public CoasterScene(TrackStyle style = TrackStyle.BM)
        {
            Engine.Reset();
            var root = new GameObject("Scene");
            // The root stays inactive while parts are added, so their components do not wake until
            // every field below is wired.
            root.SetActive(false);
            Material Blank(string name) => new Material(name);

            // Child positions are local to the parent; with the root at the origin and unrotated,
            // positions under the root are also world positions.
            var camera = Child(root.transform, "Main Camera", new Vector3(0f, 1.4f, -1.2f));
            camera.gameObject.tag = "MainCamera";
            camera.gameObject.AddComponent<Camera>();
            manager = Child(root.transform, "XR Interaction Manager", Vector3.zero).gameObject.AddComponent<XRInteractionManager>();

            // Blank models, kept under an inactive holder so that they don't run themselves.
            var models = Child(root.transform, "Models", Vector3.zero);
            models.gameObject.SetActive(false);
            var arrow = Child(models, "Arrow", Vector3.zero);
            arrow.gameObject.AddComponent<XRGrabInteractable>();
            arrow.gameObject.AddComponent<AnchorGrabTransformer>();
            Child(arrow, "Arrow Mesh", Vector3.zero).gameObject.AddComponent<MeshRenderer>();
            var leadCar = Child(models, "Lead Car", Vector3.zero).gameObject;
            var car = Child(models, "Car", Vector3.zero).gameObject;

            // The station: a grabbable root that stays level, its entry and exit facing along it.
            station = Child(root.transform, "Station", new Vector3(0f, 0.3f, 0f));
            station.gameObject.AddComponent<XRGrabInteractable>();
            station.gameObject.AddComponent<LevelGrabTransformer>();
            var entry = Child(station, "Entry", new Vector3(0f, 0f, -0.3f));
            var exit = Child(station, "Exit", new Vector3(0f, 0f, 0.3f));

            var trackObject = Child(root.transform, "Track", Vector3.zero).gameObject;
            connector = trackObject.AddComponent<TrackSplineConnector>();
            meshBuilder = trackObject.AddComponent<TrackMeshBuilder>();
            meshBuilder.style = style;
            // The track object must already carry a MeshRenderer here, since this constructor adds
            // none to it.
            trackObject.GetComponent<MeshRenderer>().sharedMaterial = Blank("Track");
            selector = trackObject.AddComponent<TrackSegmentSelector>();
            // The chained assignment stores one material in both the selector and this scene's
            // field, so a renderer's material can be compared against it.
            selector.hoverMaterial = hoverMaterial = Blank("Hover");
            selector.selectedMaterial = selectedMaterial = Blank("Selected");

            train = Child(root.transform, "Train", Vector3.zero).gameObject.AddComponent<TrackTrain>();
            // The SplineContainer is read from the track object rather than added, and the train
            // and this scene share it.
            train.track = track = trackObject.GetComponent<UnityEngine.Splines.SplineContainer>();
            train.leadCarPrefab = leadCar;
            train.carPrefab = car;

            builder = Child(root.transform, "Track Builder", Vector3.zero).gameObject.AddComponent<TrackBuilder>();
            builder.connector = connector;
            builder.station = station;
            builder.stationEntry = entry;
            builder.stationExit = exit;
            builder.anchorPrefab = arrow.gameObject;
            builder.train = train;
            builder.nextSegment = SegmentSettings.Default(SegmentType.Track);
            selector.builder = builder;
            // Each end button is handed to the builder and kept here too, so Press acts on the
            // very object the builder holds.
            builder.addButton = addButton = FloatingButton(root.transform, "Add Button", Vector3.zero);
            builder.removeButton = removeButton = FloatingButton(root.transform, "Remove Button", Vector3.zero);
            builder.linkButton = linkButton = FloatingButton(root.transform, "Link Button", Vector3.zero);

            // The test-run button stands beside the station.
            testButton = FloatingButton(root.transform, "Test Run Button", new Vector3(0.45f, 0.3f, -0.4f));
            // The test-run logic sits on the same object as its TrackEndButton, so pressing that
            // button with Press reaches it.
            testRun = testButton.gameObject.AddComponent<TestRunButton>();
            testRun.train = train;
            testRun.cap = Child(testButton.transform, "Cap", new Vector3(0f, 0.02f, 0f)).gameObject.AddComponent<MeshRenderer>();
            testRun.startMaterial = startMaterial = Blank("Start");
            testRun.stopMaterial = stopMaterial = Blank("Stop");
            testRun.label = Child(testButton.transform, "Label", new Vector3(0f, 0.08f, 0f)).gameObject.AddComponent<TextMeshPro>();

            // The right hand: a ray (trigger: activate, grip: select) and a poke point.
            hand = Child(root.transform, "Right Hand", new Vector3(0.25f, 1f, -0.8f)).gameObject.AddComponent<NearFarInteractor>();
            // The hand's attach point is the hand itself, so a grab starts from the hand's own
            // origin.
            hand.attachTransform = hand.transform;
            m_PokeRest = Child(hand.transform, "Poke Rest", new Vector3(0f, 0f, 0.08f));
            // The rest point's world position is (0.25, 1, -0.72): the hand at (0.25, 1, -0.8)
            // plus 8 cm forward. Moving the poke point for a touch never moves the hand.
            poke = Child(root.transform, "Poke Point", m_PokeRest.position).gameObject.AddComponent<XRPokeInteractor>();

            // The left hand holds the palette and, below it, the settings panel, facing the player.
            var leftHand = Child(root.transform, "Left Hand", new Vector3(-0.25f, 1f, -0.7f));
            palette = Child(leftHand, "Palette", new Vector3(0f, 0.06f, 0f)).gameObject.AddComponent<TrackTypePalette>();
            palette.iconMaterials = new[] { Blank("Track Icon"), Blank("Chain Icon"), Blank("Brakes Icon"), Blank("Wheels Icon"), Blank("Launch Icon") };
            settingsPanel = Child(leftHand, "Settings Panel", new Vector3(0f, -0.08f, 0f)).gameObject.AddComponent<TrackSettingsPanel>();
            // Slide holds this same hand's select input while it moves the poke point along a bar.
            settingsPanel.grabInteractor = hand;
            // Both panels share the builder, selector and poke point, but each panel gets its own
            // new blank materials.
            foreach (ControllerPanel panel in new ControllerPanel[] { palette, settingsPanel })
            {
                panel.builder = builder;
                panel.selector = selector;
                panel.pokeInteractor = poke;
                panel.panelMaterial = Blank("Panel");
                panel.buttonMaterial = Blank("Button");
                panel.accentMaterial = Blank("Accent");
            }

            // Activating the root wakes all components at once with their fields set. The
            // following wait of 0.1 s is 6 frames.
            root.SetActive(true);
            Wait(0.1f);
        }

        static Transform Child(Transform parent, string name, Vector3 position)
        {
            var t = new GameObject(name).transform;
            // Passing false keeps the new object's local values, and the position is then set
            // relative to the parent.
            t.SetParent(parent, false);
            t.localPosition = position;
            return t;
        }

        static TrackEndButton FloatingButton(Transform parent, string name, Vector3 position)
        {
            var t = Child(parent, name, position);
            t.gameObject.AddComponent<SphereCollider>().radius = 0.04f;
            return t.gameObject.AddComponent<TrackEndButton>();
        }

        // --- What the player's hands do ---------------------------------------------------

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Step(FrameTime);
        }

        /// <summary>
        /// Seconds are rounded to whole frames, with at least one: 0.45 s gives 27 frames, and 0 or
        /// a negative time still gives 1.
        /// </summary>
        public void Wait(float seconds) => Step(Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)));

        /// <summary>Points the ray at a floating button and pulls the trigger; false if it isn't shown.</summary>
        public bool Press(TrackEndButton button)
        {
            // A button hidden anywhere up its hierarchy cannot be pressed, and no frame is
            // stepped.
            if (!button.gameObject.activeInHierarchy) return false;
            var interactable = button.GetComponent<XRSimpleInteractable>();
            // Limiting the ray's valid targets to this button keeps the trigger from reaching
            // anything else; the list is emptied again afterward.
            hand.SetValidTargets(interactable);
            // Hover is entered through the manager directly instead of by aiming the ray, and is
            // left after the trigger is released.
            manager.HoverEnter(hand, interactable);
            PullTrigger();
            manager.HoverExit(hand, interactable);
            hand.SetValidTargets();
            // Lets the button's press cooldown pass.
            Wait(0.45f);
            return true;
        }

        public void PullTrigger()
        {
            // The trigger is held for one frame and released for one, so every pull takes two
            // frames.
            hand.activateInput.SetPerformed(true);
            Step();
            hand.activateInput.SetPerformed(false);
            Step();
        }

        /// <summary>Touches a palette button with the poke point; false if the palette or the type isn't there.</summary>
        public bool TouchType(string name)
        {
            // Only a palette whose Content is itself active can be touched. The type's button is
            // looked up as a direct child of Content by its exact name.
            var content = palette.transform.Find("Content");
            var button = content != null && content.gameObject.activeSelf ? content.Find(name) : null;
            if (button == null) return false;
            var center = button.localPosition;
            // Content faces -z, so the tip starts 3 cm in front of the button, outside the touch
            // range.
            poke.transform.position = content.TransformPoint(new Vector3(center.x, center.y, -0.03f));
            Step();
            // 1 mm behind the surface lies within the panel's touch band, and the tip is held
            // there for three frames.
            poke.transform.position = content.TransformPoint(new Vector3(center.x, center.y, 0.001f));
            Step(3);
            // Pulling back 3 cm ends the touch before the tip returns to rest.
            poke.transform.position = content.TransformPoint(new Vector3(center.x, center.y, -0.03f));
            Step();
            RestPoke();
            return true;
        }

        /// <summary>Points the ray at curve N's sleeve (or at nothing, for a negative N) and pulls the trigger.</summary>
        public bool SelectCurve(int curve)
        {
            TrackSegmentInteractable sleeve = null;
            // For a negative number the valid-target list is emptied, the trigger is still pulled,
            // and the method returns true.
            if (curve >= 0)
            {
                // A sleeve is a direct child named by its curve number, for example "Segment 0". A
                // missing or inactive sleeve gives false without pulling the trigger.
                var t = selector.transform.Find("Segment " + curve);
                sleeve = t != null && t.gameObject.activeInHierarchy ? t.GetComponent<TrackSegmentInteractable>() : null;
                if (sleeve == null) return false;
                hand.SetValidTargets(sleeve);
            }
            else hand.SetValidTargets();
            PullTrigger();
            hand.SetValidTargets();
            return true;
        }

        /// <summary>Takes the selected piece's slider with the grab button and drags it to the value.</summary>
        public bool Slide(string setting, float value)
        {
            var content = settingsPanel.transform.Find("Content");
            var row = content != null && content.gameObject.activeSelf ? content.Find(setting) : null;
            // Sliding needs a shown Content, a shown row for the setting and a selected piece;
            // otherwise nothing moves and false is returned.
            if (row == null || !row.gameObject.activeSelf || selector.Selected == null) return false;

            // The bar spans the selected piece's type range: the speed range for "Speed", the
            // force range for any other setting.
            var rule = SegmentTypes.Get(selector.Selected.segment.type);
            var range = setting == "Speed" ? rule.speed : rule.force;
            var bar = row.Find("Bar");
            // Half the bar's length comes from its mesh bounds, so any scale on the bar object is
            // not counted.
            float half = bar.GetComponent<MeshFilter>().sharedMesh.bounds.extents.x;
            float left = bar.localPosition.x - half, right = bar.localPosition.x + half;
            // Points are built in Content's space by adding bar-relative offsets to the row's
            // position, then turned into world space; z 0 is the panel surface.
            Vector3 OnBar(float x) => content.TransformPoint(row.localPosition + new Vector3(x, bar.localPosition.y, 0f));

            // The tip starts on the knob's current spot, and the grab input goes down one frame
            // later.
            poke.transform.position = OnBar(row.Find("Knob").localPosition.x);
            Step();
            hand.selectInput.SetPerformed(true);
            Step();
            // The value maps linearly onto the bar: with a range of 0 to 20, a value of 5 lands a
            // quarter of the way from left to right. Both lerps clamp, so values outside the range
            // stop at an end.
            poke.transform.position = OnBar(Mathf.Lerp(left, right, Mathf.InverseLerp(range.min, range.max, value)));
            Step();
            hand.selectInput.SetPerformed(false);
            Step();
            RestPoke();
            return true;
        }

        /// <summary>Takes an object with the grab button, moves the hand to the pose and lets go.</summary>
        public void Grab(Transform target, Vector3 position, Quaternion rotation)
        {
            var grab = target.GetComponent<XRGrabInteractable>();
            // The hand's pose is saved so it can be restored after the release.
            var rest = new Pose(hand.transform.position, hand.transform.rotation);
            // Putting the hand on the target first makes the grab start with no offset between
            // hand and object.
            hand.transform.SetPositionAndRotation(target.position, target.rotation);
            manager.SelectEnter(hand, grab);
            Step();
            hand.transform.SetPositionAndRotation(position, rotation);
            // The object is held at the new pose for six frames before release. Its grab
            // transformer may change the pose it reaches, as the arrows' and the station's
            // transformers do.
            Step(6);
            manager.SelectExit(hand, grab);
            Step();
            hand.transform.SetPositionAndRotation(rest.position, rest.rotation);
            RestPoke();
            Step();
        }

        void RestPoke() => poke.transform.position = m_PokeRest.position;

        /// <summary>
        /// Arrows are numbered from 1: number 1 is anchors[0], and 0 or any number above the anchor
        /// count gives null.
        /// </summary>
        public Transform Arrow(int number) => number >= 1 && number <= builder.anchors.Count ? builder.anchors[number - 1] : null;
    }
}
