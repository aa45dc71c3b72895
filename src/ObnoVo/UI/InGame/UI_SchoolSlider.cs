/*
 * Defines a slider subclass that adds two text fields, schoolname and value, to what GSlider
 * already provides. Nothing shown links the value text to the slider position.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_SchoolSlider : GSlider
    {
        public const string URL = "ui://InGame/SchoolSlider";

        public GTextField m_schoolname;
        public GTextField m_value;

        public static UI_SchoolSlider CreateInstance()
        {
            return new UI_SchoolSlider();
        }

        public UI_SchoolSlider()
        {
            AddChild(m_schoolname = new GTextField()).name = "schoolname";
            AddChild(m_value = new GTextField()).name = "value";
        }
    }
}
