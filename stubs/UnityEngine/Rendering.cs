// Stand-in for UnityEngine.Rendering's IndexFormat (Mesh.indexFormat) and ShadowCastingMode (Renderer).
namespace UnityEngine.Rendering;

public enum IndexFormat { UInt16, UInt32 }
public enum ShadowCastingMode { Off, On }
