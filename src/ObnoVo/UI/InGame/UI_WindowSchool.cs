/*
 * Builds a window layout entirely in code: two controllers, then text fields, buttons, lists, a
 * group and three nested components, each added as a child and named so it can be found by name.
 * Lists with a default item URL are filled with a fixed number of pooled items during
 * construction, so they start with rows in place before any data is bound.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowSchool : GComponent
    {
        public const string URL = "ui://InGame/WindowSchool";

        public Controller m_Mode;
        public Controller m_Show;
        public GList m_FightPs;
        public GButton m_create;
        public GTextField m_createtip;
        public UI_WindowFrame m_frame;
        public GGroup m_gongGroup;
        public GButton m_n103;
        public GButton m_n110;
        public GButton m_n114;
        public GButton m_n115;
        public GList m_n133;
        public GButton m_n136;
        public GList m_n31;
        public GButton m_n32;
        public GList m_n46;
        public UI_GoodBad m_n81;
        public UI_Fengshui m_n87;
        public GButton m_n94;
        public GTextField m_n95;
        public GTextField m_n97;
        public GTextField m_n98;
        public GList m_relation;

        public static UI_WindowSchool CreateInstance()
        {
            return new UI_WindowSchool();
        }

        public UI_WindowSchool()
        {
            // Both controllers go through the same AddController overload with the same argument,
            // and both are made before any child is added.
            m_Mode = AddController("Mode", 12);
            m_Show = AddController("Show", 12);
            // AddChild returns the child, so the name is set on the new object in the same
            // statement; children added later draw above earlier ones.
            AddChild(m_FightPs = new GList { defaultItem = UI_FightInfoLable.URL }).name = "FightPs";
            AddChild(m_create = new GButton()).name = "create";
            AddChild(m_createtip = new GTextField()).name = "createtip";
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_gongGroup = new GGroup()).name = "gongGroup";
            AddChild(m_n103 = new GButton()).name = "n103";
            AddChild(m_n110 = new GButton()).name = "n110";
            AddChild(m_n114 = new GButton()).name = "n114";
            // Check mode makes this button keep a selected state between clicks, as m_n32 also
            // does.
            AddChild(m_n115 = new GButton { mode = ButtonMode.Check }).name = "n115";
            AddChild(m_n133 = new GList { defaultItem = UI_SchoolJiegouUnit.URL }).name = "n133";
            AddChild(m_n136 = new GButton()).name = "n136";
            AddChild(m_n31 = new GList()).name = "n31";
            for (int i = 0; i < 3; i++)
            {
                m_n31.AddItemFromPool();
            }
            AddChild(m_n32 = new GButton { mode = ButtonMode.Check }).name = "n32";
            AddChild(m_n46 = new GList { defaultItem = UI_NpcTreeNode.URL }).name = "n46";
            AddChild(m_n81 = UI_GoodBad.CreateInstance()).name = "n81";
            AddChild(m_n87 = UI_Fengshui.CreateInstance()).name = "n87";
            AddChild(m_n94 = new GButton()).name = "n94";
            AddChild(m_n95 = new GTextField()).name = "n95";
            AddChild(m_n97 = new GTextField()).name = "n97";
            AddChild(m_n98 = new GTextField()).name = "n98";
            AddChild(m_relation = new GList { defaultItem = UI_SchoolSlider.URL }).name = "relation";
            // The sixteen FightPs rows are added last, after every child exists; each row is a
            // UI_FightInfoLable taken from the list's pool.
            for (int i = 0; i < 16; i++)
            {
                m_FightPs.AddItemFromPool();
            }
        }
    }
}
