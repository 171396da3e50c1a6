// Stand-in for the text-rendering asset (namespace TMPro): text components keep their text, colour and
// alignment; nothing is drawn. TMP_Dropdown keeps a selected value.
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right, Justified }

    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TextAlignmentOptions alignment = TextAlignmentOptions.Left;
        public float fontSize = 36f;
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public int value;
    }
}
