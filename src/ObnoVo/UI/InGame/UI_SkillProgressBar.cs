/*
 * Defines a progress bar with level and text fields added as children. UI_Panel_ThingInfo uses it
 * as the item type of its npcjineng list and adds five of them.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_SkillProgressBar : GProgressBar
    {
        public const string URL = "ui://InGame/SkillProgressBar";

        public GTextField m_level;
        public GTextField m_text;

        public static UI_SkillProgressBar CreateInstance()
        {
            return new UI_SkillProgressBar();
        }

        public UI_SkillProgressBar()
        {
            AddChild(m_level = new GTextField()).name = "level";
            AddChild(m_text = new GTextField()).name = "text";
        }
    }
}
