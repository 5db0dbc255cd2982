// Stand-in for UnityEngine's MeshFilter, Renderer, MeshRenderer and Material: they hold what would be drawn
// (mesh, materials, colour, shadow flags); nothing renders.
using UnityEngine.Rendering;

namespace UnityEngine;

public class MeshFilter : Component
{
    [SerializeField] Mesh m_Mesh;

    public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
}

public class Renderer : Component
{
    [SerializeField] bool m_Enabled = true;
    [SerializeField] Material[] m_Materials = new Material[0];
    [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
    [SerializeField] bool m_ReceiveShadows = true;

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
    public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }

    public Material sharedMaterial
    {
        get => m_Materials.Length > 0 ? m_Materials[0] : null;
        set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
    }
}

public class MeshRenderer : Renderer { }

public class Material : Object
{
    public Material() : this("New Material") { }
    public Material(string name) { this.name = name; }
    /// <summary>
    /// Copies only the name and colour of the source; Unity's Material(Material) copy also takes
    /// the source's shader and all its other properties.
    /// </summary>
    public Material(Material source) { name = source.name; color = source.color; }

    public Color color { get; set; } = Color.white;
    internal override Object CloneAsset() => new Material(this);
}
