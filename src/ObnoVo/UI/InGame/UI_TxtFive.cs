/*
 * Defines a plain GLabel subclass whose constructor adds nothing to the base label.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_TxtFive : GLabel
    {
        public const string URL = "ui://InGame/TxtFive";

        public static UI_TxtFive CreateInstance()
        {
            return new UI_TxtFive();
        }

        public UI_TxtFive()
        {
        }
    }
}
