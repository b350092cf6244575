// Stand-in for TextMesh Pro's text components (Unity package, not rebuilt): a UI graphic that holds
// its text (colour comes from Graphic); nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_text = "";

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
