/*
 * Defines the map component placed inside UI_WindowPlaces, holding one button child named n46.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_PlaceMap : GComponent
    {
        public const string URL = "ui://InGame/PlaceMap";

        public GButton m_n46;

        public static UI_PlaceMap CreateInstance()
        {
            return new UI_PlaceMap();
        }

        public UI_PlaceMap()
        {
            AddChild(m_n46 = new GButton()).name = "n46";
        }
    }
}
