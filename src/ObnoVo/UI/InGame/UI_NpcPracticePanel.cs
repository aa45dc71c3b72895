/*
 * Binds the InGame NpcPracticePanel, the largest of these components. The constructor creates the
 * Mode and Neck controllers, then adds every child field in declaration order. These are lists,
 * images, progress bars, text fields, buttons, one UI_Element, one UI_NickProgressBar and eight
 * UI_PracticeSpeedItem children. Each child is named after its field without the m_ prefix. The
 * constructor ends by drawing ten items from the FightPs list's pool, so the panel starts with ten
 * entries in that list.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcPracticePanel : GComponent
    {
        public const string URL = "ui://InGame/NpcPracticePanel";

        public Controller m_Mode;
        public Controller m_Neck;
        public GList m_FightPs;
        public GImage m_Gold;
        public GProgressBar m_broken;
        public GImage m_canwu;
        public UI_Element m_gongelement;
        public GButton m_gongname;
        public GTextField m_master;
        public GTextField m_masterrank;
        public GList m_mijis;
        public UI_NickProgressBar m_n106;
        public GTextField m_n119;
        public GTextField m_n125;
        public GTextField m_n126;
        public GProgressBar m_n127;
        public GButton m_n149;
        public GTextField m_n155;
        public GTextField m_n156;
        public GTextField m_n163;
        public UI_PracticeSpeedItem m_n208;
        public UI_PracticeSpeedItem m_n209;
        public UI_PracticeSpeedItem m_n210;
        public UI_PracticeSpeedItem m_n211;
        public UI_PracticeSpeedItem m_n212;
        public UI_PracticeSpeedItem m_n213;
        public UI_PracticeSpeedItem m_n215;
        public GImage m_n226;
        public GButton m_n249;
        public GImage m_n251;
        public UI_PracticeSpeedItem m_n259;
        public GButton m_n261;
        public GButton m_n262;
        public GButton m_nextstage;
        public GTextField m_prank;
        public GList m_shufa;
        public GButton m_stagename;
        public GTextField m_tianqian;
        public GProgressBar m_zhuji;

        public static UI_NpcPracticePanel CreateInstance()
        {
            return new UI_NpcPracticePanel();
        }

        public UI_NpcPracticePanel()
        {
            m_Mode = AddController("Mode", 12);
            m_Neck = AddController("Neck", 12);
            // FightPs uses UI_FightInfoLable's URL as its default item; the pool draws at the end
            // of the constructor rely on it.
            AddChild(m_FightPs = new GList { defaultItem = UI_FightInfoLable.URL }).name = "FightPs";
            AddChild(m_Gold = new GImage()).name = "Gold";
            AddChild(m_broken = new GProgressBar()).name = "broken";
            AddChild(m_canwu = new GImage()).name = "canwu";
            AddChild(m_gongelement = UI_Element.CreateInstance()).name = "gongelement";
            AddChild(m_gongname = new GButton()).name = "gongname";
            AddChild(m_master = new GTextField()).name = "master";
            AddChild(m_masterrank = new GTextField()).name = "masterrank";
            // mijis and, further down, shufa both use UI_ItemMiji as their default item.
            AddChild(m_mijis = new GList { defaultItem = UI_ItemMiji.URL }).name = "mijis";
            // A UI_NickProgressBar, which brings its eight UI_NickItem children and their sixteen
            // NickButtons.
            AddChild(m_n106 = UI_NickProgressBar.CreateInstance()).name = "n106";
            AddChild(m_n119 = new GTextField()).name = "n119";
            AddChild(m_n125 = new GTextField()).name = "n125";
            AddChild(m_n126 = new GTextField()).name = "n126";
            AddChild(m_n127 = new GProgressBar()).name = "n127";
            AddChild(m_n149 = new GButton()).name = "n149";
            AddChild(m_n155 = new GTextField()).name = "n155";
            AddChild(m_n156 = new GTextField()).name = "n156";
            AddChild(m_n163 = new GTextField()).name = "n163";
            // These are seven of the eight UI_PracticeSpeedItem children; the eighth, n259, is
            // added after n251.
            AddChild(m_n208 = UI_PracticeSpeedItem.CreateInstance()).name = "n208";
            AddChild(m_n209 = UI_PracticeSpeedItem.CreateInstance()).name = "n209";
            AddChild(m_n210 = UI_PracticeSpeedItem.CreateInstance()).name = "n210";
            AddChild(m_n211 = UI_PracticeSpeedItem.CreateInstance()).name = "n211";
            AddChild(m_n212 = UI_PracticeSpeedItem.CreateInstance()).name = "n212";
            AddChild(m_n213 = UI_PracticeSpeedItem.CreateInstance()).name = "n213";
            AddChild(m_n215 = UI_PracticeSpeedItem.CreateInstance()).name = "n215";
            AddChild(m_n226 = new GImage()).name = "n226";
            AddChild(m_n249 = new GButton()).name = "n249";
            AddChild(m_n251 = new GImage()).name = "n251";
            AddChild(m_n259 = UI_PracticeSpeedItem.CreateInstance()).name = "n259";
            // n261 and n262 are the only buttons in this panel set to check mode, so they toggle
            // their selection on click while the others stay in the default mode.
            AddChild(m_n261 = new GButton { mode = ButtonMode.Check }).name = "n261";
            AddChild(m_n262 = new GButton { mode = ButtonMode.Check }).name = "n262";
            AddChild(m_nextstage = new GButton()).name = "nextstage";
            AddChild(m_prank = new GTextField()).name = "prank";
            AddChild(m_shufa = new GList { defaultItem = UI_ItemMiji.URL }).name = "shufa";
            AddChild(m_stagename = new GButton()).name = "stagename";
            AddChild(m_tianqian = new GTextField()).name = "tianqian";
            AddChild(m_zhuji = new GProgressBar()).name = "zhuji";
            // AddItemFromPool with no URL builds each of the ten items from the defaultItem set on
            // FightPs above, so that assignment must come first.
            for (int i = 0; i < 10; i++)
            {
                m_FightPs.AddItemFromPool();
            }
        }
    }
}
