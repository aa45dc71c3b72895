/*
 * A button subclass that adds one image and one text field as named children; it sets no button
 * mode, so it keeps GButton's default.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_bufficon : GButton
    {
        public const string URL = "ui://InGame/bufficon";

        public GImage m_n59;
        public GTextField m_n62;

        public static UI_bufficon CreateInstance()
        {
            return new UI_bufficon();
        }

        public UI_bufficon()
        {
            AddChild(m_n59 = new GImage()).name = "n59";
            AddChild(m_n62 = new GTextField()).name = "n62";
        }
    }
}
