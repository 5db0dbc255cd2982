/*
 * Runs the coaster scene as a text-driven program. It takes a track style from the first argument,
 * then reads one command per line from standard input, carries it out as hand actions on a
 * CoasterScene, and prints the whole scene state after each command. Every handled line is echoed
 * with "> ", and any problem Run reports is printed with "! ". The description follows whether or
 * not the command worked. An unknown style exits with code 2 before any scene is built; otherwise
 * the program returns 0 when input ends or quit is read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace BrameNix.CoasterCreator.Example
{
    /// <summary>
    /// The start: builds the scene, then reads the player's actions one a line from standard input
    /// and prints what the scene shows after each. Argument: the track style, BM (default) or HalfPipe.
    /// </summary>
    public static class Program
    {
        const string k_Help = "commands: add | remove | link | test | type NAME | select N | select none | " +
            "slide speed|force VALUE | grab N x y z [pitch yaw roll] | grab station x y z [yaw | pitch yaw roll] | wait SECONDS | show | quit";

        public static int Main(string[] args)
        {
            var style = TrackStyle.BM;
            // The style is matched by name ignoring case, so halfpipe is accepted; with no
            // argument, BM is kept.
            if (args.Length > 0 && !Enum.TryParse(args[0], true, out style))
            {
                Console.Error.WriteLine("usage: example [BM|HalfPipe]");
                return 2;
            }

            var scene = new CoasterScene(style);
            Console.WriteLine("Coaster Creator, " + style + " track. " + k_Help);
            Console.WriteLine(Describe(scene));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // quit must be the whole trimmed line; it is not echoed and no state follows it.
                if (line == "quit") break;
                Console.WriteLine("> " + line);
                // Splitting on spaces with empty entries dropped makes extra spaces harmless. The
                // line is non-empty here, so there is always at least one word.
                string problem = Run(scene, line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                if (problem != null) Console.WriteLine("! " + problem);
                Console.WriteLine(Describe(scene));
            }
            return 0;
        }

        /// <summary>Carries out one command; returns what went wrong, or null.</summary>
        public static string Run(CoasterScene scene, string[] words)
        {
            // A missing word throws IndexOutOfRangeException and a word that is not a number
            // throws FormatException. Both are caught below and reported as an incomplete command,
            // while other exceptions pass through.
            try
            {
                switch (words[0])
                {
                    case "add": return scene.Press(scene.addButton) ? null : "the add button is not shown";
                    case "remove": return scene.Press(scene.removeButton) ? null : "the remove button is not shown";
                    case "link": return scene.Press(scene.linkButton) ? null : "the link button is not shown";
                    case "test": return scene.Press(scene.testButton) ? null : "the test-run button is not shown";
                    case "type":
                        // A type name may contain spaces, so every word after "type" is joined
                        // back together.
                        string name = string.Join(" ", words.Skip(1));
                        // The typed name is matched to each type's rule without regard to case.
                        // The rule's own spelling is then passed on, since TouchType looks the
                        // button up by exact name.
                        var match = SegmentTypes.All.Select(SegmentTypes.Get).FirstOrDefault(r => string.Equals(r.name, name, StringComparison.OrdinalIgnoreCase));
                        if (match == null) return "no type named " + name;
                        return scene.TouchType(match.name) ? null : "the palette is not shown";
                    // This case must come before plain select. With no second word, the when
                    // clause throws, which is reported as incomplete.
                    case "select" when words[1] == "none":
                        scene.SelectCurve(-1);
                        return null;
                    case "select":
                        // A negative number aims at nothing, as select none does, and is reported
                        // as success.
                        return scene.SelectCurve(int.Parse(words[1])) ? null : "no sleeve for curve " + words[1];
                    case "slide":
                        string setting = words[1] == "speed" ? "Speed" : words[1] == "force" ? "Force" : null;
                        if (setting == null) return "slide speed or force";
                        return scene.Slide(setting, Number(words[2])) ? null : "no " + words[1] + " slider is shown";
                    case "grab":
                        var position = new Vector3(Number(words[2]), Number(words[3]), Number(words[4]));
                        var angles = words.Skip(5).Select(Number).ToArray();
                        bool isStation = words[1] == "station";
                        // Three angles give pitch, yaw and roll, with pitch negated so a positive
                        // value raises the nose: "grab 2 0 1 1 30 0 0" gives forward.y 0.5, which
                        // Describe prints as pitch 30 before any grab transformer acts. Fewer
                        // angles turn the pose only about up, by the first angle for the station
                        // and not at all for an arrow.
                        var rotation = angles.Length == 3 ? Quaternion.Euler(-angles[0], angles[1], angles[2])
                            : Quaternion.Euler(0f, angles.Length > 0 && isStation ? angles[0] : 0f, 0f);
                        // A word that is neither station nor a number throws FormatException and
                        // is reported as incomplete.
                        var target = isStation ? scene.station : scene.Arrow(int.Parse(words[1]));
                        if (target == null || !target.gameObject.activeInHierarchy) return "no arrow " + words[1] + " to grab";
                        scene.Grab(target, position, rotation);
                        return null;
                    case "wait": scene.Wait(Number(words[1])); return null;
                    case "show": return null;
                    default: return "unknown command; " + k_Help;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
            {
                return "incomplete command; " + k_Help;
            }
        }

        /// <summary>
        /// Invariant culture makes "0.5" parse the same under any system locale; "0,5" throws
        /// FormatException.
        /// </summary>
        static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        static string F(float value) => value.ToString("0.00", CultureInfo.InvariantCulture);
        static string F(Vector3 v) => "(" + F(v.x) + ", " + F(v.y) + ", " + F(v.z) + ")";

        /// <summary>What the scene shows: arrows, spline, mesh, selection, panels, buttons and train.</summary>
        public static string Describe(CoasterScene scene)
        {
            var b = scene.builder;
            var s = new StringBuilder();
            s.AppendLine("arrows: " + b.anchors.Count + (b.closed ? ", closed into the station" : ", open"));
            for (int i = 0; i < b.anchors.Count; i++)
            {
                var a = b.anchors[i];
                var piece = a.GetComponent<TrackPiece>();
                // Pitch comes from how far the forward direction points up, so forward.y 0.5 gives
                // 30 degrees. The clamp keeps a rounding error just past 1 from making Asin return
                // NaN.
                float pitch = Mathf.Asin(Mathf.Clamp(a.forward.y, -1f, 1f)) * Mathf.Rad2Deg;
                // Roll passes through DeltaAngle, so 350 degrees prints as -10; yaw is printed as
                // stored, from 0 to 360.
                s.AppendLine("  " + (i + 1) + " " + SegmentTypes.Get(piece.segment.type).name + " at " + F(a.position) +
                    " pitch " + F(pitch) + " yaw " + F(a.eulerAngles.y) + " roll " + F(Mathf.DeltaAngle(0f, a.eulerAngles.z)) +
                    (a.gameObject.activeSelf ? "" : " (hidden)"));
            }
            s.AppendLine("station at " + F(scene.station.position) + " pitch " + F(Mathf.DeltaAngle(0f, scene.station.eulerAngles.x)) +
                " yaw " + F(scene.station.eulerAngles.y) + " roll " + F(Mathf.DeltaAngle(0f, scene.station.eulerAngles.z)));
            var spline = scene.track.Spline;
            s.AppendLine("spline: " + spline.Count + " knots, " + (spline.Closed ? "closed" : "open") + ", length " + F(spline.GetLength()) + " m");
            var mesh = scene.meshBuilder.GetComponent<MeshFilter>().sharedMesh;
            s.Append("mesh: " + mesh.vertexCount + " vertices; triangles");
            // Submeshes are named in index order, and any beyond the fifth print as "slot N". Each
            // count is indices divided by three, so 36 indices are 12 triangles.
            string[] slots = { "track", "chain", "brakes", "tyres", "motors" };
            for (int i = 0; i < mesh.subMeshCount; i++)
                s.Append(" " + (i < slots.Length ? slots[i] : "slot " + i) + " " + mesh.GetIndexCount(i) / 3);
            s.AppendLine();
            var selected = scene.selector.Selected;
            // The selected piece gets the same number Arrow uses, its anchor index plus one.
            s.AppendLine("selected: " + (selected == null ? "none" : "arrow " + (b.anchors.IndexOf(selected.transform) + 1) +
                " (" + SegmentTypes.Get(selected.segment.type).name + ", speed " + F(selected.segment.speed) + ", force " + F(selected.segment.force) + ")"));
            s.AppendLine("palette: " + PanelText(scene.palette.transform));
            s.AppendLine("settings panel: " + PanelText(scene.settingsPanel.transform));
            s.AppendLine("buttons: add " + Shown(scene.addButton) + ", remove " + Shown(scene.removeButton) + ", link " + Shown(scene.linkButton) +
                ", test-run " + scene.testRun.label.text + " (" + scene.testRun.cap.sharedMaterial?.name + ")");
            s.Append("train: " + (scene.train.IsRunning ? "running" : "stopped") + ", distance " + F(scene.train.Distance) + " m, speed " + F(scene.train.Velocity) + " m/s");
            return s.ToString();
        }

        /// <summary>
        /// Only the button's own active flag is checked, not its parents'.
        /// </summary>
        static string Shown(TrackEndButton button) => button.gameObject.activeSelf ? "shown" : "hidden";

        // The visible texts under a panel's content, in order.
        static string PanelText(Transform panel)
        {
            var content = panel.Find("Content");
            if (content == null || !content.gameObject.activeSelf) return "hidden";
            // By default GetComponentsInChildren skips inactive objects, so only texts on active
            // parts are listed, in hierarchy order, with empty ones dropped.
            var texts = content.GetComponentsInChildren<TextMeshPro>().Where(t => !string.IsNullOrEmpty(t.text)).Select(t => t.text);
            return string.Join(" | ", texts);
        }
    }
}
