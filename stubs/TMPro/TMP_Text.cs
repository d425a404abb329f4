// Stand-in for TextMesh Pro's TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_SubMeshUI and TMP_FontAsset: keep the text
// and its settings; sizes are estimated (a character is fontSize × 0.5 wide, a line fontSize high); nothing is drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex RichTextTag = new Regex("<[^<>]*>");

        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float paragraphSpacing { get; set; }
        public Vector4 margin { get; set; }

        // Visible characters: the text without rich-text tags.
        private string VisibleText => Visible(m_text);

        private string Visible(string text) => richText ? RichTextTag.Replace(text ?? string.Empty, string.Empty) : text ?? string.Empty;

        private float CharWidth => fontSize * 0.5f;

        // The width lines wrap at, or infinity when wrapping is off or the rect has no width.
        private float WrapWidth
        {
            get
            {
                var rt = rectTransform;
                var width = rt != null ? rt.rect.width - margin.x - margin.z : 0f;
                return enableWordWrapping && width > 0f ? width : float.PositiveInfinity;
            }
        }

        private Vector2 Measure(string visible, float wrapWidth)
        {
            if (visible.Length == 0)
            {
                return new Vector2(0f, 0f);
            }
            var perLine = float.IsPositiveInfinity(wrapWidth) ? int.MaxValue : Math.Max(1, (int)(wrapWidth / CharWidth));
            var widest = 0;
            var lines = 0;
            foreach (var line in visible.Split('\n'))
            {
                var length = line.TrimEnd('\r').Length;
                lines += Math.Max(1, (length + perLine - 1) / perLine);
                widest = Math.Max(widest, Math.Min(length, perLine));
            }
            return new Vector2(widest * CharWidth, lines * fontSize);
        }

        // The size the text takes inside its rect, wrapped at the rect's width.
        public Vector2 GetRenderedValues()
        {
            return Measure(VisibleText, WrapWidth);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_SubMeshUI : MaskableGraphic
    {
    }
}
