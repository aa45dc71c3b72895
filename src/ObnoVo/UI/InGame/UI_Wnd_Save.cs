/*
 * Builds a framed window from an input label, a list of UI_LoadLable items and a button, all
 * created and named in code.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_Save : GComponent
    {
        public const string URL = "ui://InGame/Wnd_Save";

        public UI_WindowFrame m_frame;
        public UI_InputLabel m_input;
        public GList m_n2;
        public GButton m_n3;

        public static UI_Wnd_Save CreateInstance()
        {
            return new UI_Wnd_Save();
        }

        public UI_Wnd_Save()
        {
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_input = UI_InputLabel.CreateInstance()).name = "input";
            // The list starts empty; its default item makes pool additions produce UI_LoadLable
            // entries.
            AddChild(m_n2 = new GList { defaultItem = UI_LoadLable.URL }).name = "n2";
            AddChild(m_n3 = new GButton()).name = "n3";
        }
    }
}
