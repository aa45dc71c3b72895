/*
 * Binds the InGame Button_iconOnly button, whose only added child is an icon loader made through
 * UIObjectFactory and held in m_icon.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Button_iconOnly : GButton
    {
        public const string URL = "ui://InGame/Button_iconOnly";

        public GLoader m_icon;

        public static UI_Button_iconOnly CreateInstance()
        {
            return new UI_Button_iconOnly();
        }

        public UI_Button_iconOnly()
        {
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
        }
    }
}
