/*
 * Binds the InGame BntDef button: CreateInstance builds one, and its constructor creates the
 * DefMode controller, held in m_DefMode.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntDef : GButton
    {
        public const string URL = "ui://InGame/BntDef";

        public Controller m_DefMode;

        public static UI_BntDef CreateInstance()
        {
            return new UI_BntDef();
        }

        public UI_BntDef()
        {
            m_DefMode = AddController("DefMode", 12);
        }
    }
}
