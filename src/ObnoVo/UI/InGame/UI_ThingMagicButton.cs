/*
 * Defines a button with one image child named cd. UI_Panel_ThingInfo uses it as the default item
 * of its magicbnts list.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ThingMagicButton : GButton
    {
        public const string URL = "ui://InGame/ThingMagicButton";

        public GImage m_cd;

        public static UI_ThingMagicButton CreateInstance()
        {
            return new UI_ThingMagicButton();
        }

        public UI_ThingMagicButton()
        {
            AddChild(m_cd = new GImage()).name = "cd";
        }
    }
}
