/*
 * Builds a framed window holding one list; the list has no default item, so items added from its
 * pool must name their URL.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_Bang : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_list;

        public static UI_Wnd_Bang CreateInstance()
        {
            return new UI_Wnd_Bang();
        }

        public UI_Wnd_Bang()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_list = new GList()).name = "list";
        }
    }
}
