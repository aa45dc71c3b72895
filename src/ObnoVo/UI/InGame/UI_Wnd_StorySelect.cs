/*
 * Builds a framed window with a text, an ok button and a list; the list is added last, so it draws
 * above the button where they overlap.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_StorySelect : GComponent
    {
        public UI_WindowFrame m_frame;
        public GTextField m_txt;
        public GButton m_ok;
        public GList m_list;

        public static UI_Wnd_StorySelect CreateInstance()
        {
            return new UI_Wnd_StorySelect();
        }

        public UI_Wnd_StorySelect()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_txt = new GTextField()).name = "txt";
            AddChild(m_ok = new GButton()).name = "ok";
            AddChild(m_list = new GList { defaultItem = "ui://InGame/NormlSelectItem" }).name = "list";
        }
    }
}
