/*
 * Binds the InGame Bnt_SelectNpcItem button as a check button that toggles on click and holds one
 * image, n45.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Bnt_SelectNpcItem : GButton
    {
        public const string URL = "ui://InGame/Bnt_SelectNpcItem";

        public GImage m_n45;

        public static UI_Bnt_SelectNpcItem CreateInstance()
        {
            return new UI_Bnt_SelectNpcItem();
        }

        public UI_Bnt_SelectNpcItem()
        {
            mode = ButtonMode.Check;
            AddChild(m_n45 = new GImage()).name = "n45";
        }
    }
}
