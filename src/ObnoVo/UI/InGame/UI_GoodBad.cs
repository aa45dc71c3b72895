/*
 * Binds the InGame GoodBad component: two images, bad added before good, held in m_bad and m_good.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_GoodBad : GComponent
    {
        public const string URL = "ui://InGame/GoodBad";

        public GImage m_bad;
        public GImage m_good;

        public static UI_GoodBad CreateInstance()
        {
            return new UI_GoodBad();
        }

        public UI_GoodBad()
        {
            AddChild(m_bad = new GImage()).name = "bad";
            AddChild(m_good = new GImage()).name = "good";
        }
    }
}
