/*
 * Builds a unit component with Active and Mode controllers, a nested UI_SchoolNpcHeads, five
 * buttons and a text field. Each child is stored in a field and given its name. The nested heads
 * component brings its own list of UI_Bnt_NpcHead items, which starts empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_SchoolJiegouUnit : GComponent
    {
        public const string URL = "ui://InGame/SchoolJiegouUnit";

        public Controller m_Active;
        public Controller m_Mode;
        public UI_SchoolNpcHeads m_n132;
        public GButton m_n144;
        public GButton m_n155;
        public GButton m_n159;
        public GButton m_n168;
        public GButton m_n170;
        public GTextField m_n177;

        public static UI_SchoolJiegouUnit CreateInstance()
        {
            return new UI_SchoolJiegouUnit();
        }

        public UI_SchoolJiegouUnit()
        {
            m_Active = AddController("Active", 12);
            m_Mode = AddController("Mode", 12);
            // This n132 is a whole UI_SchoolNpcHeads, and that component's own list child is also
            // named n132. The two sit at different levels, so a by-name lookup must start from the
            // right parent.
            AddChild(m_n132 = UI_SchoolNpcHeads.CreateInstance()).name = "n132";
            AddChild(m_n144 = new GButton()).name = "n144";
            AddChild(m_n155 = new GButton()).name = "n155";
            AddChild(m_n159 = new GButton()).name = "n159";
            AddChild(m_n168 = new GButton()).name = "n168";
            AddChild(m_n170 = new GButton()).name = "n170";
            AddChild(m_n177 = new GTextField()).name = "n177";
        }
    }
}
