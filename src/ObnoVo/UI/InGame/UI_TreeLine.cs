/*
 * Defines a component with no children and only one controller, named Arraw as written.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_TreeLine : GComponent
    {
        public const string URL = "ui://InGame/TreeLine";

        public Controller m_Arraw;

        public static UI_TreeLine CreateInstance()
        {
            return new UI_TreeLine();
        }

        public UI_TreeLine()
        {
            m_Arraw = AddController("Arraw", 12);
        }
    }
}
