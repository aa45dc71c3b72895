/*
 * Builds a framed selection window like the other select windows, with one more text field, desc,
 * placed between the list and the ok button in child order.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_SelectGongs2 : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_list;
        public GTextField m_desc;
        public GButton m_ok;

        public static UI_Wnd_SelectGongs2 CreateInstance()
        {
            return new UI_Wnd_SelectGongs2();
        }

        public UI_Wnd_SelectGongs2()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_list = new GList { defaultItem = "ui://InGame/NormlSelectItem" }).name = "list";
            AddChild(m_desc = new GTextField()).name = "desc";
            AddChild(m_ok = new GButton()).name = "ok";
        }
    }
}
