/*
 * Binds the InGame Lable_icon_text label: a Mode controller plus an icon loader created through
 * UIObjectFactory, named icon and held in m_icon.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Lable_icon_text : GLabel
    {
        public const string URL = "ui://InGame/Lable_icon_text";

        public Controller m_Mode;
        public GLoader m_icon;

        public static UI_Lable_icon_text CreateInstance()
        {
            return new UI_Lable_icon_text();
        }

        public UI_Lable_icon_text()
        {
            m_Mode = AddController("Mode", 12);
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
        }
    }
}
