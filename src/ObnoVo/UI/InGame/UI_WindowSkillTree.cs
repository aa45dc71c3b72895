/*
 * Builds a framed window in code from a text field and three lists: two whose pooled items are
 * UI_BntSkillTree buttons and one whose pooled items are UI_SkillTreeRow rows.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_WindowSkillTree : GComponent
    {
        public const string URL = "ui://InGame/WindowSkillTree";

        public GList m_equptskill;
        public UI_WindowFrame m_frame;
        public GTextField m_n155;
        public GList m_tree;
        public GList m_workskill;

        public static UI_WindowSkillTree CreateInstance()
        {
            return new UI_WindowSkillTree();
        }

        public UI_WindowSkillTree()
        {
            AddChild(m_equptskill = new GList { defaultItem = UI_BntSkillTree.URL }).name = "equptskill";
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            AddChild(m_n155 = new GTextField()).name = "n155";
            AddChild(m_tree = new GList { defaultItem = UI_SkillTreeRow.URL }).name = "tree";
            AddChild(m_workskill = new GList { defaultItem = UI_BntSkillTree.URL }).name = "workskill";
            // tree starts with six rows and workskill with five buttons, both taken from their
            // pools; equptskill is left empty.
            for (int i = 0; i < 6; i++)
            {
                m_tree.AddItemFromPool();
            }
            for (int i = 0; i < 5; i++)
            {
                m_workskill.AddItemFromPool();
            }
        }
    }
}
