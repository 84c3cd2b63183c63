// Stand-in for TextMesh Pro (namespace TMPro), written from the game's calls: the text components hold their text,
// font and colour and draw nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // A font; Resources.Load gives a blank one, named after its file.
    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_Text : Graphic
    {
        public virtual string text { get; set; } = "";

        public TMP_FontAsset font { get; set; }

        // The text is the characters up to the first '\0' (or the whole array).
        public void SetCharArray(char[] sourceText)
        {
            if (sourceText == null)
            {
                text = "";
                return;
            }
            int length = System.Array.IndexOf(sourceText, '\0');
            text = new string(sourceText, 0, length < 0 ? sourceText.Length : length);
        }
    }

    // The UI text, under a Canvas.
    public class TextMeshProUGUI : TMP_Text { }

    // The text in the world, among the sprites.
    public class TextMeshPro : TMP_Text { }
}
