/*
 * Defines a button with an extra image child named shift. It is the item type of the cmdbnts list
 * in UI_Panel_ThingInfo.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ThingCMDButton : GButton
    {
        public const string URL = "ui://InGame/ThingCMDButton";

        public GImage m_shift;

        public static UI_ThingCMDButton CreateInstance()
        {
            return new UI_ThingCMDButton();
        }

        public UI_ThingCMDButton()
        {
            AddChild(m_shift = new GImage()).name = "shift";
        }
    }
}
