/*
 * Builds a fixed panel in code: two controllers, then nineteen children added in a set order, then
 * one transition. Each child is kept in a public field and also given a name, so callers can reach
 * the same object through the field or by a FairyGUI name lookup. Three of the children are lists
 * whose default items are UI_SkillProgressBarDouble, UI_FeatureItem and UI_NpcInfoListItem.
 * Nothing fills those lists here, so they start empty.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcPropertyPanel : GComponent
    {
        public const string URL = "ui://InGame/NpcPropertyPanel";

        public Controller m_Mode;
        public Controller m_VIP;
        public GImage m_CantDo;
        public UI_LevelIcon m_Gl0;
        public UI_LevelIcon m_Gl1;
        public UI_LevelIcon m_Gl2;
        public GLoader m_mod;
        public GList m_n11;
        public UI_ExperiencePanel m_n143;
        public GImage m_n152;
        public GTextField m_n18;
        public GTextField m_n32;
        public GList m_n37;
        public GTextField m_n39;
        public GTextField m_n41;
        public GList m_n45;
        public GButton m_n48;
        public GTextField m_n68;
        public GButton m_n76;
        public GButton m_n78;
        public UI_FiveBase m_n80;
        public Transition m_ExpAni;

        public static UI_NpcPropertyPanel CreateInstance()
        {
            return new UI_NpcPropertyPanel();
        }

        public UI_NpcPropertyPanel()
        {
            m_Mode = AddController("Mode", 12);
            m_VIP = AddController("VIP", 12);
            AddChild(m_CantDo = new GImage()).name = "CantDo";
            // Each CreateInstance call makes a new UI_LevelIcon, so Gl0, Gl1 and Gl2 are three
            // distinct objects.
            AddChild(m_Gl0 = UI_LevelIcon.CreateInstance()).name = "Gl0";
            AddChild(m_Gl1 = UI_LevelIcon.CreateInstance()).name = "Gl1";
            AddChild(m_Gl2 = UI_LevelIcon.CreateInstance()).name = "Gl2";
            // The loader comes from UIObjectFactory rather than from new, so a loader class
            // registered with the factory is used in its place. The cast needs that class to
            // derive from GLoader.
            AddChild(m_mod = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader)).name = "mod";
            // defaultItem only sets what AddItemFromPool builds when it is called without a URL.
            // n11, n37 and n45 all start empty.
            AddChild(m_n11 = new GList { defaultItem = UI_SkillProgressBarDouble.URL }).name = "n11";
            AddChild(m_n143 = UI_ExperiencePanel.CreateInstance()).name = "n143";
            AddChild(m_n152 = new GImage()).name = "n152";
            AddChild(m_n18 = new GTextField()).name = "n18";
            AddChild(m_n32 = new GTextField()).name = "n32";
            AddChild(m_n37 = new GList { defaultItem = UI_FeatureItem.URL }).name = "n37";
            AddChild(m_n39 = new GTextField()).name = "n39";
            AddChild(m_n41 = new GTextField()).name = "n41";
            AddChild(m_n45 = new GList { defaultItem = UI_NpcInfoListItem.URL }).name = "n45";
            AddChild(m_n48 = new GButton()).name = "n48";
            AddChild(m_n68 = new GTextField()).name = "n68";
            AddChild(m_n76 = new GButton()).name = "n76";
            AddChild(m_n78 = new GButton()).name = "n78";
            AddChild(m_n80 = UI_FiveBase.CreateInstance()).name = "n80";
            m_ExpAni = AddTransition("ExpAni");
        }
    }
}
