// Stand-in for TextMesh Pro (Unity package): the UI text component and the input validator base.
using UnityEngine;

namespace TMPro
{
    /// <summary>UI text. The rendered size is estimated: each character is half the font size wide.</summary>
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        private const float FontSize = 36f;
        private string _text = "";

        public string text
        {
            get { return _text; }
            set { _text = value ?? ""; }
        }

        public Vector2 GetRenderedValues()
        {
            int length = _text.Length;
            return length == 0 ? Vector2.zero : new Vector2(0.5f * FontSize * length, FontSize);
        }
    }

    /// <summary>Base of the input field's custom validators (a ScriptableObject in Unity).</summary>
    public abstract class TMP_InputValidator
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
