/*
 * Builds a framed window with two lists, roots and childs, that use the same item URL; both start
 * empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_GM : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_roots;
        public GList m_childs;

        public static UI_Wnd_GM CreateInstance()
        {
            return new UI_Wnd_GM();
        }

        public UI_Wnd_GM()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_roots = new GList { defaultItem = "ui://InGame/NormlSelectItem" }).name = "roots";
            AddChild(m_childs = new GList { defaultItem = "ui://InGame/NormlSelectItem" }).name = "childs";
        }
    }
}
