/*
 * Binds the InGame Button_BegIcon button. The constructor creates the Enough and Mode controllers
 * and adds an icon loader from UIObjectFactory, named icon and held in m_icon.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Button_BegIcon : GButton
    {
        public const string URL = "ui://InGame/Button_BegIcon";

        public Controller m_Enough;
        public Controller m_Mode;
        public GLoader m_icon;

        public static UI_Button_BegIcon CreateInstance()
        {
            return new UI_Button_BegIcon();
        }

        public UI_Button_BegIcon()
        {
            m_Enough = AddController("Enough", 12);
            m_Mode = AddController("Mode", 12);
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
        }
    }
}
