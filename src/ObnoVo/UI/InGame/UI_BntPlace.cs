/*
 * Binds a button component at a fixed URL. The constructor creates the PlaceKind controller, then
 * adds an icon loader and the school and title text fields, each named after its field.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntPlace : GButton
    {
        public const string URL = "ui://0xrxw6g7nd594g";

        public Controller m_PlaceKind;
        public GLoader m_icon;
        public GTextField m_school;
        public GTextField m_title;

        public static UI_BntPlace CreateInstance()
        {
            return new UI_BntPlace();
        }

        public UI_BntPlace()
        {
            m_PlaceKind = AddController("PlaceKind", 12);
            // The loader comes from UIObjectFactory rather than new, so any loader extension
            // registered there applies here.
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
            AddChild(m_school = new GTextField()).name = "school";
            AddChild(m_title = new GTextField()).name = "title";
        }
    }
}
