/*
 * Binds the InGame NpcInfoListItem label, which adds only a Mode controller, held in m_Mode, to
 * GLabel.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcInfoListItem : GLabel
    {
        public const string URL = "ui://InGame/NpcInfoListItem";

        public Controller m_Mode;

        public static UI_NpcInfoListItem CreateInstance()
        {
            return new UI_NpcInfoListItem();
        }

        public UI_NpcInfoListItem()
        {
            m_Mode = AddController("Mode", 12);
        }
    }
}
