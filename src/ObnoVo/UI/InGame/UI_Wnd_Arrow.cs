/*
 * Pairs one graph child with a Dir controller that is passed the four values "0" to "3".
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_Arrow : GComponent
    {
        public Controller m_Dir;
        public GGraph m_arrow;

        public static UI_Wnd_Arrow CreateInstance()
        {
            return new UI_Wnd_Arrow();
        }

        public UI_Wnd_Arrow()
        {
            m_Dir = AddController("Dir", "0", "1", "2", "3");
            AddChild(m_arrow = new GGraph()).name = "arrow";
        }
    }
}
