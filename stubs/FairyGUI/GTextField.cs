// Stands in for FairyGUI's GTextField, GRichTextField and GTextInput: stored text, colour and input settings.
using UnityEngine;

namespace FairyGUI
{
    public class GTextField : GObject
    {
        string _text = string.Empty;
        public Color color = Color.black;

        public override string text { get { return _text; } set { _text = value ?? string.Empty; } }
    }

    public class GRichTextField : GTextField
    {
    }

    public class GTextInput : GTextField
    {
        public string restrict;
    }
}
