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

    /// <summary>How a section is shaped.</summary>
    public enum TrackStyle
    {
        HalfPipe,
        BM
    }
}
