/*
 * Builds a panel of ten plain buttons, a nested UI_FiveBase and two lists, all created in code and
 * named for lookup.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_panel_NpcInfo : GComponent
    {
        public const string URL = "ui://InGame/panel_NpcInfo";

        public GButton m_n101;
        public GButton m_n116;
        public GButton m_n119;
        public GButton m_n122;
        public GButton m_n125;
        public GButton m_n128;
        public GButton m_n131;
        public GButton m_n81;
        public GButton m_n85;
        public GButton m_n87;
        public UI_FiveBase m_n89;
        public GList m_n98;
        public GList m_n99;

        public static UI_panel_NpcInfo CreateInstance()
        {
            return new UI_panel_NpcInfo();
        }

        public UI_panel_NpcInfo()
        {
            // None of these buttons sets a mode, so each uses GButton's default.
            AddChild(m_n101 = new GButton()).name = "n101";
            AddChild(m_n116 = new GButton()).name = "n116";
            AddChild(m_n119 = new GButton()).name = "n119";
            AddChild(m_n122 = new GButton()).name = "n122";
            AddChild(m_n125 = new GButton()).name = "n125";
            AddChild(m_n128 = new GButton()).name = "n128";
            AddChild(m_n131 = new GButton()).name = "n131";
            AddChild(m_n81 = new GButton()).name = "n81";
            AddChild(m_n85 = new GButton()).name = "n85";
            AddChild(m_n87 = new GButton()).name = "n87";
            // UI_FiveBase is built by its own factory, so its children exist before it is added
            // here.
            AddChild(m_n89 = UI_FiveBase.CreateInstance()).name = "n89";
            // n98 is filled with fifteen UI_SkillProgressBarDouble items right after the children
            // are added, so it starts with fifteen rows.
            AddChild(m_n98 = new GList { defaultItem = UI_SkillProgressBarDouble.URL }).name = "n98";
            // n99 gets no items here; its pooled entries are UI_FeatureItem components.
            AddChild(m_n99 = new GList { defaultItem = UI_FeatureItem.URL }).name = "n99";
            for (int i = 0; i < 15; i++)
            {
                m_n98.AddItemFromPool();
            }
        }
    }
}
