/*
 * Builds a panel with two lists and one UI_FlagProgressBar. Both lists default to
 * UI_NpcInfoListItem entries, and both stay empty until items are added to them.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Panel_NpcFavour : GComponent
    {
        public const string URL = "ui://InGame/Panel_NpcFavour";

        public GList m_n106;
        public GList m_n108;
        public UI_FlagProgressBar m_n93;

        public static UI_Panel_NpcFavour CreateInstance()
        {
            return new UI_Panel_NpcFavour();
        }

        public UI_Panel_NpcFavour()
        {
            AddChild(m_n106 = new GList { defaultItem = UI_NpcInfoListItem.URL }).name = "n106";
            AddChild(m_n108 = new GList { defaultItem = UI_NpcInfoListItem.URL }).name = "n108";
            AddChild(m_n93 = UI_FlagProgressBar.CreateInstance()).name = "n93";
        }
    }
}
