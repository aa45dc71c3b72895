/*
 * Binds the InGame BntSkillTree button. The constructor creates the Level, Mode and State
 * controllers, then adds eight UI_TreeLine children named B0–B3 and S0–S3, and an icon loader
 * last.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_BntSkillTree : GButton
    {
        public const string URL = "ui://InGame/BntSkillTree";

        public Controller m_Level;
        public Controller m_Mode;
        public Controller m_State;
        /// <summary>
        /// There are two groups of four tree lines, B0 to B3 and S0 to S3, each built through
        /// UI_TreeLine.CreateInstance.
        /// </summary>
        public UI_TreeLine m_B0;
        public UI_TreeLine m_B1;
        public UI_TreeLine m_B2;
        public UI_TreeLine m_B3;
        public UI_TreeLine m_S0;
        public UI_TreeLine m_S1;
        public UI_TreeLine m_S2;
        public UI_TreeLine m_S3;
        public GLoader m_icon;

        public static UI_BntSkillTree CreateInstance()
        {
            return new UI_BntSkillTree();
        }

        public UI_BntSkillTree()
        {
            m_Level = AddController("Level", 12);
            m_Mode = AddController("Mode", 12);
            m_State = AddController("State", 12);
            AddChild(m_B0 = UI_TreeLine.CreateInstance()).name = "B0";
            AddChild(m_B1 = UI_TreeLine.CreateInstance()).name = "B1";
            AddChild(m_B2 = UI_TreeLine.CreateInstance()).name = "B2";
            AddChild(m_B3 = UI_TreeLine.CreateInstance()).name = "B3";
            AddChild(m_S0 = UI_TreeLine.CreateInstance()).name = "S0";
            AddChild(m_S1 = UI_TreeLine.CreateInstance()).name = "S1";
            AddChild(m_S2 = UI_TreeLine.CreateInstance()).name = "S2";
            AddChild(m_S3 = UI_TreeLine.CreateInstance()).name = "S3";
            // The icon comes last in the child list, after all eight tree lines, and is made
            // through UIObjectFactory.
            AddChild(m_icon = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "icon";
        }
    }
}
