/*
 * Binds the InGame Fengshui component, which has a single controller, Fs, held in m_Fs.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Fengshui : GComponent
    {
        public const string URL = "ui://InGame/Fengshui";

        public Controller m_Fs;

        public static UI_Fengshui CreateInstance()
        {
            return new UI_Fengshui();
        }

        public UI_Fengshui()
        {
            m_Fs = AddController("Fs", 12);
        }
    }
}
