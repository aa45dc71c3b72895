/*
 * Binds the InGame NormlSelectItem as a check button. It holds a UI_Element, named element and
 * carrying its own Fouls controller, and an icon loader made through UIObjectFactory.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NormlSelectItem : GButton
    {
        public const string URL = "ui://InGame/NormlSelectItem";

        public UI_Element m_element;
        public GLoader m_icon;

        public static UI_NormlSelectItem CreateInstance()
        {
            return new UI_NormlSelectItem();
        }

        public UI_NormlSelectItem()
        {
            mode = ButtonMode.Check;
            AddChild(m_element = UI_Element.CreateInstance()).name = "element";
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
        }
    }
}
