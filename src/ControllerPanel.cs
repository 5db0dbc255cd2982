using TMPro;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace BrameNix.CoasterCreator
{
    /// <summary>
    /// A flat panel held on a controller and touched with the other hand's poke point. Its parts
    /// are built under Content, which faces -z: "in front" is toward -z, and a pressed part sinks
    /// toward +z.
    /// </summary>
    public abstract class ControllerPanel : MonoBehaviour
    {
        public TrackBuilder builder;
        public TrackSegmentSelector selector;

        [Tooltip("The poke point that touches the panel.")]
        public XRPokeInteractor pokeInteractor;

        public Material panelMaterial;
        public Material buttonMaterial;
        public Material accentMaterial;

        [Tooltip("After a touch, the poke point must pull back this far before it can press again, in meters.")]
        [Min(0f)] public float releaseDistance = 0.01f;

        /// <summary>The poke point counts as touching within this distance in front of the surface, in meters.</summary>
        const float k_TouchDistance = 0.003f;

        /// <summary>Font size units to meters for the panel's text.</summary>
        protected const float k_MetersPerPoint = 0.1f;

        /// <summary>Root of everything the panel shows.</summary>
        protected Transform Content { get; private set; }

        /// <summary>Whether Content is shown: by default while the track is being edited.</summary>
        protected virtual bool ShowContent => builder == null || builder.Editing;

        protected virtual void Awake()
        {
            Content = CreateChild(transform, "Content").transform;
        }

        protected virtual void LateUpdate()
        {
            bool show = ShowContent;
            if (Content.gameObject.activeSelf != show) Content.gameObject.SetActive(show);
        }

        /// <summary>A rectangle facing the viewer, z meters in front of the panel.</summary>
        protected Transform CreateQuad(Transform parent, string name, Vector2 center, Vector2 size, float z, Material material)
        {
            var shape = new MeshBuilder();
            Vector2 half = size * 0.5f;
            shape.AddFlatQuad(new Vector3(-half.x, -half.y, 0f), new Vector3(half.x, -half.y, 0f),
                new Vector3(half.x, half.y, 0f), new Vector3(-half.x, half.y, 0f), Vector3.back);
            return CreatePart(parent, name, new Vector3(center.x, center.y, -z), shape, material);
        }

        /// <summary>A round disc facing the viewer, z meters in front of the panel.</summary>
        protected Transform CreateDot(Transform parent, string name, float diameter, float z, Material material)
        {
            const int sides = 16;
            var shape = new MeshBuilder();
            int middle = shape.AddVertex(Vector3.zero, Vector3.back);
            for (int i = 0; i < sides; i++)
            {
                float angle = 2f * Mathf.PI * i / sides;
                shape.AddVertex(new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * (diameter * 0.5f), Vector3.back);
            }
            for (int i = 0; i < sides; i++)
                shape.AddTriangle(middle, middle + 1 + i, middle + 1 + (i + 1) % sides, Vector3.back);
            return CreatePart(parent, name, new Vector3(0f, 0f, -z), shape, material);
        }

        Transform CreatePart(Transform parent, string name, Vector3 position, MeshBuilder shape, Material material)
        {
            var go = CreateChild(parent, name);
            go.transform.localPosition = position;

            var mesh = new Mesh { name = name };
            shape.WriteTo(mesh);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = material;
            return go.transform;
        }

        /// <summary>A line of text in a box of the given size, its letters height meters tall, 2 mm in front of the panel.</summary>
        protected TextMeshPro CreateText(Transform parent, string name, Vector2 position, Vector2 size, float height,
            TextAlignmentOptions alignment)
        {
            var text = CreateChild(parent, name).AddComponent<TextMeshPro>();
            text.rectTransform.localPosition = new Vector3(position.x, position.y, -0.002f);
            text.rectTransform.sizeDelta = size;
            text.fontSize = height / k_MetersPerPoint;
            text.alignment = alignment;
            return text;
        }

        GameObject CreateChild(Transform parent, string name)
        {
            var go = new GameObject(name) { layer = gameObject.layer };
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>The poke point in Content's space, if there is one to touch the panel.</summary>
        protected bool TryGetTip(out Vector3 tip)
        {
            tip = default;
            if (pokeInteractor == null || !pokeInteractor.isActiveAndEnabled)
                return false;

            Transform point = pokeInteractor.attachTransform != null ? pokeInteractor.attachTransform : pokeInteractor.transform;
            tip = Content.InverseTransformPoint(point.position);
            return true;
        }

        /// <summary>Whether the tip touches the surface: within k_TouchDistance in front, and not yet past releaseDistance behind it.</summary>
        protected bool AtSurface(Vector3 tip) => tip.z >= -k_TouchDistance && tip.z <= releaseDistance;

        /// <summary>Whether the tip lies over the rectangle, ignoring its depth.</summary>
        protected static bool Inside(Vector3 tip, Vector2 center, Vector2 size) =>
            Mathf.Abs(tip.x - center.x) <= size.x * 0.5f && Mathf.Abs(tip.y - center.y) <= size.y * 0.5f;
    }
}
