/*
 * Binds the InGame NpcGenerate component: a NeedEPoint text field, a UI_NpcPropertyPanel, back and
 * entergame buttons, a plain loading component and list n67. The list's default item is
 * UI_WndBnt_NpcGenerate's URL, so items added to it without a URL come from that resource.
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_NpcGenerate : GComponent
    {
        public const string URL = "ui://InGame/NpcGenerate";

        public GTextField m_NeedEPoint;
        public UI_NpcPropertyPanel m_PropertyPanel;
        public GButton m_back;
        public GButton m_entergame;
        public GComponent m_loading;
        public GList m_n67;

        public static UI_NpcGenerate CreateInstance()
        {
            return new UI_NpcGenerate();
        }

        public UI_NpcGenerate()
        {
            AddChild(m_NeedEPoint = new GTextField()).name = "NeedEPoint";
            // Built through UI_NpcPropertyPanel.CreateInstance, so it carries the children that
            // class's constructor adds.
            AddChild(m_PropertyPanel = UI_NpcPropertyPanel.CreateInstance()).name = "PropertyPanel";
            AddChild(m_back = new GButton()).name = "back";
            AddChild(m_entergame = new GButton()).name = "entergame";
            AddChild(m_loading = new GComponent()).name = "loading";
            AddChild(m_n67 = new GList { defaultItem = UI_WndBnt_NpcGenerate.URL }).name = "n67";
        }
    }
}
