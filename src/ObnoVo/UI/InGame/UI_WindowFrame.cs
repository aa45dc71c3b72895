/*
 * Defines the frame label used by the window classes here. It adds one button child named n5 to
 * each instance.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowFrame : GLabel
    {
        public const string URL = "ui://InGame/WindowFrame";

        public GButton m_n5;

        public static UI_WindowFrame CreateInstance()
        {
            return new UI_WindowFrame();
        }

        public UI_WindowFrame()
        {
            AddChild(m_n5 = new GButton()).name = "n5";
        }
    }
}
