// Stand-in for TextMesh Pro's TMPro (TMP_Text, TextMeshProUGUI), not the package's code: the text and its colour, kept
// in serialized fields; the host's `look` shows the text as it reads on screen (rich-text tags removed).
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";

        public virtual string text { get => _text; set => _text = value; }
    }

    public class TextMeshProUGUI : TMP_Text, IHostView
    {
        private static readonly Regex RichTextTag = new Regex("<[^<>]+>");

        string IHostView.HostView()
        {
            if (!IsShown || string.IsNullOrEmpty(text)) return null;
            return $"\"{RichTextTag.Replace(text, "")}\"";
        }
    }
}
