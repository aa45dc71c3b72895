/*
 * Defines a component holding a single text field named title, stored in m_title and created
 * empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Tip_Mouse : GComponent
    {
        public const string URL = "ui://InGame/Tip_Mouse";

        public GTextField m_title;

        public static UI_Tip_Mouse CreateInstance()
        {
            return new UI_Tip_Mouse();
        }

        public UI_Tip_Mouse()
        {
            AddChild(m_title = new GTextField()).name = "title";
        }
    }
}
