/*
 * Binds the InGame BntTarget button, whose constructor only creates the Mode controller, held in
 * m_Mode.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntTarget : GButton
    {
        public const string URL = "ui://InGame/BntTarget";

        public Controller m_Mode;

        public static UI_BntTarget CreateInstance()
        {
            return new UI_BntTarget();
        }

        public UI_BntTarget()
        {
            m_Mode = AddController("Mode", 12);
        }
    }
}
