/*
 * Holds a single graph child named Hole inside an otherwise empty component, reached through
 * m_Hole.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowTeachMask : GComponent
    {
        public const string URL = "ui://InGame/WindowTeachMask";

        public GGraph m_Hole;

        public static UI_WindowTeachMask CreateInstance()
        {
            return new UI_WindowTeachMask();
        }

        public UI_WindowTeachMask()
        {
            AddChild(m_Hole = new GGraph()).name = "Hole";
        }
    }
}
