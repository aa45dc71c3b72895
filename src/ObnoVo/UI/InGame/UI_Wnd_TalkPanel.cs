/*
 * A frameless panel of a name text, a body text and a next button, all created in code and named
 * so they can be found by name.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_TalkPanel : GComponent
    {
        public GTextField m_name;
        public GTextField m_txt;
        public GButton m_next;

        public static UI_Wnd_TalkPanel CreateInstance()
        {
            return new UI_Wnd_TalkPanel();
        }

        public UI_Wnd_TalkPanel()
        {
            AddChild(m_name = new GTextField()).name = "name";
            AddChild(m_txt = new GTextField()).name = "txt";
            AddChild(m_next = new GButton()).name = "next";
        }
    }
}
