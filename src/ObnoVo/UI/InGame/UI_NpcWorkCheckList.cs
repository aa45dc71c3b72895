/*
 * Builds a component with a Die controller, a list whose default item is UI_NpcWorkCheckbox, a
 * text field and a UI_ComboBox. The list starts empty. UI_WindowNpcWork uses this class's URL as
 * the default item of its own list.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcWorkCheckList : GComponent
    {
        public const string URL = "ui://InGame/NpcWorkCheckList";

        public Controller m_Die;
        public GList m_n13;
        public GTextField m_n14;
        public UI_ComboBox m_n17;

        public static UI_NpcWorkCheckList CreateInstance()
        {
            return new UI_NpcWorkCheckList();
        }

        public UI_NpcWorkCheckList()
        {
            m_Die = AddController("Die", 12);
            AddChild(m_n13 = new GList { defaultItem = UI_NpcWorkCheckbox.URL }).name = "n13";
            AddChild(m_n14 = new GTextField()).name = "n14";
            AddChild(m_n17 = UI_ComboBox.CreateInstance()).name = "n17";
        }
    }
}
