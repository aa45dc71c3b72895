/*
 * Binds the InGame NickItem component: a Dir controller and two UI_NickButton children, left and
 * right. Each is built by UI_NickButton.CreateInstance, so each gets its own ColdDown field and t0
 * transition.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NickItem : GComponent
    {
        public const string URL = "ui://InGame/NickItem";

        public Controller m_Dir;
        public UI_NickButton m_left;
        public UI_NickButton m_right;

        public static UI_NickItem CreateInstance()
        {
            return new UI_NickItem();
        }

        public UI_NickItem()
        {
            m_Dir = AddController("Dir", 12);
            AddChild(m_left = UI_NickButton.CreateInstance()).name = "left";
            AddChild(m_right = UI_NickButton.CreateInstance()).name = "right";
        }
    }
}
