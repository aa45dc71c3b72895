/*
 * Builds a framed window with a list whose pooled items are Bnt_SelectNpcItem components, a tip
 * text and an ok button; the list starts empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_SelectNpc : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_list;
        public GTextField m_tip;
        public GButton m_ok;

        public static UI_Wnd_SelectNpc CreateInstance()
        {
            return new UI_Wnd_SelectNpc();
        }

        public UI_Wnd_SelectNpc()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_list = new GList { defaultItem = "ui://InGame/Bnt_SelectNpcItem" }).name = "list";
            AddChild(m_tip = new GTextField()).name = "tip";
            AddChild(m_ok = new GButton()).name = "ok";
        }
    }
}
