/*
 * Builds a framed form of three input labels, two choice buttons and an ok button, with a Mode
 * controller passed the two values "0" and "1".
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_InputNpc : GComponent
    {
        public Controller m_Mode;
        public UI_WindowFrame m_frame;
        public UI_InputLabel m_first;
        public UI_InputLabel m_last;
        public UI_InputLabel m_nick;
        public GButton m_male;
        public GButton m_female;
        public GButton m_ok;

        public static UI_Wnd_InputNpc CreateInstance()
        {
            return new UI_Wnd_InputNpc();
        }

        public UI_Wnd_InputNpc()
        {
            m_Mode = AddController("Mode", "0", "1");
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_first = UI_InputLabel.CreateInstance()).name = "first";
            AddChild(m_last = UI_InputLabel.CreateInstance()).name = "last";
            AddChild(m_nick = UI_InputLabel.CreateInstance()).name = "nick";
            // male and female are created in the default button mode, not Check mode, so neither
            // keeps a selected state by itself.
            AddChild(m_male = new GButton()).name = "male";
            AddChild(m_female = new GButton()).name = "female";
            AddChild(m_ok = new GButton()).name = "ok";
        }
    }
}
