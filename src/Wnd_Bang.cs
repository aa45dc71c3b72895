/*
 * Lists the player's active NPCs that NpcMgr counts as hot, ordered by hot rank with the lowest
 * rank first. The window is recentred each time it is shown or updated.
 */
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// The list of the most talked-about NPCs: the player's NPCs that are hot, by their hot rank.
/// </summary>
public class Wnd_Bang : Window
{
    private UI_Wnd_Bang UIInfo;

    public static Wnd_Bang Instance { get { return UILogicMgr.GetWindow<Wnd_Bang>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_Bang.CreateInstance();
        contentPane = UIInfo;
        closeButton = UIInfo.m_frame.m_n5;
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs().FindAll(n => NpcMgr.Instance.IsHotNpc(n.ID));
        npcs.Sort((a, b) => NpcMgr.Instance.GetNpcHotRank(a.ID).CompareTo(NpcMgr.Instance.GetNpcHotRank(b.ID)));
        UIInfo.m_list.RemoveChildrenToPool();
        foreach (Npc npc in npcs)
        {
            GObject item = UIInfo.m_list.AddItemFromPool();
            // The row's name holds the NPC's ID as text.
            item.name = npc.ID.ToString();
            // Ranks start at 0, so the shown number adds one: rank 0 appears as 1.
            item.text = string.Format("{0} {1}", NpcMgr.Instance.GetNpcHotRank(npc.ID) + 1, npc.GetName());
        }
        Center();
    }
}
