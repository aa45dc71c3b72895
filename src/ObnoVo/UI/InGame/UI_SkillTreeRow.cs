/*
 * Builds a row holding one list whose default item is UI_BntSkillTree.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_SkillTreeRow : GComponent
    {
        public const string URL = "ui://InGame/SkillTreeRow";

        public GList m_n144;

        public static UI_SkillTreeRow CreateInstance()
        {
            return new UI_SkillTreeRow();
        }

        public UI_SkillTreeRow()
        {
            AddChild(m_n144 = new GList { defaultItem = UI_BntSkillTree.URL }).name = "n144";
            // Pre-fills the list with ten items from the pool, with i running from 0 to 9. The
            // items are left unconfigured here.
            for (int i = 0; i < 10; i++)
            {
                m_n144.AddItemFromPool();
            }
        }
    }
}
