/*
 * Builds a framed message box with a text, two input labels, a slider with its tip text, and ok
 * and cancel buttons, plus two controllers: Mode with two values and Input with four.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_Message : GComponent
    {
        public Controller m_Mode;
        public Controller m_Input;
        public UI_WindowFrame m_frame;
        public GTextField m_msg;
        public UI_InputLabel m_input;
        public UI_InputLabel m_input2;
        public GSlider m_slider;
        public GTextField m_slidertip;
        public GButton m_ok;
        public GButton m_cancel;

        public static UI_Wnd_Message CreateInstance()
        {
            return new UI_Wnd_Message();
        }

        public UI_Wnd_Message()
        {
            // Both controllers exist before any child is added; their values are passed in order
            // as the strings "0" upward.
            m_Mode = AddController("Mode", "0", "1");
            m_Input = AddController("Input", "0", "1", "2", "3");
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_msg = new GTextField()).name = "msg";
            AddChild(m_input = UI_InputLabel.CreateInstance()).name = "input";
            AddChild(m_input2 = UI_InputLabel.CreateInstance()).name = "input2";
            // The slider is a plain GSlider, and its tip is a separate text field.
            AddChild(m_slider = new GSlider()).name = "slider";
            AddChild(m_slidertip = new GTextField()).name = "slidertip";
            AddChild(m_ok = new GButton()).name = "ok";
            AddChild(m_cancel = new GButton()).name = "cancel";
        }
    }
}
