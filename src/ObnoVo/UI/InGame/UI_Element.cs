/*
 * Binds the InGame Element component, which has one controller, Fouls, created in the constructor
 * and held in m_Fouls.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Element : GComponent
    {
        public const string URL = "ui://InGame/Element";

        public Controller m_Fouls;

        public static UI_Element CreateInstance()
        {
            return new UI_Element();
        }

        public UI_Element()
        {
            m_Fouls = AddController("Fouls", 12);
        }
    }
}
