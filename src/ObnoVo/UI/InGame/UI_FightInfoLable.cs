/*
 * Binds the InGame FightInfoLable as a plain GLabel subclass. UI_NpcPracticePanel's FightPs list
 * uses its URL as the default item.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_FightInfoLable : GLabel
    {
        public const string URL = "ui://InGame/FightInfoLable";

        public static UI_FightInfoLable CreateInstance()
        {
            return new UI_FightInfoLable();
        }

        public UI_FightInfoLable()
        {
        }
    }
}
