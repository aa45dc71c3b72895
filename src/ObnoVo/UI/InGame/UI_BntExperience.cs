/*
 * Binds the InGame BntExperience button. The constructor creates the Light and Mode controllers
 * and adds text field n25 and image n48 under those names. It then makes the button a check
 * button, which toggles its selected state on click.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntExperience : GButton
    {
        public const string URL = "ui://InGame/BntExperience";

        public Controller m_Light;
        public Controller m_Mode;
        public GTextField m_n25;
        public GImage m_n48;

        public static UI_BntExperience CreateInstance()
        {
            return new UI_BntExperience();
        }

        public UI_BntExperience()
        {
            m_Light = AddController("Light", 12);
            m_Mode = AddController("Mode", 12);
            AddChild(m_n25 = new GTextField()).name = "n25";
            AddChild(m_n48 = new GImage()).name = "n48";
            mode = ButtonMode.Check;
        }
    }
}
