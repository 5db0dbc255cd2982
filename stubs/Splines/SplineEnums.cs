// Stand-in for UnityEngine.Splines TangentMode, BezierTangent, SplineModification and PathIndexUnit (com.unity.splines).
namespace UnityEngine.Splines
{
    public enum TangentMode { AutoSmooth, Linear, Mirrored, Continuous, Broken }

    public enum BezierTangent { In, Out }

    public enum SplineModification { Default, ClosedModified, KnotModified, KnotInserted, KnotRemoved }

    public enum PathIndexUnit { Distance, Normalized, Knot }
}
