/*
 * A bare panel of one text field and an ok button, with no frame, no controller and no list.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_MiniHelp : GComponent
    {
        public GTextField m_txt;
        public GButton m_ok;

        public static UI_Wnd_MiniHelp CreateInstance()
        {
            return new UI_Wnd_MiniHelp();
        }

        public UI_Wnd_MiniHelp()
        {
            AddChild(m_txt = new GTextField()).name = "txt";
            AddChild(m_ok = new GButton()).name = "ok";
        }
    }
}
