/*
 * Runs the in-game overlay. OnInit wires the buttons once. Each show resets the head message,
 * redraws the time, the disciple heads and the messages, and builds a new stock tree. Each update,
 * while a world exists, redraws those again, keeps the name tags in step with the map, draws the
 * feng-shui view when it is open, and passes the frame time to the info panel and the stock tree.
 * Other code drives the info panel, the button notes and the head message through the public
 * methods.
 */
using System.Collections.Generic;
using FairyGUI;
using ObnoVo;
using ObnoVo.UI.InGame;

/// <summary>
/// The main window of a running game: the date and hour, the heads of the disciples, the messages,
/// the speed buttons, the head message of the current mode and the info panel of the selection.
/// </summary>
public class Wnd_GameMain : Window
{
    /// <summary>
    /// The NPCs that have a mark on the mini map.
    /// </summary>
    public class MiniMapData
    {
        /// <summary>
        /// It is a set, so adding an ID twice or removing a missing one changes nothing.
        /// </summary>
        public HashSet<int> Npcs = new HashSet<int>();

        public void AddNpc(int id)
        {
            Npcs.Add(id);
        }

        public void RemoveNpc(int id)
        {
            Npcs.Remove(id);
        }
    }

    public UI_Wnd_GameMain UIInfo;
    public MiniMapData MiniMap;
    private Panel_ThingInfo ThingInfo;
    private Panel_ResTree ResTree;
    /// <summary>
    /// Holds one note per main button; only indexes 0 and 1 exist.
    /// </summary>
    private string[] MainBntMsg = new string[2];
    /// <summary>
    /// Keyed by the Thing or AreaBase that each tag belongs to.
    /// </summary>
    private Dictionary<object, ThingHUD> Huds = new Dictionary<object, ThingHUD>();
    /// <summary>
    /// Made on the first feng-shui update and kept afterwards.
    /// </summary>
    private StarofDavid Five;

    public static Wnd_GameMain Instance { get { return UILogicMgr.GetWindow<Wnd_GameMain>(); } }

    protected override void OnInit()
    {
        UIInfo = UI_Wnd_GameMain.CreateInstance();
        contentPane = UIInfo;
        UIInfo.opaque = false;
        MiniMap = new MiniMapData();
        ThingInfo = new Panel_ThingInfo(UIInfo.m_ThingInfo);
        UIInfo.m_pause.onClick.Add(delegate ()
        {
            if (MainManager.Instance.Runing)
                MainManager.Instance.Pause();
            else
                MainManager.Instance.Play();
        });
        UIInfo.m_speed1.onClick.Add(delegate () { MainManager.Instance.Play(1f); });
        UIInfo.m_speed2.onClick.Add(delegate () { MainManager.Instance.Play(2f); });
        UIInfo.m_speed3.onClick.Add(delegate () { MainManager.Instance.Play(3f); });
        UIInfo.m_save.onClick.Add(delegate () { Wnd_Save.Instance.Show(new object[0]); });
        UIInfo.m_bug.onClick.Add(delegate () { Wnd_Bug.Instance.Show(new object[0]); });
        // the taiji button at the top left turns the feng-shui view on and off
        UIInfo.m_five.visible = UIInfo.m_elements.visible = false;
        // Both parts of the view are set from the pentagon's visibility in one statement, so they
        // open and close together.
        UIInfo.m_fengshui.onClick.Add(delegate () { UIInfo.m_five.visible = UIInfo.m_elements.visible = !UIInfo.m_five.visible; });
        UIInfo.m_menu.onClick.Add(delegate ()
        {
            Wnd_Message.Show(TFMgr.Get("确定要回到主菜单吗？"), 2, delegate (string rs)
            {
                // Type 2 is the OK/cancel box, whose callback gets "1" for OK.
                if (rs == "1")
                {
                    GameWatch.Instance.Back2Menu();
                }
            }, true);
        });
        UIInfo.m_npcwork.onClick.Add(delegate () { Wnd_NpcWork.Instance.ShowOrUpdate(); });
        UIInfo.m_school.onClick.Add(delegate () { Wnd_School.Instance.ShowOrUpdate(); });
        UIInfo.m_world.onClick.Add(delegate () { Wnd_World.Instance.ShowOrUpdate(); });
        UIInfo.m_build.onClick.Add(delegate ()
        {
            Wnd_SelectThing.Instance.Select(new List<string>(ThingMgr.Instance.m_mapThingDefs[(int)g_emThingType.Building].Keys), delegate (string name)
            {
                // A null name means the selection was closed without a choice.
                if (name != null)
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Build, null, false, name);
            }, TFMgr.Get("建造"), g_emThingType.Building);
        });
        UIInfo.m_area.onClick.Add(delegate ()
        {
            g_emUICommandType[] areas = { g_emUICommandType.AreaStorage, g_emUICommandType.AreaPlant, g_emUICommandType.AreaTang };
            Wnd_SelectCommon.Instance.Select(new List<string> { TFMgr.Get("仓库"), TFMgr.Get("种植区"), TFMgr.Get("堂口") }, delegate (List<int> rs)
            {
                // rs[0] is the chosen label's index, and the areas array is in the same order as
                // the labels, e.g. 1 gives AreaPlant.
                if (rs != null && rs.Count > 0)
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Area, null, false, areas[rs[0]]);
            }, 1, 1, null, null, null, null, TFMgr.Get("区域"));
        });
        UIInfo.m_npcs.onClickItem.Add(delegate (EventContext context)
        {
            // The head's data is the Npc stored by UpdateNpcHead.
            Npc npc = (context.data as GObject).data as Npc;
            if (npc != null && UILogicMode_Select.Instance != null)
            {
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
                UILogicMode_Select.Instance.SelectThing(npc);
            }
        });
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        MakeFullScreen();
        // Clears any head message left over from an earlier game.
        EndHeadMsg();
        UpdateTime();
        UpdateNpcs();
        UpdateMessages();
        ThingInfo.OnShow();
        // the stock tree of this world: a fresh one for each game
        UIInfo.RemoveChild(UIInfo.m_Res);
        // The old stock panel is removed and a new instance is added under the name "Res", so the
        // tree holds nothing from the last game.
        UIInfo.AddChild(UIInfo.m_Res = UI_panel_Res.CreateInstance()).name = "Res";
        ResTree = new Panel_ResTree(UIInfo.m_Res);
        ResTree.Init();
        ResTree.OnShow();
    }

    protected override void OnHide()
    {
        ThingInfo.OnHide();
        ResTree.OnHide();
    }

    protected override void OnUpdate()
    {
        // With no world there is nothing to draw.
        if (World.Instance == null)
        {
            return;
        }
        UpdateTime();
        UpdateNpcs();
        UpdateMessages();
        UpdateHuds();
        if (UIInfo.m_five.visible)
        {
            UpdateFengshui();
        }
        ThingInfo.OnUpdate(UnityEngine.Time.deltaTime);
        ResTree.OnUpdate(UnityEngine.Time.deltaTime);
    }

    /// <summary>
    /// Keeps one name tag for each npc, item, building and zone of the map, shown while its
    /// CheckShow says so.
    /// </summary>
    private void UpdateHuds()
    {
        // Works as a mark and sweep: every valid thing and area on the map is marked live, and
        // afterwards each tag whose key was not marked is disposed.
        HashSet<object> live = new HashSet<object>();
        foreach (g_emThingType type in new g_emThingType[] { g_emThingType.Npc, g_emThingType.Item, g_emThingType.Building })
        {
            foreach (Thing t in ThingMgr.Instance.GetThingList(type))
            {
                StepHud(t, t, null, live);
            }
        }
        foreach (AreaBase a in AreaMgr.Instance.GetAllArea())
        {
            StepHud(a, null, a, live);
        }
        // The keys are copied first because entries are removed from Huds inside the loop, which
        // the dictionary's own enumerator does not allow.
        foreach (object k in new List<object>(Huds.Keys))
        {
            if (!live.Contains(k))
            {
                Huds[k].Dispose();
                Huds.Remove(k);
            }
        }
    }

    private void StepHud(object key, Thing t, AreaBase a, HashSet<object> live)
    {
        // An invalid thing is not marked live, so the sweep disposes its tag. Areas pass null as t
        // and skip this check.
        if (t != null && !t.IsValid)
        {
            return;
        }
        live.Add(key);
        ThingHUD hud;
        if (!Huds.TryGetValue(key, out hud))
        {
            // A new tag is shown at once, then hidden in the same step if CheckShow says no.
            hud = Huds[key] = new ThingHUD(t, a);
            hud.Show();
        }
        if (hud.CheckShow())
        {
            hud.Show();
            hud.Update();
        }
        else
        {
            hud.Hide();
        }
    }

    /// <summary>
    /// The feng-shui view: the five elements' shares at the grid under the mouse, as a pentagon in
    /// the middle of the screen and in words.
    /// </summary>
    private void UpdateFengshui()
    {
        // Index 0 of the shares is not drawn; indexes 1 to 5 feed the pentagon and the label in
        // the same order.
        float[] a = World.Instance.map.GetElementProportion(UI_WorldLayer.Instance.MouseGridKey);
        if (Five == null)
        {
            Five = StarofDavid.NewView(new UnityEngine.Color32(255, 142, 0, 230), 1);
            Five.transform.localScale = UnityEngine.Vector3.one * 60;
            UIInfo.m_five.SetNativeObject(new GoWrapper(Five.gameObject));
        }
        Five.UpdateData(new float[] { a[1], a[2], a[3], a[4], a[5] });
        // The shares are fractions, so each is multiplied by 100 and rounded by N0, e.g. 0.234
        // shows as 23%.
        UIInfo.m_elements.text = string.Format(TFMgr.Get("金{0:N0}% 木{1:N0}% 水{2:N0}% 火{3:N0}% 土{4:N0}%"), a[1] * 100, a[2] * 100, a[3] * 100, a[4] * 100, a[5] * 100);
    }

    private void UpdateTime()
    {
        World w = World.Instance;
        if (w == null)
        {
            return;
        }
        // While the game runs, the state shows the speed, e.g. "x2"; otherwise it shows the pause
        // text.
        string state = MainManager.Instance != null && MainManager.Instance.Runing ? "x" + MainManager.Instance.Speed : TFMgr.Get("暂停");
        // Year and day counts start at 0, so one is added to each: the first day shows as year 1,
        // day 1.
        UIInfo.m_time.text = string.Format(TFMgr.Get("第{0}年 第{1}天 {2:00}时") + " {3}", w.YearCount + 1, w.YearDayCount + 1, (int)w.DayHour, state);
    }

    private void UpdateNpcs()
    {
        List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
        UIInfo.m_npcs.RemoveChildrenToPool();
        // The mini map set is rebuilt from the same list as the heads, so both hold the same
        // active player NPCs.
        MiniMap.Npcs.Clear();
        foreach (Npc npc in npcs)
        {
            UI_Bnt_NpcHead head = UIInfo.m_npcs.AddItemFromPool() as UI_Bnt_NpcHead;
            UpdateNpcHead(head, npc);
            head.name = npc.GetName();
            MiniMap.AddNpc(npc.ID);
        }
    }

    /// <summary>
    /// Lists the current messages, each as its text.
    /// </summary>
    private void UpdateMessages()
    {
        UIInfo.m_msgs.RemoveChildrenToPool();
        foreach (MessageMgr.Message msg in MessageMgr.Instance.Messages)
        {
            string txt = MessageMgr.Instance.GetText(msg);
            // Messages without text are skipped.
            if (txt != null)
            {
                UIInfo.m_msgs.AddItemFromPool().text = txt;
            }
        }
    }

    public static void UpdateNpcHead(UI_Bnt_NpcHead bnt, Npc npc)
    {
        bnt.title = npc.GetName();
        bnt.data = npc;
        bnt.tooltips = npc.GetName();
    }

    public void ShowThingInfo(Thing t, AreaBase a = null)
    {
        ThingInfo.ShowThing(t, a);
    }

    public void ShowThings(List<Thing> ts)
    {
        ThingInfo.ShowThings(ts);
    }

    public void UpdateCMDS()
    {
        ThingInfo.UpdateBnts();
    }

    /// <summary>
    /// Closes what belongs to the selection: the npc info window and the info panel.
    /// </summary>
    public void CancelSelect()
    {
        if (Wnd_NpcInfo.Instance.isShowing)
        {
            Wnd_NpcInfo.Instance.Hide();
        }
        ThingInfo.ShowThing();
    }

    /// <summary>
    /// Sets the note of main button index (0 people, 1 sect); null clears it.
    /// </summary>
    public void SetMainBntMsg(int index, string msg)
    {
        // The note is stored even before the window is built; a note set then reaches its label on
        // the next call, because both labels are rewritten every time.
        MainBntMsg[index] = msg;
        if (UIInfo != null)
        {
            UIInfo.m_bntmsg0.text = MainBntMsg[0];
            UIInfo.m_bntmsg1.text = MainBntMsg[1];
        }
    }

    /// <summary>
    /// Opens the head message. ChangeHeadMsg only swaps the text, and EndHeadMsg clears and hides
    /// it.
    /// </summary>
    public void BeginHeadMsg(string msg)
    {
        UIInfo.m_headmsg.visible = true;
        UIInfo.m_headmsg.text = msg;
    }

    public void ChangeHeadMsg(string msg)
    {
        UIInfo.m_headmsg.text = msg;
    }

    public void EndHeadMsg()
    {
        UIInfo.m_headmsg.text = null;
        UIInfo.m_headmsg.visible = false;
    }
}
