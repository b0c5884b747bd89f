// Stand-in for TextMesh Pro's TMPro.TMP_Text and TMPro.TextMeshProUGUI (Unity package): a UI Graphic holding a
// text string; colour and alpha come from Graphic.color. Nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
