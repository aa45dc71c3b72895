/*
 * Binds the InGame FeatureItem button, whose constructor only creates the Mode controller, held in
 * m_Mode.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_FeatureItem : GButton
    {
        public const string URL = "ui://InGame/FeatureItem";

        public Controller m_Mode;

        public static UI_FeatureItem CreateInstance()
        {
            return new UI_FeatureItem();
        }

        public UI_FeatureItem()
        {
            m_Mode = AddController("Mode", 12);
        }
    }
}
