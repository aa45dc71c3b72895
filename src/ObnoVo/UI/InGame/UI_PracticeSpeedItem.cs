/*
 * Defines a label with one Mode controller. UI_WindowBrokenNeck pre-fills its ps and keyps lists
 * with seven and two of these.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_PracticeSpeedItem : GLabel
    {
        public const string URL = "ui://InGame/PracticeSpeedItem";

        public Controller m_Mode;

        public static UI_PracticeSpeedItem CreateInstance()
        {
            return new UI_PracticeSpeedItem();
        }

        public UI_PracticeSpeedItem()
        {
            m_Mode = AddController("Mode", 12);
        }
    }
}
