using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Splines;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// A train of cars running along a track spline. The lead car is at the front and the others
    /// follow at a fixed spacing.
    ///
    /// Each car is placed by two wheel assemblies spaced <see cref="bogieSpacing"/> apart, so the car
    /// points along the rail and tilts with the slope.
    ///
    /// Motion is a single integrator advancing a distance along the spline: gravity along the average
    /// slope under the cars, rolling resistance, air drag, and the settings of the track sections the
    /// cars are on (chain lift, launch, friction wheels, brakes). While the train is not running it
    /// stays at the station.
    ///
    /// <see cref="ToggleRun"/> starts a run, or stops the one under way; reaching the end of an open
    /// track, or rolling back to the station, also stops it. <see cref="launchSpeed"/> is the speed the
    /// train leaves the station at.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(200)]
    public class TrackTrain : MonoBehaviour
    {
        public SplineContainer track;

        [Header("Physics")]
        [Tooltip("Speed the train leaves the station at, in meters per second.")]
        [FormerlySerializedAs("speed")]
        public float launchSpeed = 0.6f;
        [Tooltip("Gravity in m/s². The track is roughly a 1:16 model, so 9.81 / 16 makes the motion look full-size.")]
        public float gravity = 9.81f / 16f;
        [Tooltip("Rolling resistance coefficient (fraction of the train's weight). Real coasters are around 0.01 to 0.03.")]
        [Range(0f, 0.2f)]
        public float rollingResistance = 0.015f;
        [Tooltip("Air drag: deceleration = drag × speed², per meter.")]
        [Min(0f)]
        public float airDrag = 0.003f;
        [Tooltip("Largest physics step, in seconds. Frames longer than this are split into smaller steps.")]
        [Min(0.001f)]
        public float maxStep = 1f / 120f;
        [Tooltip("Number of cars. A changed count is rebuilt when Play starts.")]
        [Min(1)]
        public int carCount = 4;
        [Tooltip("Distance between neighbouring car centers, in meters. Must match the models' couplers.")]
        public float carSpacing = 0.17f;
        [Tooltip("Distance between a car's front and rear wheel assemblies, in meters.")]
        public float bogieSpacing = 0.12f;
        [Tooltip("How far the lead car's nose reaches ahead of its center, in meters.")]
        public float noseLength = 0.11f;
        [Tooltip("How far each car reaches behind its center (rear coupler included), in meters.")]
        public float tailLength = 0.088f;
        [Tooltip("Offset along the track's up direction, in meters.")]
        public float heightOffset = 0f;

        [Header("Cars")]
        [Tooltip("Model for the front car (with the nose).")]
        public GameObject leadCarPrefab;
        [Tooltip("Model for every car after the first.")]
        public GameObject carPrefab;

        public List<Transform> cars = new List<Transform>();

        public event Action<bool> RunningChanged;

        float m_Distance = -1f;
        float m_Velocity;
        bool m_Running;
        TrackSplineConnector m_Connector;
        readonly List<float> m_CurveEnds = new List<float>();
        readonly List<SegmentSettings> m_CurveSettings = new List<SegmentSettings>();

        public bool IsRunning => m_Running;
        public float Distance => m_Distance;
        public float Velocity => m_Velocity;

        /// <summary>
        /// Station position of the lead car's center: far enough along that the last car's tail sits
        /// at the start of the track.
        /// </summary>
        public float StartDistance => (carCount - 1) * carSpacing + tailLength;

        void Start()
        {
            if (Application.isPlaying && CarsNeedRebuild())
                RebuildCars();
        }

        bool CarsNeedRebuild()
        {
            if (cars.Count != carCount)
                return true;
            foreach (var c in cars)
            {
                if (c == null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Destroys the existing cars and instantiates the car models. No scale is forced on them.
        /// </summary>
        public void RebuildCars()
        {
            foreach (var c in cars)
            {
                if (c == null)
                    continue;
                if (Application.isPlaying)
                    Destroy(c.gameObject);
                else
                    DestroyImmediate(c.gameObject);
            }
            cars.Clear();

            for (int i = 0; i < carCount; i++)
            {
                var prefab = i == 0 || carPrefab == null ? leadCarPrefab : carPrefab;
                if (prefab == null)
                    break;
                var c = Instantiate(prefab, transform).transform;
                c.name = "Car " + (i + 1);
                cars.Add(c);
            }
        }

        /// <summary>Sets the train off from the station.</summary>
        public void StartRun()
        {
            if (m_Running)
                return;
            ResetToStart();
            m_Velocity = launchSpeed;
            m_Running = true;
            RunningChanged?.Invoke(true);
        }

        /// <summary>
        /// Brings the train to a stop and back to the station.
        /// </summary>
        public void StopRun()
        {
            ResetToStart();
            m_Velocity = 0f;
            if (!m_Running)
                return;
            m_Running = false;
            RunningChanged?.Invoke(false);
        }

        /// <summary>Starts a run, or stops the one under way.</summary>
        public void ToggleRun()
        {
            if (m_Running)
                StopRun();
            else
                StartRun();
        }

        void LateUpdate()
        {
            if (track == null || cars.Count == 0)
                return;
            var spline = track.Spline;
            if (spline == null || spline.Count < 2)
                return;
            float length = spline.GetLength();
            if (length <= 0.0001f)
                return;

            // Editing never drops the train down a built or half-built rail: at rest it stays at the
            // station, so moving pieces around does not send it down the track.
            if (!Application.isPlaying || !m_Running || m_Distance < 0f)
            {
                ResetToStart();
                m_Velocity = 0f;
            }
            else
            {
                Simulate(spline, length, Time.deltaTime);
            }

            for (int i = 0; i < cars.Count; i++)
            {
                if (cars[i] != null)
                    PlaceCar(cars[i], m_Distance - i * carSpacing, spline, length);
            }
        }

        void Simulate(Spline spline, float length, float deltaTime)
        {
            CacheSegments(spline);
            // Frames are split into equal steps no longer than maxStep, for example a 0.05 s frame
            // with maxStep 1/120 gives 6 steps of about 0.0083 s. A zero delta still runs one step
            // of length zero.
            int steps = Mathf.Max(1, Mathf.CeilToInt(deltaTime / maxStep));
            float h = deltaTime / steps;
            // StopRun inside a step clears m_Running, so the remaining steps of the frame are
            // skipped.
            for (int s = 0; s < steps && m_Running; s++)
            {
                float sine = 0f;
                for (int i = 0; i < cars.Count; i++)
                {
                    Evaluate(spline, m_Distance - i * carSpacing, length, out _, out _, out var tangent);
                    sine += tangent.y;
                }
                // The sine of the slope is averaged over every car, so a train straddling a crest
                // feels the mean grade rather than the lead car's alone.
                sine /= cars.Count;
                float slide = -gravity * sine;
                // Rolling resistance scales with the normal force, gravity times the cosine of the
                // slope, derived here from the averaged sine.
                float rolling = rollingResistance * gravity * Mathf.Sqrt(Mathf.Max(0f, 1f - sine * sine));
                // When the train is at rest and the slope cannot overcome rolling resistance, it
                // sticks in place instead of creeping back and forth.
                if (Mathf.Abs(m_Velocity) < 0.001f && Mathf.Abs(slide) <= rolling)
                {
                    m_Velocity = 0f;
                }
                else
                {
                    // From rest, resistance opposes the direction gravity pulls. Once the train is
                    // moving, it opposes the motion.
                    float direction = Mathf.Abs(m_Velocity) < 0.001f ? Mathf.Sign(slide) : Mathf.Sign(m_Velocity);
                    float acceleration = slide - direction * rolling
                        - airDrag * m_Velocity * Mathf.Abs(m_Velocity);
                    m_Velocity += acceleration * h;
                }

                // Section effects are applied after the natural forces, so a chain lift's floor or
                // a brake's cap has the last word on the step's speed.
                m_Velocity = ApplySegments(length, m_Velocity, h);
                m_Distance += m_Velocity * h;
                // A closed loop wraps around. An open track stops the run once the nose reaches
                // the end, or once the train rolls backwards past the station.
                if (spline.Closed)
                    m_Distance = Mathf.Repeat(m_Distance, length);
                else if (m_Distance + noseLength >= length)
                    StopRun();
                else if (m_Distance <= StartDistance && m_Velocity < 0f)
                    StopRun();
            }
        }

        // The spline's curve lengths and each curve's section settings, gathered once per frame rather
        // than looked up in every physics step.
        void CacheSegments(Spline spline)
        {
            if (m_Connector == null)
                m_Connector = track.GetComponent<TrackSplineConnector>();
            // An open spline with n knots has n-1 curves, and a closed one has n, because the last
            // knot joins the first.
            int curves = spline.Closed ? spline.Count : spline.Count - 1;
            m_CurveEnds.Clear();
            m_CurveSettings.Clear();
            float end = 0f;
            for (int i = 0; i < curves; i++)
            {
                end += spline.GetCurveLength(i);
                m_CurveEnds.Add(end);
                // Without a connector every curve gets the default settings.
                m_CurveSettings.Add(m_Connector != null ? m_Connector.GetCurveSettings(i) : default);
            }
        }

        SegmentSettings SegmentAt(float distance, float length)
        {
            distance = track.Spline.Closed ? Mathf.Repeat(distance, length) : Mathf.Clamp(distance, 0f, length);
            for (int i = 0; i < m_CurveEnds.Count; i++)
            {
                // Each curve end is cumulative, so the first end greater than the distance names
                // the curve. A distance equal to the full length falls through to the last curve.
                if (distance < m_CurveEnds[i])
                    return m_CurveSettings[i];
            }
            return m_CurveSettings.Count > 0 ? m_CurveSettings[m_CurveSettings.Count - 1] : default;
        }

        float ApplySegments(float length, float velocity, float h)
        {
            // Each car is weighed at its own place on the rail, and a section's force is shared among
            // the cars. A chain lift holds the train at its speed while any car is on it.
            float workShare = 1f / cars.Count;
            float chainFloor = float.NegativeInfinity;
            for (int i = 0; i < cars.Count; i++)
            {
                var settings = SegmentAt(m_Distance - i * carSpacing, length);
                // Speeds and forces are divided by 16 to match the 1:16 model scale also used for
                // gravity.
                float speed = settings.speed / 16f;
                float workForce = settings.force / 16f * h * workShare;
                switch (settings.type)
                {
                    case SegmentType.ChainLift:
                        chainFloor = Mathf.Max(chainFloor, speed);
                        break;
                    case SegmentType.Launch:
                        if (velocity < speed)
                            velocity = Mathf.Min(velocity + workForce, speed);
                        break;
                    case SegmentType.FrictionWheels:
                        // Friction wheels pull the speed toward their target from either side, by
                        // at most their share of force per step.
                        velocity = Mathf.MoveTowards(velocity, speed, workForce);
                        break;
                    case SegmentType.Brakes:
                        if (Mathf.Abs(velocity) > speed)
                            velocity = Mathf.Sign(velocity) * Mathf.Max(Mathf.Abs(velocity) - workForce, speed);
                        break;
                }
            }
            // The chain floor is negative infinity unless some car is on a chain lift, in which
            // case the train is never slower than the fastest chain's speed.
            return Mathf.Max(velocity, chainFloor);
        }

        public void ResetToStart()
        {
            float length = track != null && track.Spline != null ? track.Spline.GetLength() : 0f;
            // On a track shorter than the train, the lead car is pulled back so its nose stays 1
            // mm short of the end. The distance is never negative, and it is zero with no track.
            m_Distance = Mathf.Min(StartDistance, Mathf.Max(0f, length - noseLength - 0.001f));
        }

        void PlaceCar(Transform car, float distance, Spline spline, float length)
        {
            float half = bogieSpacing * 0.5f;

            // The two wheel positions set the heading, so the car points where it is going.
            Evaluate(spline, distance + half, length, out var pFront, out var upFront, out var tangentFront);
            Evaluate(spline, distance - half, length, out var pRear, out var upRear, out _);
            var forward = pFront - pRear;
            // If the two wheel points coincide, for example both clamped to an open end, the
            // tangent at the front point is used instead.
            forward = forward.sqrMagnitude > 1e-8f ? forward.normalized : tangentFront;

            // Up is the track's up averaged over the two wheel assemblies.
            var up = upFront + upRear;
            up = up.sqrMagnitude > 1e-8f ? up.normalized : Vector3.up;

            Vector3 center = (pFront + pRear) * 0.5f;
            car.SetPositionAndRotation(center + up * heightOffset, Quaternion.LookRotation(forward, up));
        }

        void Evaluate(Spline spline, float distance, float length,
                      out Vector3 position, out Vector3 up, out Vector3 tangent)
        {
            // Distances past the ends wrap on a closed spline and clamp on an open one, so cars
            // hanging off the track pile up at the end point.
            distance = spline.Closed ? Mathf.Repeat(distance, length) : Mathf.Clamp(distance, 0f, length);
            float t = SplineUtility.ConvertIndexUnit(spline, distance, PathIndexUnit.Distance, PathIndexUnit.Normalized);
            track.Evaluate(t, out var p, out var tan, out var u);
            position = p;
            // Zero-length vectors fall back to the world axes so that normalize never divides by
            // zero.
            up = math.lengthsq(u) > 1e-8f ? (Vector3)math.normalize(u) : Vector3.up;
            tangent = math.lengthsq(tan) > 1e-8f ? (Vector3)math.normalize(tan) : Vector3.forward;
        }
    }
}
