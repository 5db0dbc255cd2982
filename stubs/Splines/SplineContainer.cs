// Stand-in for UnityEngine.Splines SplineContainer (com.unity.splines): one Spline on a GameObject, evaluated in world space.
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public class SplineContainer : MonoBehaviour
    {
        Spline m_Spline = new Spline();

        /// <summary>The container's spline; never null.</summary>
        public Spline Spline
        {
            get => m_Spline;
            set => m_Spline = value ?? new Spline();
        }

        /// <summary>SplineUtility.Evaluate, carried from the container's space into world space.</summary>
        public bool Evaluate(float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            bool result = m_Spline.Evaluate(t, out position, out tangent, out upVector);
            var tr = transform;
            position = tr.TransformPoint(position);
            tangent = tr.localToWorldMatrix.MultiplyVector(tangent);
            upVector = tr.TransformDirection(upVector);
            return result;
        }
    }
}
