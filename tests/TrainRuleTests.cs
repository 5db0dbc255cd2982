/*
 * Checks how special segment types drive the train in a test run: chain lifts and friction wheels
 * hold a speed, a launch pushes up to one, brakes cap speed without pushing, and an open track
 * ends the run. Build lays one arrow pitched up by the given climb, then adds one piece per named
 * type. Run presses the test button and samples distance and velocity each step. The assertions
 * read those samples over distance windows taken from curve lengths.
 */
using System.Collections.Generic;
using System.Linq;
using BrameNix.CoasterCreator.Example;
using UnityEngine;
using Xunit;

namespace BrameNix.CoasterCreator.Tests
{
    public class TrainRuleTests
    {
        static CoasterScene Build(float climb, params string[] types)
        {
            var scene = new CoasterScene();
            scene.Press(scene.addButton);
            // Euler x is negated so a positive climb points arrow 1 upward.
            scene.Grab(scene.Arrow(1), scene.Arrow(1).position, Quaternion.Euler(-climb, 0f, 0f));
            foreach (string type in types)
            {
                scene.TouchType(type);
                scene.Press(scene.addButton);
            }
            return scene;
        }

        static List<(float d, float v)> Run(CoasterScene scene, float seconds)
        {
            var run = new List<(float, float)>();
            scene.Press(scene.testButton);
            // Takes up to seconds times 60 steps, for example 900 for 15 seconds.
            for (int i = 0; i < seconds * 60f; i++)
            {
                scene.Step();
                // The check comes before recording, so the step that ends the run leaves no
                // sample.
                if (!scene.train.IsRunning) break;
                run.Add((scene.train.Distance, scene.train.Velocity));
            }
            return run;
        }

        /// <summary>
        /// Distance along the spline where the given curve begins, the sum of all earlier curve
        /// lengths; curve 0 starts at 0.
        /// </summary>
        static float CurveStart(CoasterScene scene, int curve) =>
            Enumerable.Range(0, curve).Sum(i => scene.track.Spline.GetCurveLength(i));

        /// <summary>
        /// Divides the type's default speed setting by 16, so a default of 32 gives 2.
        /// </summary>
        static float Speed(SegmentType type) => SegmentTypes.Get(type).speed.defaultValue / 16f;

        [Fact]
        public void AChainLiftHoldsItsSpeedAsAFloorUpTheClimb()
        {
            var scene = Build(40f, "Chain lift", "Chain lift", "Chain lift", "Track");
            float from = CurveStart(scene, 2), to = CurveStart(scene, 5);

            var run = Run(scene, 15f);

            Assert.Contains(run, p => p.d >= to);
            // Across the lifts the lowest velocity equals the lift speed to four decimals, so the
            // train never drops below it there.
            Assert.Equal(Speed(SegmentType.ChainLift), run.Where(p => p.d > from && p.d < to).Min(p => p.v), 4);
        }

        [Fact]
        public void ALaunchPushesTheTrainUpToItsSpeed()
        {
            var scene = Build(0f, "Launch", "Track", "Track");

            float top = Run(scene, 4f).Max(p => p.v);

            Assert.True(top > scene.train.launchSpeed);
            Assert.Equal(Speed(SegmentType.Launch), top, 4);
        }

        [Fact]
        public void FrictionWheelsHoldTheirSpeedUpASlope()
        {
            var scene = Build(5f, "Friction wheels", "Friction wheels", "Track");
            float from = CurveStart(scene, 2) + scene.train.StartDistance, to = CurveStart(scene, 4);

            var onWheels = Run(scene, 10f).Where(p => p.d > from && p.d < to).ToList();

            Assert.NotEmpty(onWheels);
            // Every sample on the wheels must match the wheels' speed to three decimals.
            Assert.All(onWheels, p => Assert.Equal(Speed(SegmentType.FrictionWheels), p.v, 3));
        }

        [Fact]
        public void BrakesCapTheSpeedAtTheirSpeedWithoutPushing()
        {
            var scene = Build(0f, "Brakes", "Brakes", "Track");
            float from = CurveStart(scene, 2) + scene.train.StartDistance, cap = Speed(SegmentType.Brakes);

            var onBrakes = Run(scene, 8f).Where(p => p.d > from).ToList();

            // Top speed lies between 75% of the cap and the cap, and some sample falls below 80%
            // of it.
            Assert.InRange(onBrakes.Max(p => p.v), cap * 0.75f, cap + 1e-4f);
            Assert.True(onBrakes.Min(p => p.v) < cap * 0.8f);
        }

        [Theory]
        [InlineData(0f, false)]
        [InlineData(50f, true)]
        public void AnOpenTrackStopsTheRunAtItsEndOrBackAtTheStation(float climb, bool rollsBack)
        {
            var scene = Build(climb, "Track");
            var train = scene.train;
            // A 50 degree climb rolls the train back to StartDistance; a flat track runs to the
            // spline's length less noseLength.
            float stop = rollsBack ? train.StartDistance : scene.track.Spline.GetLength() - train.noseLength;

            var run = Run(scene, 10f);

            Assert.False(train.IsRunning);
            // Once stopped the train sits back at StartDistance, so the final recorded sample,
            // within 0.03, shows where the run ended.
            Assert.Equal(train.StartDistance, train.Distance, 3);
            Assert.InRange(run[^1].d, stop - 0.03f, stop + 0.03f);
        }
    }
}
