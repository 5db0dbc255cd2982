// Stand-in for UnityEngine.Splines TangentMode, BezierTangent, SplineModification and PathIndexUnit (com.unity.splines).
namespace UnityEngine.Splines
{
    public enum TangentMode { Mirrored }

    public enum BezierTangent { Out }

    public enum SplineModification { Default, ClosedModified, KnotModified, KnotInserted }

    public enum PathIndexUnit { Distance, Normalized, Knot }
}
