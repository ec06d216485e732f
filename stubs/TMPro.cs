// Stand-in for TextMesh Pro (TMPro): a text component that keeps its text, colour and size.
// Nothing is rendered; the host example prints the texts of active objects instead.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text = string.Empty;
        public float fontSize = 36f;
        Mesh textMesh;

        public float alpha
        {
            get { return color.a; }
            set { color.a = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (textMesh == null) textMesh = new Mesh();
                return textMesh;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
