/*
 * Binds the InGame LoadLable label, which has one plain GButton child, named n113 and held in
 * m_n113.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_LoadLable : GLabel
    {
        public const string URL = "ui://InGame/LoadLable";

        public GButton m_n113;

        public static UI_LoadLable CreateInstance()
        {
            return new UI_LoadLable();
        }

        public UI_LoadLable()
        {
            AddChild(m_n113 = new GButton()).name = "n113";
        }
    }
}
