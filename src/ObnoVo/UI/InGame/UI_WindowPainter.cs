/*
 * Builds a window with a GGraph named Center, a UI_WindowFrame, a list, three buttons and a text
 * field, each stored in a field and named to match. The n25 list is created without a defaultItem
 * and left empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowPainter : GComponent
    {
        public const string URL = "ui://InGame/WindowPainter";

        public GGraph m_Center;
        public UI_WindowFrame m_frame;
        public GList m_n25;
        public GButton m_n51;
        public GButton m_n56;
        public GButton m_n62;
        public GTextField m_n63;

        public static UI_WindowPainter CreateInstance()
        {
            return new UI_WindowPainter();
        }

        public UI_WindowPainter()
        {
            AddChild(m_Center = new GGraph()).name = "Center";
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_n25 = new GList()).name = "n25";
            AddChild(m_n51 = new GButton()).name = "n51";
            AddChild(m_n56 = new GButton()).name = "n56";
            AddChild(m_n62 = new GButton()).name = "n62";
            AddChild(m_n63 = new GTextField()).name = "n63";
        }
    }
}
