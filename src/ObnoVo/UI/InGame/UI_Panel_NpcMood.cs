/*
 * Builds a panel holding a UI_FlagProgressBar and a list whose default item is UI_InfoListItem.
 * The list is created empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Panel_NpcMood : GComponent
    {
        public const string URL = "ui://InGame/Panel_NpcMood";

        public UI_FlagProgressBar m_n76;
        public GList m_n77;

        public static UI_Panel_NpcMood CreateInstance()
        {
            return new UI_Panel_NpcMood();
        }

        public UI_Panel_NpcMood()
        {
            AddChild(m_n76 = UI_FlagProgressBar.CreateInstance()).name = "n76";
            AddChild(m_n77 = new GList { defaultItem = UI_InfoListItem.URL }).name = "n77";
        }
    }
}
