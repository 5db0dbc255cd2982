// Stand-in for TextMeshPro (TMPro): text components that only hold their text and look; nothing is rendered.
using UnityEngine;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left, Center, Right
    }

    /// <summary>Base of the text components: what the text says and how it is drawn.</summary>
    public abstract class TMP_Text : MonoBehaviour
    {
        [field: SerializeField] public string text { get; set; } = "";
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;
        [field: SerializeField] public float fontSize { get; set; } = 36f;

        /// <summary>The object's transform, which is a RectTransform for the text components.</summary>
        public RectTransform rectTransform => transform as RectTransform;
    }

    /// <summary>World-space text.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : TMP_Text
    {
    }
}
