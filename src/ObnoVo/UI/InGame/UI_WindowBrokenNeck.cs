/*
 * Builds a window component: three controllers, then a UI_WindowFrame, groups, buttons, elements,
 * text fields and lists added in a fixed order, each kept in a field and given a name. The ps and
 * keyps lists share UI_PracticeSpeedItem as their default item and are pre-filled at the end of
 * the constructor. itemcost defaults to UI_Lable_icon_text and starts empty. The element and
 * cloudelement children are two separate UI_Element instances.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowBrokenNeck : GComponent
    {
        public const string URL = "ui://InGame/WindowBrokenNeck";

        public Controller m_A;
        public Controller m_Mode;
        public Controller m_Select;
        public GGroup m_NeedItem;
        public GGroup m_NeedRes;
        public GButton m_cancel;
        public UI_Element m_cloudelement;
        public UI_Element m_element;
        public UI_WindowFrame m_frame;
        public GList m_itemcost;
        public GList m_keyps;
        public GButton m_n145;
        public GTextField m_n153;
        public GTextField m_n175;
        public GImage m_n217;
        public GProgressBar m_n222;
        public GButton m_n223;
        public GButton m_n226;
        public GTextField m_neckdesc;
        public GTextField m_neckname;
        public GList m_ps;
        public GTextField m_rescost;
        public GTextField m_time;

        public static UI_WindowBrokenNeck CreateInstance()
        {
            return new UI_WindowBrokenNeck();
        }

        public UI_WindowBrokenNeck()
        {
            m_A = AddController("A", 12);
            m_Mode = AddController("Mode", 12);
            m_Select = AddController("Select", 12);
            AddChild(m_NeedItem = new GGroup()).name = "NeedItem";
            AddChild(m_NeedRes = new GGroup()).name = "NeedRes";
            AddChild(m_cancel = new GButton()).name = "cancel";
            AddChild(m_cloudelement = UI_Element.CreateInstance()).name = "cloudelement";
            AddChild(m_element = UI_Element.CreateInstance()).name = "element";
            // The frame comes from UI_WindowFrame.CreateInstance, so it brings its own n5 button.
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_itemcost = new GList { defaultItem = UI_Lable_icon_text.URL }).name = "itemcost";
            AddChild(m_keyps = new GList { defaultItem = UI_PracticeSpeedItem.URL }).name = "keyps";
            AddChild(m_n145 = new GButton()).name = "n145";
            AddChild(m_n153 = new GTextField()).name = "n153";
            AddChild(m_n175 = new GTextField()).name = "n175";
            AddChild(m_n217 = new GImage()).name = "n217";
            AddChild(m_n222 = new GProgressBar()).name = "n222";
            AddChild(m_n223 = new GButton()).name = "n223";
            AddChild(m_n226 = new GButton()).name = "n226";
            AddChild(m_neckdesc = new GTextField()).name = "neckdesc";
            AddChild(m_neckname = new GTextField()).name = "neckname";
            AddChild(m_ps = new GList { defaultItem = UI_PracticeSpeedItem.URL }).name = "ps";
            AddChild(m_rescost = new GTextField()).name = "rescost";
            AddChild(m_time = new GTextField()).name = "time";
            // Filling comes last because both lists must already be assigned. AddItemFromPool with
            // no argument uses defaultItem, so ps ends with seven UI_PracticeSpeedItem entries (i
            // from 0 to 6) and keyps with two.
            for (int i = 0; i < 7; i++)
            {
                m_ps.AddItemFromPool();
            }
            for (int i = 0; i < 2; i++)
            {
                m_keyps.AddItemFromPool();
            }
        }
    }
}
