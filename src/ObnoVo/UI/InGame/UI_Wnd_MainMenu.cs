/*
 * Builds the main menu in code: a Mode controller passed the values "0" to "2", a list for saves,
 * a tip text and a set of plain buttons, each named for lookup.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_MainMenu : GComponent
    {
        public Controller m_Mode;
        public GButton m_newgame;
        public GButton m_loadgame;
        public GButton m_back;
        public GList m_saves;
        public GTextField m_tip;
        public GButton m_bug;
        public GButton m_pic;
        public GButton m_teach;
        public GButton m_challenge1;
        public GButton m_challenge2;

        public static UI_Wnd_MainMenu CreateInstance()
        {
            return new UI_Wnd_MainMenu();
        }

        public UI_Wnd_MainMenu()
        {
            // The controller is created before the children, as in the other windows of this
            // namespace.
            m_Mode = AddController("Mode", "0", "1", "2");
            AddChild(m_newgame = new GButton()).name = "newgame";
            AddChild(m_loadgame = new GButton()).name = "loadgame";
            AddChild(m_back = new GButton()).name = "back";
            // saves starts empty and uses the LoadLable component for its pooled items.
            AddChild(m_saves = new GList { defaultItem = "ui://InGame/LoadLable" }).name = "saves";
            AddChild(m_tip = new GTextField()).name = "tip";
            AddChild(m_bug = new GButton()).name = "bug";
            AddChild(m_pic = new GButton()).name = "pic";
            AddChild(m_teach = new GButton()).name = "teach";
            AddChild(m_challenge1 = new GButton()).name = "challenge1";
            AddChild(m_challenge2 = new GButton()).name = "challenge2";
        }
    }
}
