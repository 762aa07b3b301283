// Part of the stand-in for the Unity engine: UI graphics (Graphic, Text, Image, RawImage), kept as state, not drawn.
using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }

        // Estimate: a character is half the font size wide, lines wrap at the rect's width, a line is 1.15 font sizes high.
        public virtual float preferredHeight
        {
            get
            {
                if (m_text.Length == 0) return 0;
                float w = rectTransform.rect.width, cw = fontSize * 0.5f;
                int lines = 0;
                foreach (var l in Regex.Replace(m_text, "</?(b|i|size|color)(=[^>]*)?>", "").Split('\n'))
                    lines += w > 0 ? Math.Max(1, (int)Math.Ceiling(l.Length * cw / w)) : 1;
                return lines * fontSize * 1.15f;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        float m_fillAmount = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_fillAmount; set => m_fillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
