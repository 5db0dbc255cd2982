using UnityEngine;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// The rules a constrained segment keeps to: it runs straight from its start along the start's
    /// heading, both ends facing the same way, its pitch within the type's limits and without roll.
    /// </summary>
    public static class SegmentConstraints
    {
        /// <summary>Shortest a constrained section is pulled or pushed to, as a multiple of tangentScale, in meters.</summary>
        const float k_MinLengthPerTangentScale = 0.3f;

        /// <summary>Keeps the heading, clamps the pitch to the rule's limits and drops the roll.</summary>
        public static Quaternion ClampAngles(Quaternion rotation, SegmentTypeInfo rule)
        {
            Vector3 forward = rotation * Vector3.forward;
            float pitch = Mathf.Asin(Mathf.Clamp(forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            pitch = Mathf.Clamp(pitch, rule.minPitch, rule.maxPitch);
            // Unity pitches the nose up for a negative angle about x.
            return LevelGrabTransformer.Flatten(rotation) * Quaternion.Euler(-pitch, 0f, 0f);
        }

        /// <summary>
        /// Puts the free end of a constrained section on the fixed end's line, facing the same way.
        /// With freeIsEnd the free pose is the section's end, ahead of the fixed start; otherwise it
        /// is the start, behind the fixed end. The length along the line is kept, but never below a
        /// short minimum, so the section can't fold back over itself.
        /// </summary>
        public static Pose ConstrainTo(Pose free, Pose fixedPose, SegmentTypeInfo rule, bool freeIsEnd, float tangentScale)
        {
            Vector3 direction = fixedPose.rotation * Vector3.forward;
            float sign = freeIsEnd ? 1f : -1f;
            float length = Vector3.Dot(free.position - fixedPose.position, direction) * sign;
            length = Mathf.Max(length, k_MinLengthPerTangentScale * tangentScale);
            return new Pose(fixedPose.position + direction * (length * sign), fixedPose.rotation);
        }

        /// <summary>
        /// Where a grabbed arrow may go. Ending a constrained section, it slides along the line of
        /// that section's start; starting one, it turns only within that section's limits, and the
        /// section's end is pulled along after it.
        /// </summary>
        public static Pose Constrain(Pose pose, SegmentTypeInfo rule, Pose start, SegmentTypeInfo endRule, Pose end, float tangentScale)
        {
            if (rule != null && rule.Constrained)
                return ConstrainTo(pose, start, rule, true, tangentScale);
            if (endRule != null && endRule.Constrained)
                pose.rotation = ClampAngles(pose.rotation, endRule);
            return pose;
        }
    }
}
