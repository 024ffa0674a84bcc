// Stand-in for TextMesh Pro's text components (TMPro.TMP_Text, TextMeshProUGUI) and TMP_FontAsset:
// they keep the text, font and colour set on them and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string _text = "";
        private TMP_FontAsset _font;

        public virtual string text
        {
            get { return _text; }
            set { _text = value; }
        }

        public TMP_FontAsset font
        {
            get { return _font; }
            set { _font = value; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }
}
