/*
 * Binds the InGame InfoListItem label, which adds only a Mode controller, held in m_Mode, to
 * GLabel.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_InfoListItem : GLabel
    {
        public const string URL = "ui://InGame/InfoListItem";

        public Controller m_Mode;

        public static UI_InfoListItem CreateInstance()
        {
            return new UI_InfoListItem();
        }

        public UI_InfoListItem()
        {
            m_Mode = AddController("Mode", 12);
        }
    }
}
