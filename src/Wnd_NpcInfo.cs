/*
 * Shows one NPC through tab panels that share the window. OnShowUpdate takes the NPC and the tab,
 * hides the panel shown before, sets which panels are visible, then fills and shows the one for
 * the tab; OnUpdate then drives it each frame. On the mood tab a list of other members' heads
 * picks whose relation the relation panel shows.
 */
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// The details of one NPC in tabs: 0 info, 1 mood (with his favour towards each other member), 2
/// health and properties, 3 practice, 4 equipment. ShowOrUpdate(npc, tab) opens it on a tab.
/// </summary>
public class Wnd_NpcInfo : Window
{
    public UI_Wnd_NpcInfo UIInfo;
    /// <summary>
    /// Kept across shows, so a show without an Npc argument reuses it.
    /// </summary>
    private Npc npc;
    private Panel_NpcInfoPanel InfoPanel;
    private Panel_NpcMood MoodPanel;
    private Panel_NpcPropertyPanel PropertyPanel;
    private Panel_NpcPractice PracticePanel;
    private Panel_NpcRelation RelationPanel;
    /// <summary>
    /// The tab panel last shown, or null after hiding; it gets OnHide before another replaces it.
    /// </summary>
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
        RelationPanel = new Panel_NpcRelation(UIInfo.m_RelationPanel);
        UIInfo.m_relnpcs.onClickItem.Add(delegate (EventContext context)
        {
            // A head without an Npc in data gives null, which hides the relation panel.
            ShowRelation((context.data as GObject).data as Npc);
        });
    }

    /// <summary>
    /// The other members he has feelings about; a click shows his favour towards one of them.
    /// </summary>
    private void UpdateRelations()
    {
        UIInfo.m_relnpcs.RemoveChildrenToPool();
        Npc first = null;
        foreach (Npc him in World.Instance.map.Things.GetPlayerActiveNpcs())
        {
            // Skips himself and anyone he has no relation data about.
            if (him == npc || npc.PropertyMgr.RelationData.GetRelationData(him) == null)
            {
                continue;
            }
            UI_Bnt_NpcHead head = UIInfo.m_relnpcs.AddItemFromPool() as UI_Bnt_NpcHead;
            Wnd_GameMain.UpdateNpcHead(head, him);
            head.name = him.GetName();
            // The first listed member is shown at once; with nobody listed the relation panel is
            // hidden.
            first = first ?? him;
        }
        ShowRelation(first);
    }

    private void ShowRelation(Npc him)
    {
        UIInfo.m_RelationPanel.visible = him != null;
        RelationPanel.UpdateData(him != null ? npc : null, him);
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        if (objs.Length > 0 && objs[0] is Npc)
        {
            npc = (Npc)objs[0];
        }
        // Without a tab argument the selected tab is kept, e.g. Show(npc) while tab 3 is selected
        // opens tab 3 for the new NPC.
        int tab = objs.Length > 1 ? (int)objs[1] : UIInfo.m_NpcInfoBnts.selectedIndex;
        if (CurPanel != null)
        {
            CurPanel.OnHide();
        }
        UIInfo.m_NpcInfoBnts.selectedIndex = tab;
        UIInfo.m_frame.title = npc.GetName();
        // Tab 4 has no panel of its own: it shows the info panel and falls to the default case
        // below.
        UIInfo.m_InfoPanel.visible = tab == 0 || tab == 4;
        UIInfo.m_MoodPanel.visible = tab == 1;
        UIInfo.m_PropertyPanel.visible = tab == 2;
        UIInfo.m_PracticePanel.visible = tab == 3;
        UIInfo.m_relnpcs.visible = tab == 1;
        // The relation panel is reset on every show; only the mood tab brings it back.
        UIInfo.m_RelationPanel.visible = false;
        RelationPanel.OnHide();
        switch (tab)
        {
            case 1:
                MoodPanel.UpdateData(npc);
                CurPanel = MoodPanel;
                UpdateRelations();
                RelationPanel.OnShow();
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
        // Every branch sets CurPanel, so it is never null here.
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
        // Visible only on the mood tab with a member picked.
        if (UIInfo.m_RelationPanel.visible)
        {
            RelationPanel.OnUpdate(UnityEngine.Time.deltaTime);
        }
    }

    protected override void OnHide()
    {
        RelationPanel.OnHide();
        if (CurPanel != null)
        {
            CurPanel.OnHide();
            CurPanel = null;
        }
    }
}
