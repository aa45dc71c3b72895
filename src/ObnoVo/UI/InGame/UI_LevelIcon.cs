/*
 * Binds the InGame LevelIcon component, which holds a single Level controller in m_Level and adds
 * no children.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_LevelIcon : GComponent
    {
        public const string URL = "ui://InGame/LevelIcon";

        public Controller m_Level;

        public static UI_LevelIcon CreateInstance()
        {
            return new UI_LevelIcon();
        }

        public UI_LevelIcon()
        {
            m_Level = AddController("Level", 12);
        }
    }
}
