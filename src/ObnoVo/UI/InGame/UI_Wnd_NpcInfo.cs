/*
 * Builds a framed window from five nested panels, each made by its own factory, and a list of head
 * buttons, with a NpcInfoBnts controller passed the values "0" to "4".
 */
using FairyGUI;

namespace ObnoVo.UI.InGame
{
    public class UI_Wnd_NpcInfo : GComponent
    {
        public Controller m_NpcInfoBnts;
        public UI_WindowFrame m_frame;
        public UI_panel_NpcInfo m_InfoPanel;
        public UI_Panel_NpcMood m_MoodPanel;
        public UI_NpcPropertyPanel m_PropertyPanel;
        public UI_NpcPracticePanel m_PracticePanel;
        public GList m_relnpcs;
        public UI_Panel_NpcFavour m_RelationPanel;

        public static UI_Wnd_NpcInfo CreateInstance()
        {
            return new UI_Wnd_NpcInfo();
        }

        public UI_Wnd_NpcInfo()
        {
            m_NpcInfoBnts = AddController("NpcInfoBnts", "0", "1", "2", "3", "4");
            AddChild(m_frame = UI_WindowFrame.CreateInstance()).name = "frame";
            // The panels are added in a fixed order after the frame, so later panels draw above
            // earlier ones where they overlap.
            AddChild(m_InfoPanel = UI_panel_NpcInfo.CreateInstance()).name = "InfoPanel";
            AddChild(m_MoodPanel = UI_Panel_NpcMood.CreateInstance()).name = "MoodPanel";
            AddChild(m_PropertyPanel = UI_NpcPropertyPanel.CreateInstance()).name = "PropertyPanel";
            AddChild(m_PracticePanel = UI_NpcPracticePanel.CreateInstance()).name = "PracticePanel";
            // relnpcs starts empty, and its pooled items are UI_Bnt_NpcHead buttons.
            AddChild(m_relnpcs = new GList { defaultItem = UI_Bnt_NpcHead.URL }).name = "relnpcs";
            AddChild(m_RelationPanel = UI_Panel_NpcFavour.CreateInstance()).name = "RelationPanel";
        }
    }
}
