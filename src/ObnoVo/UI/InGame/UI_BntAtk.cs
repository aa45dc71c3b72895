/*
 * Binds the InGame BntAtk button: CreateInstance builds one, and its constructor creates the
 * AtkMode controller, held in m_AtkMode.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntAtk : GButton
    {
        public const string URL = "ui://InGame/BntAtk";

        public Controller m_AtkMode;

        public static UI_BntAtk CreateInstance()
        {
            return new UI_BntAtk();
        }

        public UI_BntAtk()
        {
            m_AtkMode = AddController("AtkMode", 12);
        }
    }
}
