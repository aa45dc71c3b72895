/*
 * Defines a button with three controllers and a level text field. Its URL is the default item of
 * the list inside UI_NpcWorkCheckList.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcWorkCheckbox : GButton
    {
        public const string URL = "ui://InGame/NpcWorkCheckbox";

        public Controller m_HighLight;
        public Controller m_Love;
        public Controller m_VIP;
        public GTextField m_level;

        public static UI_NpcWorkCheckbox CreateInstance()
        {
            return new UI_NpcWorkCheckbox();
        }

        public UI_NpcWorkCheckbox()
        {
            m_HighLight = AddController("HighLight", 12);
            m_Love = AddController("Love", 12);
            m_VIP = AddController("VIP", 12);
            AddChild(m_level = new GTextField()).name = "level";
            // Check mode makes each click toggle the selected state instead of acting as a
            // one-shot press.
            mode = ButtonMode.Check;
        }
    }
}
