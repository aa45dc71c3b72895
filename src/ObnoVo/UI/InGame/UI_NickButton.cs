/*
 * Binds the InGame NickButton. The constructor adds a ColdDown text field, then registers a
 * transition named t0 on the button.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NickButton : GButton
    {
        public const string URL = "ui://InGame/NickButton";

        public GTextField m_ColdDown;

        public static UI_NickButton CreateInstance()
        {
            return new UI_NickButton();
        }

        public UI_NickButton()
        {
            AddChild(m_ColdDown = new GTextField()).name = "ColdDown";
            AddTransition("t0");
        }
    }
}
