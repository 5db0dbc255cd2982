using UnityEngine;

namespace BrameNix.CoasterCreator
{
    /// <summary>How a track section is built and what it does to a passing train.</summary>
    public enum SegmentType
    {
        /// <summary>
        /// The order must match the button and icon order on the palette.
        /// </summary>
        Track,
        ChainLift,
        Brakes,
        FrictionWheels,
        Launch
    }

    /// <summary>
    /// One setting's slider: its limits and the value a new segment starts with. A range with no
    /// room between its limits is a setting the type does not have.
    /// </summary>
    [System.Serializable]
    public struct SettingRange
    {
        public float min;
        public float max;
        public float defaultValue;

        public SettingRange(float min, float max, float defaultValue)
        {
            this.min = min;
            this.max = max;
            this.defaultValue = defaultValue;
        }

        public bool Exists => max > min;
    }

    /// <summary>A segment's type and its settings, in full-scale m/s and m/s².</summary>
    [System.Serializable]
    public struct SegmentSettings
    {
        public SegmentType type;
        public float speed;
        public float force;

        /// <summary>The type with its table row's default settings.</summary>
        public static SegmentSettings Default(SegmentType type)
        {
            SegmentTypeInfo rule = SegmentTypes.Get(type);
            return new SegmentSettings { type = type, speed = rule.speed.defaultValue, force = rule.force.defaultValue };
        }
    }

    /// <summary>
    /// What a type is called, which settings it has, and the rule it keeps to. A constrained section
    /// runs straight, its pitch within minPitch and maxPitch (degrees, positive climbs), without roll.
    /// </summary>
    public class SegmentTypeInfo
    {
        public string name;
        public SettingRange speed;
        public SettingRange force;
        public float minPitch;
        public float maxPitch;

        public bool Constrained { get; set; }
        public bool HasSettings => speed.Exists || force.Exists;
    }

    /// <summary>The table of segment types: one row per type, in enum order.</summary>
    public static class SegmentTypes
    {
        public static readonly SegmentType[] All =
        {
            SegmentType.Track, SegmentType.ChainLift, SegmentType.Brakes, SegmentType.FrictionWheels, SegmentType.Launch
        };

        static readonly SegmentTypeInfo[] k_Table =
        {
            new SegmentTypeInfo { name = "Track" },
            // Holds the train at a crawl up the climb.
            new SegmentTypeInfo { name = "Chain lift", speed = new SettingRange(1f, 8f, 3f),
                Constrained = true, minPitch = 10f, maxPitch = 50f },
            // Slows a train arriving at launch speed (9.6 m/s full-scale) down to its speed.
            new SegmentTypeInfo { name = "Brakes", speed = new SettingRange(0f, 10f, 2f), force = new SettingRange(1f, 40f, 20f),
                Constrained = true },
            new SegmentTypeInfo { name = "Friction wheels", speed = new SettingRange(0f, 10f, 4f), force = new SettingRange(1f, 20f, 8f),
                Constrained = true, minPitch = -5f, maxPitch = 5f },
            // Pushes the train well past launch speed.
            new SegmentTypeInfo { name = "Launch", speed = new SettingRange(5f, 30f, 16f), force = new SettingRange(5f, 60f, 25f),
                Constrained = true, maxPitch = 20f },
        };

        public static SegmentTypeInfo Get(SegmentType type) => k_Table[(int)type];
    }
}
