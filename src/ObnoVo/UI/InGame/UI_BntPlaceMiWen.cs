/*
 * Binds the InGame BntPlaceMiWen button, which adds nothing to GButton beyond its URL and
 * CreateInstance factory.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntPlaceMiWen : GButton
    {
        public const string URL = "ui://InGame/BntPlaceMiWen";

        public static UI_BntPlaceMiWen CreateInstance()
        {
            return new UI_BntPlaceMiWen();
        }

        public UI_BntPlaceMiWen()
        {
        }
    }
}
