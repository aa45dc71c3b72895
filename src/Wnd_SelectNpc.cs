/*
 * Picks NPCs by id from a pooled list of buttons, each holding its Npc in data and named by its
 * id. Select gathers the candidates that still resolve, or the player's active NPCs, adds a button
 * for each that passes rank and filter, and drops preselected ids with no button. Clicks toggle
 * ids within max and show the clicked NPC's tip; UpdateSelected syncs the buttons and enables OK
 * from min picks. With pause set the game stays paused while the window is open.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// Picks from min to max of the player's NPCs (or of candidates) of at least the given rank that
/// pass filter. OK gives the ids of the picked ones, closing the window gives null.
/// </summary>
public class Wnd_SelectNpc : Window
{
    private UI_Wnd_SelectNpc UIInfo;
    private Action<List<int>> cb;
    private int min;
    private int max;
    private List<int> selected = new List<int>();
    private Func<Npc, string> tip;
    /// <summary>
    /// True only while this window holds a pause it made, so OnHide resumes only that one.
    /// </summary>
    private bool pause;

    public static Wnd_SelectNpc Instance { get { return UILogicMgr.GetWindow<Wnd_SelectNpc>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_SelectNpc.CreateInstance();
        contentPane = UIInfo;
        modal = true;
        UIInfo.m_frame.m_n5.onClick.Add(delegate () { Finish(null); });
        UIInfo.m_ok.onClick.Add(delegate ()
        {
            if (selected.Count >= min)
            {
                // Ids come in the order they were picked, preselected ones first.
                Finish(new List<int>(selected));
            }
        });
        UIInfo.m_list.onClickItem.Add(delegate (EventContext context)
        {
            GButton item = context.data as GButton;
            Npc npc = item.data as Npc;
            if (selected.Contains(npc.ID))
            {
                selected.Remove(npc.ID);
            }
            else
            {
                // With a single pick the new one replaces the old one.
                if (max == 1)
                {
                    selected.Clear();
                }
                // At max picks a click on an unpicked NPC is ignored, e.g. max 3 with 3 picked.
                if (selected.Count < max)
                {
                    selected.Add(npc.ID);
                }
            }
            UpdateSelected();
            // The tip follows the last clicked NPC, whether it was picked or unpicked.
            UIInfo.m_tip.text = tip != null ? tip(npc) : null;
        });
    }

    public void Select(Action<List<int>> cb, g_emNpcRank rank = g_emNpcRank.Normal, int min = 1, int max = 1, List<int> selected = null, Func<Npc, bool> filter = null, string title = null, Func<Npc, string> tip = null, List<int> candidates = null, bool pause = false, Action<UI_Bnt_SelectNpcItem, Npc> render = null, bool selectedFirst = false)
    {
        Show(new object[0]);
        this.cb = cb;
        this.min = min;
        this.max = max;
        this.tip = tip;
        // The caller's list is copied, so toggling doesn't change it.
        this.selected = selected != null ? new List<int>(selected) : new List<int>();
        UIInfo.m_frame.title = title ?? TFMgr.Get("选择角色");
        UIInfo.m_tip.text = null;
        UIInfo.m_list.RemoveChildrenToPool();
        List<Npc> npcs = new List<Npc>();
        if (candidates != null)
        {
            foreach (int id in candidates)
            {
                // Ids that find no Npc are skipped.
                Npc n = ThingMgr.Instance.FindThingByID(id) as Npc;
                if (n != null)
                {
                    npcs.Add(n);
                }
            }
        }
        else
        {
            npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
        }
        if (selectedFirst)
        {
            // Picked NPCs come first: b is compared to a because true sorts after false. List.Sort
            // isn't stable, so the order within each group may change.
            npcs.Sort((a, b) => this.selected.Contains(b.ID).CompareTo(this.selected.Contains(a.ID)));
        }
        foreach (Npc npc in npcs)
        {
            // Worker takes only workers, Disciple and Elder only disciples, Normal everyone.
            if ((rank == g_emNpcRank.Worker && npc.Rank != g_emNpcRank.Worker) || (rank >= g_emNpcRank.Disciple && !npc.IsDisciple) || (filter != null && !filter(npc)))
            {
                continue;
            }
            UI_Bnt_SelectNpcItem item = UIInfo.m_list.AddItemFromPool() as UI_Bnt_SelectNpcItem;
            item.name = npc.ID.ToString();
            item.title = npc.GetName();
            item.data = npc;
            if (render != null)
            {
                render(item, npc);
            }
        }
        // Preselected ids without a button, whether filtered out or not found, are dropped, so
        // they don't count toward min.
        this.selected.RemoveAll(id => FindItem(id) == null);
        UpdateSelected();
        // Pauses once; a second Select while paused doesn't pause again.
        if (pause && !this.pause && MainManager.Instance != null)
        {
            MainManager.Instance.Pause(true);
            this.pause = true;
        }
        Center();
        BringToFront();
    }

    private GButton FindItem(int id)
    {
        // Finds the button by name, which Select sets to the id.
        return UIInfo.m_list.GetChild(id.ToString()) as GButton;
    }

    private void UpdateSelected()
    {
        for (int i = 0; i < UIInfo.m_list.numChildren; i++)
        {
            GButton item = UIInfo.m_list.GetChildAt(i) as GButton;
            item.selected = selected.Contains(((Npc)item.data).ID);
        }
        UIInfo.m_ok.enabled = selected.Count >= min;
    }

    private void Finish(List<int> rs)
    {
        Action<List<int>> call = cb;
        cb = null;
        Hide();
        if (call != null)
        {
            call(rs);
        }
    }

    protected override void OnHide()
    {
        if (pause)
        {
            MainManager.Instance.Play(0f, true);
            pause = false;
        }
    }
}
