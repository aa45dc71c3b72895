/*
 * Defines a label with Mode and TitleMode controllers, a list whose default item is
 * UI_Button_BegIcon, an image named Progress and a title text field. The list is created empty,
 * and each child is reachable by its field or by its name.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ThingHUD : GLabel
    {
        public const string URL = "ui://0xrxw6g7swr650";

        public Controller m_Mode;
        public Controller m_TitleMode;
        public GList m_NeedList;
        public GImage m_Progress;
        public GTextField m_npctitle;

        public static UI_ThingHUD CreateInstance()
        {
            return new UI_ThingHUD();
        }

        public UI_ThingHUD()
        {
            m_Mode = AddController("Mode", 12);
            m_TitleMode = AddController("TitleMode", 12);
            AddChild(m_NeedList = new GList { defaultItem = UI_Button_BegIcon.URL }).name = "NeedList";
            AddChild(m_Progress = new GImage()).name = "Progress";
            AddChild(m_npctitle = new GTextField()).name = "npctitle";
        }
    }
}
