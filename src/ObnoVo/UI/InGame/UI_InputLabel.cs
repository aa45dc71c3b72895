/*
 * Binds the InGame InputLabel, a label whose title child is a GTextInput, so the title is editable
 * input text.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_InputLabel : GLabel
    {
        public const string URL = "ui://InGame/InputLabel";

        public GTextInput m_title;

        public static UI_InputLabel CreateInstance()
        {
            return new UI_InputLabel();
        }

        public UI_InputLabel()
        {
            AddChild(m_title = new GTextInput()).name = "title";
        }
    }
}
