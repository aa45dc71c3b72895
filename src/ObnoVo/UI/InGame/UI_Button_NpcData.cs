/*
 * Binds the InGame Button_NpcData button, which has one added image, named plus and held in
 * m_plus.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Button_NpcData : GButton
    {
        public const string URL = "ui://InGame/Button_NpcData";

        public GImage m_plus;

        public static UI_Button_NpcData CreateInstance()
        {
            return new UI_Button_NpcData();
        }

        public UI_Button_NpcData()
        {
            AddChild(m_plus = new GImage()).name = "plus";
        }
    }
}
