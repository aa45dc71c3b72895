/*
 * A button subclass that only adds a Mode controller to GButton; it creates no children of its
 * own.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WndBnt_NpcGenerate : GButton
    {
        public const string URL = "ui://InGame/WndBnt_NpcGenerate";

        public Controller m_Mode;

        public static UI_WndBnt_NpcGenerate CreateInstance()
        {
            return new UI_WndBnt_NpcGenerate();
        }

        public UI_WndBnt_NpcGenerate()
        {
            m_Mode = AddController("Mode", 12);
        }
    }
}
