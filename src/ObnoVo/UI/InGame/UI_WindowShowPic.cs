/*
 * An empty component bound to its package URL; the constructor adds no children or controllers.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowShowPic : GComponent
    {
        public const string URL = "ui://InGame/WindowShowPic";

        public static UI_WindowShowPic CreateInstance()
        {
            return new UI_WindowShowPic();
        }

        public UI_WindowShowPic()
        {
        }
    }
}
