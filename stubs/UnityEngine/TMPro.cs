// Stand-in for TextMeshPro's TMPro components; not the real TextMeshPro. Text is stored, not drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
