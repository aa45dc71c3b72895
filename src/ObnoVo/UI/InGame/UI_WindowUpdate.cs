/*
 * Builds a small window from a frame and one text field, with a Mode controller created first
 * through the same AddController overload and argument that other windows use.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowUpdate : GComponent
    {
        public const string URL = "ui://InGame/WindowUpdate";

        public Controller m_Mode;
        public UI_WindowFrame m_frame;
        public GTextField m_n175;

        public static UI_WindowUpdate CreateInstance()
        {
            return new UI_WindowUpdate();
        }

        public UI_WindowUpdate()
        {
            m_Mode = AddController("Mode", 12);
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_n175 = new GTextField()).name = "n175";
        }
    }
}
