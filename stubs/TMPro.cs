// Stand-in for TextMesh Pro (TMPro): text components that hold text, colour and a visible-character count, and an input field.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        string content = "";

        public string text { get => content; set => content = value ?? ""; }
        // How many characters of text are shown (the Text Animator typewriter reveals with it).
        public int maxVisibleCharacters { get; set; } = 99999;

        public void SetText(string sourceText) => text = sourceText;
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        string content = "";

        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();

        public string text
        {
            get => content;
            set
            {
                value ??= "";
                if (value == content) return;
                content = value;
                onValueChanged.Invoke(value);
            }
        }

        // Gives the field the focus.
        public void ActivateInputField() => Select();
    }
}
