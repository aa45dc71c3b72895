using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// The details of one NPC in tabs: 0 info, 1 mood, 2 health and properties, 3 practice, 4
/// equipment. ShowOrUpdate(npc, tab) opens it on a tab.
/// </summary>
public class Wnd_NpcInfo : Window
{
    public UI_Wnd_NpcInfo UIInfo;
    private Npc npc;
    private Panel_NpcInfoPanel InfoPanel;
    private Panel_NpcMood MoodPanel;
    private Panel_NpcPropertyPanel PropertyPanel;
    private Panel_NpcPractice PracticePanel;
    private Panel_Base CurPanel;

    public static Wnd_NpcInfo Instance { get { return UILogicMgr.GetWindow<Wnd_NpcInfo>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_NpcInfo.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
        InfoPanel = new Panel_NpcInfoPanel(UIInfo.m_InfoPanel);
        MoodPanel = new Panel_NpcMood(UIInfo.m_MoodPanel);
        PropertyPanel = new Panel_NpcPropertyPanel(UIInfo.m_PropertyPanel);
        PracticePanel = new Panel_NpcPractice(UIInfo.m_PracticePanel);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        if (objs.Length > 0 && objs[0] is Npc)
        {
            npc = (Npc)objs[0];
        }
        int tab = objs.Length > 1 ? (int)objs[1] : UIInfo.m_NpcInfoBnts.selectedIndex;
        if (CurPanel != null)
        {
            CurPanel.OnHide();
        }
        UIInfo.m_NpcInfoBnts.selectedIndex = tab;
        UIInfo.m_frame.title = npc.GetName();
        UIInfo.m_InfoPanel.visible = tab == 0 || tab == 4;
        UIInfo.m_MoodPanel.visible = tab == 1;
        UIInfo.m_PropertyPanel.visible = tab == 2;
        UIInfo.m_PracticePanel.visible = tab == 3;
        switch (tab)
        {
            case 1:
                MoodPanel.UpdateData(npc);
                CurPanel = MoodPanel;
                break;
            case 2:
                PropertyPanel.UpdateData(npc);
                CurPanel = PropertyPanel;
                break;
            case 3:
                PracticePanel.UpdateData(npc);
                CurPanel = PracticePanel;
                break;
            default:
                InfoPanel.UpdateData(npc);
                CurPanel = InfoPanel;
                break;
        }
        CurPanel.OnShow();
        BringToFront();
    }

    protected override void OnUpdate()
    {
        // A dead or removed NPC closes the window.
        if (npc == null || !npc.IsValid)
        {
            Hide();
            return;
        }
        if (CurPanel != null)
        {
            CurPanel.OnUpdate(UnityEngine.Time.deltaTime);
        }
    }

    protected override void OnHide()
    {
        if (CurPanel != null)
        {
            CurPanel.OnHide();
            CurPanel = null;
        }
    }
}
