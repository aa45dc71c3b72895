/*
 * Builds a window with a Mode controller, a UI_WindowFrame, three text inputs and two buttons.
 * Button n100 is made a check button inline through an object initializer, so each click toggles
 * its selection. n99 keeps the default mode.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowBug : GComponent
    {
        public const string URL = "ui://InGame/WindowBug";

        public Controller m_Mode;
        public UI_WindowFrame m_frame;
        public GButton m_n100;
        public GTextInput m_n97;
        public GTextInput m_n98;
        public GButton m_n99;
        public GTextInput m_nLIanxi;

        public static UI_WindowBug CreateInstance()
        {
            return new UI_WindowBug();
        }

        public UI_WindowBug()
        {
            m_Mode = AddController("Mode", 12);
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_n100 = new GButton { mode = ButtonMode.Check }).name = "n100";
            AddChild(m_n97 = new GTextInput()).name = "n97";
            AddChild(m_n98 = new GTextInput()).name = "n98";
            AddChild(m_n99 = new GButton()).name = "n99";
            AddChild(m_nLIanxi = new GTextInput()).name = "nLIanxi";
        }
    }
}
