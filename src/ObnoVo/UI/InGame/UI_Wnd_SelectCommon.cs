/*
 * Builds a framed selection window from one list of NormlSelectItem entries and an ok button, both
 * named for lookup; the list starts empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_SelectCommon : GComponent
    {
        public UI_WindowFrame m_frame;
        public GList m_list;
        public GButton m_ok;

        public static UI_Wnd_SelectCommon CreateInstance()
        {
            return new UI_Wnd_SelectCommon();
        }

        public UI_Wnd_SelectCommon()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_list = new GList { defaultItem = "ui://InGame/NormlSelectItem" }).name = "list";
            AddChild(m_ok = new GButton()).name = "ok";
        }
    }
}
