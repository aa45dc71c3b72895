/*
 * Binds the InGame ItemTextOnlyWork button, whose constructor only creates the HighLight
 * controller, held in m_HighLight.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_ItemTextOnlyWork : GButton
    {
        public const string URL = "ui://InGame/ItemTextOnlyWork";

        public Controller m_HighLight;

        public static UI_ItemTextOnlyWork CreateInstance()
        {
            return new UI_ItemTextOnlyWork();
        }

        public UI_ItemTextOnlyWork()
        {
            m_HighLight = AddController("HighLight", 12);
        }
    }
}
