/*
 * Defines a tree-node button that, when constructed, adds two controllers, Mode and Sex, and one
 * nested button child named n11.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcTreeNode : GButton
    {
        public const string URL = "ui://InGame/NpcTreeNode";

        public Controller m_Mode;
        public Controller m_Sex;
        public GButton m_n11;

        public static UI_NpcTreeNode CreateInstance()
        {
            return new UI_NpcTreeNode();
        }

        public UI_NpcTreeNode()
        {
            m_Mode = AddController("Mode", 12);
            m_Sex = AddController("Sex", 12);
            AddChild(m_n11 = new GButton()).name = "n11";
        }
    }
}
