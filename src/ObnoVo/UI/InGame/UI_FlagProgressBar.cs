/*
 * Binds the InGame FlagProgressBar, a progress bar whose constructor creates the Dir and Small
 * controllers. It then adds a nested GProgressBar named Flag and a text field named value.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_FlagProgressBar : GProgressBar
    {
        public const string URL = "ui://InGame/FlagProgressBar";

        public Controller m_Dir;
        public Controller m_Small;
        public GProgressBar m_Flag;
        public GTextField m_value;

        public static UI_FlagProgressBar CreateInstance()
        {
            return new UI_FlagProgressBar();
        }

        public UI_FlagProgressBar()
        {
            m_Dir = AddController("Dir", 12);
            m_Small = AddController("Small", 12);
            // Flag is a second progress bar object inside this one, held in m_Flag.
            AddChild(m_Flag = new GProgressBar()).name = "Flag";
            AddChild(m_value = new GTextField()).name = "value";
        }
    }
}
