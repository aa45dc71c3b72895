/*
 * Drives the in-game info panel for the current selection: one thing (NPC, building, item or
 * plant), one map area, or a group of NPCs. ShowThing and ShowThings set the selection fields.
 * UpdateThing or UpdateThings then picks a page of the Mode controller and fills it, and
 * UpdateBnts rebuilds the command, story and magic button lists from pooled children. OnUpdate
 * repeats that refresh every frame while the panel is visible, so the shown values follow the game
 * state without per-field events. Button handlers change the selected NPC directly, open
 * Wnd_NpcInfo at a tab, or switch UILogicMgr into an individual-command mode. Hovering a command
 * draws up to ten target lines through MapRender using line IDs 10000 to 10009.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.Fight;
using ObnoVo.Modifier;
using ObnoVo.UI.InGame;
using ObnoVo.SaveLoad;

/// <summary>
/// Panel_Base subclass that owns the generated UI_Panel_ThingInfo view. Static handlers are wired
/// once in the constructor. The contents are rebuilt by the Show and Update methods, and OnShow
/// adds nothing.
/// </summary>
public class Panel_ThingInfo : Panel_Base
{

    /// <summary>
    /// The view component; every widget this class reads or writes is reached through it.
    /// </summary>
    private UI_Panel_ThingInfo Panel;

    /// <summary>
    /// Group selection. ShowThings clears it first. While it holds more than one entry, OnUpdate
    /// refreshes the group view instead of thing and area.
    /// </summary>
    private List<Thing> things;
    /// <summary>
    /// Single selection. ShowThing resets both fields to null before assigning whichever of its
    /// arguments is non-null, so a previous selection never leaks into the next one.
    /// </summary>
    Thing thing;
    AreaBase area;

    /// <summary>
    /// Sub-panel for a building's production queue. UpdateThing clears it at the start of every
    /// refresh, and ShowBuilding sets it again only when the building has produce entries.
    /// </summary>
    private Panel_BuildingProduceList ProduceList;

    /// <summary>
    /// DesColor and DesFlag are indexed by the per-kind rank in room.RoomFengshuiRs inside
    /// GetRoomFengshui. Rank 0 gives FF0000 with "---", 1 gives 660000 with "-", and 2 gives 009900
    /// with "+++".
    /// </summary>
    private static string[] DesColor = new string[]{"FF0000","660000", "009900"};
    private static string[] DesFlag = new string[]{"---","-", "+++"};
    /// <summary>
    /// Indexed by (int)building.FengShui in GetRoomFengshui. Index 0 is blank, 1 to 3 are falling
    /// pluses and 4 to 6 are rising minuses, so a rank whose value is 4 prints "-".
    /// </summary>
    private static string[] FlagTxt = new string[]{ "", "+++", "++","  +", "-", "--", "---" };
    private GameObject SelectObj;

    private List<BntData> BntList = new List<BntData>();
    private Dictionary<g_emSelectThingSort, List<BntData>> m_lisThingPBntTemplate = new Dictionary<g_emSelectThingSort, List<BntData>>();

    /// <summary>
    /// Wires every handler whose behaviour depends only on the fields read at click time. It
    /// therefore runs once, and the per-selection state comes from thing, area and things when the
    /// event fires.
    /// </summary>
    public Panel_ThingInfo(UI_Panel_ThingInfo p)
    {
        Panel = p;

        // The produce list lives inside this panel's view, so its wrapper is built from the child
        // component here.
        ProduceList = new Panel_BuildingProduceList(Panel.m_Producelist);

        // With opaque off, clicks on the empty space of the command list are not caught by the
        // list itself.
        Panel.m_cmdbnts.opaque = false;

        // Focus button. It locks the camera on the selected thing, or looks at the first grid of
        // the selected area. If both are set, LookKey runs after LockAtThing and has the final
        // say. An area is expected to have at least one grid.
        Panel.m_n24.onClick.Add(() =>
        {
            if (thing != null)
            {
                MapCamera.Instance.LockAtThing(thing);
            }

            if (area != null)
            {
                MapCamera.Instance.LookKey(area.m_lisGrids[0]);
            }
        });

        // The clicked child's index is cast straight to g_emPracticeBehaviourKind, so the order of
        // m_n47's children must match that enum. For example, clicking the third child sets mode
        // 2. Non-NPC selections are ignored.
        Panel.m_n47.onClickItem.Add((e) =>
        {
            Npc npc = thing as Npc;

            if (npc == null)
            {
                return;
            }

            int index = Panel.m_n47.GetChildIndex(e.data as GObject);

            npc.PropertyMgr.Practice.ChangeMode((g_emPracticeBehaviourKind)index);
        });

        // Both the rename icon and the name text route to ChangeName. ChangeName returns early
        // unless m_n60 is visible, so clicking the name only works where renaming is allowed.
        Panel.m_n60.onClick.Add(ChangeName);
        Panel.m_n12.onClick.Add(ChangeName);

        // Gives the first four practice-mode children their tooltips, in the same index order the
        // click handler above uses. Any further child gets an empty tooltip.
        for (int i = 0; i < Panel.m_n47.numChildren; i++)
        {
            var child = Panel.m_n47.GetChildAt(i);
            string tip = string.Empty;

            switch (i)
            {
                case 0:
                    tip = TFMgr.Get("弟子会自己安排修炼时间和行为");
                break;
                case 1:
                    tip = TFMgr.Get("[境界]持续修行功法直到功法达到瓶颈");
                break;
                case 2:
                    tip = TFMgr.Get("[心境]持续调整心境直到心境无暇");
                break;
                case 3:
                    tip = TFMgr.Get("[练功]自主进行练习，获取较多参悟经验。");
                break;
                default:
                break;
            }

            child.tooltips = tip;
        }

        // Each info button works as a toggle for one Wnd_NpcInfo tab, matched by button name. Info
        // is tab 0, Mood 1, Health 2, Parctice 3 and Equpt 4. If the window is already showing
        // that tab it is hidden, otherwise it is shown or updated there. The names must match
        // exactly as spelled. Info will not hide while GameMain is in TeachMode.
        Panel.m_NpcInfoBnts.onClickItem.Add((e) =>
        {
            GButton button = e.data as GButton;
            switch (button.name)
            {
                case "Info":
                if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 0 && !GameMain.Instance.TeachMode)
                {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                else
                {
                    Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 0);
                }
                break;
                case "Equpt":
                if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 4)
                {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                else
                {
                    Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 4);
                }
                break;
                case "Mood":
                if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 1)
                {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                else
                {
                    Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 1);
                }
                break;
                case "Health":
                if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 2)
                {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                else
                {
                    Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 2);
                }
                break;
                case "Parctice":
                if (Wnd_NpcInfo.Instance.isShowing && Wnd_NpcInfo.Instance.UIInfo.m_NpcInfoBnts.selectedIndex == 3)
                {
                        Wnd_NpcInfo.Instance.Hide();
                    }
                else
                {
                    Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 3);
                }
                break;
                default:
                break;
            }
        });

        // Folding lets ShowNpc hide buttons per NPC without leaving gaps. Each tooltip is copied
        // from the button title once, here.
        Panel.m_NpcInfoBnts.foldInvisibleItems = true;
        foreach (var child in Panel.m_NpcInfoBnts.GetChildren())
{
            child.tooltips = child.asButton.title;
}

        // Page 10 of m_Mode is the group page that ShowNpcs selects. There the whole things list
        // enters IndividualCommand mode as MulAttack. Otherwise only the single selected NPC does,
        // as Attack. Both use the same cursor icon.
        Panel.m_atk.onClick.Add(() =>
        {
            if (Panel.m_Mode.selectedIndex == 10)
            {
                if (things == null || things.Count == 0)
{
                    return;
}

                UIMainMenuListDef_Data uiMainMenuListDef_Data = new UIMainMenuListDef_Data();
                uiMainMenuListDef_Data.Icon = "res/Sprs/ui/icon_gongji01";
                UIMainMenuListDef_Data data = uiMainMenuListDef_Data;

                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, data, false, things, g_emIndividualCommandType.MulAttack);
            }
            else
            {
                Npc npc = thing as Npc;
                if (npc == null)
{
                    return;
}

                UIMainMenuListDef_Data uiMainMenuListDef_Data2 = new UIMainMenuListDef_Data();
                uiMainMenuListDef_Data2.Icon = "res/Sprs/ui/icon_gongji01";
                UIMainMenuListDef_Data data2 = uiMainMenuListDef_Data2;

                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, data2, false, npc, g_emIndividualCommandType.Attack);
            }
        });

        // Right-click flips AtkMode between 0 and 1, and any non-zero value goes back to 0.
        // GetAtkTip reads non-zero as the kill mode. The click is ignored while the button is
        // grayed.
        Panel.m_atk.onRightClick.Add(() =>
        {
            if (Panel.m_atk.grayed) {
                return;
            }
            Npc npc = thing as Npc;
            if (npc == null)
{
                return;
}

            npc.AtkMode = npc.AtkMode == 0 ? 1 : 0;
        });

        // Toggles DefMode the same way. GetDefTip shows non-zero as switched on.
        Panel.m_def.onClick.Add(() =>
        {
            if (Panel.m_def.grayed) {
                return;
            }
            Npc npc = thing as Npc;
            if (npc == null)
{
                return;
}

            npc.DefMode = npc.DefMode == 0 ? 1 : 0;
        });

        // Steps TargetMode forward and wraps when it reaches 3: to 1 for disciples and to 0 for
        // others. A disciple therefore cycles 1, 2, 1. ShowNpc grays this button for
        // non-disciples, so the 0 branch is only reached if the gray check is bypassed.
        Panel.m_target.onClick.Add(() =>
        {
            if (Panel.m_target.grayed) {
                return;
            }
            Npc npc = thing as Npc;
            if (npc == null)
{
                return;
}

            npc.TargetMode++;
            if (npc.TargetMode == 3)
            {
                if (npc.IsDisciple)
{
                    npc.TargetMode = 1;
}
                else
{
                    npc.TargetMode = 0;
}
            }
        });

        // Retreat command. On the group page, every NPC in things has its fight interrupted,
        // RunAway set to 180 and a JobRunAway job started at once. The group path does not check
        // the grayed state. The single path returns while the button is grayed, which ShowNpc sets
        // when the NPC is not in an interruptible fight.
        Panel.m_atkleave.onClick.Add((e) =>
        {
            if (Panel.m_Mode.selectedIndex == 10)
            {
                if (things == null || things.Count == 0)
{
                    return;
}

                foreach (Npc npc in things)
                {
                    if (npc == null)
{
                        continue;
}

                    npc.FightBody.InterruptFight();
                    npc.FightBody.RunAway = 180f;
                    npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway",null,true));
                }
            }
            else
            {
                if (Panel.m_atkleave.grayed) {
                    return;
                }
                Npc npc = thing as Npc;
                if (npc == null)
{
                    return;
}

                npc.FightBody.InterruptFight();
                npc.FightBody.RunAway = 180f;
                npc.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobRunAway",null,true));
            }
        });

        // The panel starts hidden and appears when UpdateThing or UpdateThings has something to
        // show.
        Panel.visible = false;

        Panel.m_buffs.opaque = false;

        // Priority list. Each item's text is parsed as the priority integer, so the labels must be
        // plain numbers or int.Parse throws. Items also get FixItem after their priority changes.
        Panel.m_Level.onClickItem.Add((EventContext obj) =>
        {
            if (thing == null)
            {
                return;
            }

            GButton button = obj.data as GButton;

            int pro = int.Parse(button.text);

            thing.SetPriority(pro);
            if (thing.ThingType == g_emThingType.Item)
            {
                (thing as ItemThing).FixItem();
            }
        });

        // The mood bar opens Wnd_NpcInfo at tab 1, the same tab as the Mood button, but without
        // the toggle-off behaviour.
        Panel.m_n28.onClick.Add(() =>
        {
            Wnd_NpcInfo.Instance.ShowOrUpdate(thing as Npc, 1);
        });

        Panel.m_npcjineng.foldInvisibleItems = true;

        // Registered once for the panel's lifetime. OnHide removes the HotKey and UpdateUIBntLine
        // handlers.
        EventMgr.Instance.RegisterEvent(g_emEvent.HotKey, OnHotKey);
        
        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateUIBntLine, OnUpdateUIBntLine);
        EventMgr.Instance.RegisterEvent(g_emEvent.IndividualLeave, OnIndividualLeave);
    }

    /// <summary>
    /// A selected area takes precedence over a thing. Areas, non-NPC things, puppets and zombies
    /// get a single-line text prompt prefilled with the current name. Other NPCs get Wnd_InputNpc
    /// with separate prefix and suffix names. In every prompt, an empty result or "0" counts as
    /// cancelled. GameUlt.WordCheck returning true rejects the name with a message.
    /// </summary>
    void ChangeName()
    {
        if (!Panel.m_n60.visible) {
            return;
        }
        if (area != null)
        {

            Wnd_Message.Show(area.Name,2, (name) =>
            {
                if (!string.IsNullOrEmpty(name) && name != "0")
                {
                    if (GameUlt.WordCheck(name))
                    {
                        Wnd_Message.Show(TFMgr.Get("文中含有敏感词汇，请斟酌后重书。"));
                        return;
                    }
                    // The callback reads the area field at confirm time, not a captured local. If
                    // the selection was cleared while the dialog was open, the rename is skipped.
                    if (area != null)
{
                        area.ChangeName(name);
}
                }
            }, true,TFMgr.Get("修改名称"),1,0,area.Name);
        }
        else if (thing != null)
        {
            // Only living, ordinary NPCs take the two-part name path. Puppets and zombies are
            // renamed like any other thing.
            if (thing.ThingType != g_emThingType.Npc ||(thing as Npc).IsPuppet || (thing as Npc).IsZombie)
            {
                Wnd_Message.Show(thing.GetName(), 2, (name)=>
                {
                    if (!string.IsNullOrEmpty(name) && name != "0")
                    {
                        if (GameUlt.WordCheck(name))
                        {
                            Wnd_Message.Show(TFMgr.Get("文中含有敏感词汇，请斟酌后重书。"));
                            return;
                        }
                        if (thing != null)
{
                            thing.SetName(name);
}
                    }
                }, true, TFMgr.Get("修改名称"),1,0, thing.GetName());
            }
            else
            {
                Npc npc = thing as Npc;
                if (npc == null)
                {
                    return;
                }
                // NPCs flagged ComeNpc are refused with a message before the name dialog opens.
                if (npc != null && npc.ComeNpc)
                {
                    Wnd_Message.Show(TFMgr.Get("轮回者不能改变姓名。"));
                    return;
                }
                // The word check runs on the joined prefix and suffix. After ChangeName, a
                // ThingUpdate event is raised so listeners, including OnThingUpdateData here,
                // redraw the new name.
                Wnd_InputNpc.Instance.InputName((f,l,n,sex)=>{
                    if (string.IsNullOrEmpty(f) || string.IsNullOrEmpty(l) || npc == null)
{
                        return;
}

                    if (GameUlt.WordCheck(f+l))
                    {
                        Wnd_Message.Show(TFMgr.Get("文中含有敏感词汇，请斟酌后重书。"));
                        return;
                    }

                    npc.PropertyMgr.ChangeName(f,l);
                    EventMgr.Instance.EventTrigger(ObnoVo.g_emEvent.ThingUpdate,npc);
                }, npc.PropertyMgr.PrefixName, npc.PropertyMgr.SuffixName);
            }
        }
    }

    /// <summary>
    /// Cancels the selection in the main window before hiding. Hiding only the panel would leave
    /// the thing selected on the map.
    /// </summary>
    public void Hide()
    {
        Wnd_GameMain.Instance.CancelSelect();
        Panel.visible = false;
    }

    /// <summary>
    /// A ThingUpdate for the currently shown thing re-runs ShowThing in full. That re-registers
    /// this handler, reselects the thing and plays the selection sound again. Updates for other
    /// things are ignored.
    /// </summary>
    void OnThingUpdateData(Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
        {
            return;
        }

        ShowThing(thing);
    }

    /// <summary>
    /// Refreshes the single-selection page. It is called from ShowThing and from OnUpdate every
    /// frame. With nothing selected it hides the panel and clears lastnpc, so the next NPC
    /// selection counts as new in ShowNpc.
    /// </summary>
    void UpdateThing(Thing t = null, AreaBase a = null)
    {
        // Cleared on every call. ShowBuilding puts the building back only while it still has
        // produce entries, so the list disappears as soon as the condition stops holding.
        ProduceList.SetBuilding(null);

        if (t == null && a == null)
        {
            lastnpc = null;
            Panel.visible = false;
            
            return;
        }

        Panel.visible = true;
        
        if (t != null)
        {
            // The page is chosen by def.Type. A hidden NPC makes the panel call Hide, which also
            // cancels the map selection. Every branch except Npc clears lastnpc. A type not listed
            // leaves the previous page in place.
            switch (t.def.Type)
            {
                case g_emThingType.Building:
                {
                    ShowBuilding();
                    lastnpc = null;
                    break;
                }
                case g_emThingType.Item:
                {
                    ShowItem();
                    lastnpc = null;
                    break;
                }
                case g_emThingType.Npc:
                {
                    if ((t as Npc).IsHide)
                    {
                        Hide();
                        return;
                    }
                    else
                    {
                        ShowNpc();
                    }
                    break;
                }
                case g_emThingType.Plant:
                {
                    ShowPlant();
                    lastnpc = null;
                    break;
                }
            }
        }

        // Highlights the area on every refresh. ShowThing undoes this with Show(false, true)
        // before switching to another selection.
        if (a != null)
        {
            area.Show(true,false);
            ShowArea();
        }

        // The buttons are rebuilt every frame, which is how their selected state and the live
        // Shift key state stay current.
        if (t!= null || a!= null)
        {
            UpdateBnts();
        }
    }

    /// <summary>
    /// 选取多个角色时候调用此接口
    /// </summary>
    public void ShowThings(List<Thing> ts)
    {
        // Cleared first, so a null or single-entry list leaves no group behind. A single entry is
        // delegated to Wnd_GameMain.ShowThingInfo as a normal single selection.
        things = null;

        if (ts == null) {
            return;
        }

        if (ts.Count == 1)
        {
            Wnd_GameMain.Instance.ShowThingInfo(ts[0]);
            return;
        }

        // Calling ShowThing with no arguments drops any single selection and hides the panel.
        // UpdateThings then makes it visible again for the group.
        ShowThing();
        
        things = ts;
        UpdateThings();
    }

    /// <summary>
    /// Fills the group page (Mode index 10). Only attack and retreat are offered, both enabled.
    /// Defence and target mode are per-NPC settings, so they are hidden.
    /// </summary>
    void ShowNpcs()
    {
        Panel.m_Mode.selectedIndex = 10;

        Panel.m_atk.grayed = false;
        Panel.m_atk.m_AtkMode.selectedIndex = 0;
        Panel.m_atk.SetTooltip(null);
        
        Panel.m_atkleave.grayed = false;

        Panel.m_def.visible = false;
        Panel.m_target.visible = false;

        Panel.m_atk.visible = true;
        Panel.m_atkleave.visible = true;

        // Sorts disciples first, then by ascending ID. The key is 900000000 for a disciple minus
        // the ID, compared in descending order. For example, disciple ID 5 gives 899999995,
        // disciple ID 9 gives 899999991 and non-disciple ID 3 gives -3, so the order is 5, 9, 3.
        // Every entry is cast to Npc here.
        things.Sort((Thing n1, Thing n2) =>
        {
            int n2f = ((n2 as Npc).IsDisciple ? 900000000 : 0) - n2.ID;
            int n1f = ((n1 as Npc).IsDisciple ? 900000000 : 0) - n1.ID;
            return n2f.CompareTo(n1f);
        });
        
        for (int i=0;i < things.Count;i++)
        {
            Npc npc = things[i] as Npc;

            // Dead, invalid and corpse NPCs are skipped, so no head is refreshed for them on this
            // pass.
            if (npc.IsDeath || !npc.IsValid || npc.IsCorpse) {
                continue;
            }

            UI_Bnt_NpcHead child = null;
            if (Panel.m_n131.numItems > i)
            {
                child = Panel.m_n131.GetChildAt(i) as UI_Bnt_NpcHead;
            }

            if (child == null) {
                child = Panel.m_n131.AddItemFromPool() as UI_Bnt_NpcHead;
            }

            // Pooled heads are reused by position. The NPC is stored in data3 so the click handler
            // can find which NPC a head stands for.
            Wnd_GameMain.UpdateNpcHead(child, npc);
            
            child.data3 = npc;
            child.onClick.Add(OnNpcsItemClick);
        }

        // Returns heads beyond the group size to the pool, so the list shrinks when NPCs leave the
        // selection.
        if (Panel.m_n131.numItems> things.Count)
        {
            for(int i= things.Count; i< Panel.m_n131.numChildren; i++)
            {
                Panel.m_n131.RemoveChildToPoolAt(i);
            }
        }
    }

    /// <summary>
    /// Ctrl-click removes that NPC from the group and reselects the rest through
    /// UILogicMode_Select. A plain click narrows the selection to that single NPC.
    /// </summary>
    void OnNpcsItemClick(EventContext context)
    {
        UI_Bnt_NpcHead child= context.sender as UI_Bnt_NpcHead;

        if (Input.GetKey(KeyCode.LeftControl))
        {
            List<Thing> rs = new List<Thing>();
            rs.AddRange(things);
            rs.Remove(child.data3 as Thing);

            Debug.Log((child.data3 as Thing).GetName());
            Debug.Log(Panel.m_n131.GetChildIndex(child));
            
            UILogicMode_Select.Instance.ClearSelect();
            UILogicMode_Select.Instance.SelectNpcs(rs);
        }
        else
        {
            UILogicMode_Select.Instance.SelectThing(child.data3 as Thing);
        }
    }

    /// <summary>
    /// Hides the panel on an empty group. The first entry decides the group type, and only NPC
    /// groups get content.
    /// </summary>
    void UpdateThings()
    {
        if (things == null || things.Count == 0)
        {
            Panel.visible = false;

            return;
        }

        Panel.visible = true;
        
        if (things[0].ThingType == g_emThingType.Npc)
        {
            ShowNpcs();
        }
    }

    /// <summary>
    /// Order matters here. The previous area's highlight is restored and the event handlers are
    /// removed before the fields are cleared. This way a stale area or thing never keeps receiving
    /// updates, and handlers are not registered twice.
    /// </summary>
    public void ShowThing(Thing t = null, AreaBase a = null)
    {
        if (area != null)
        {
            area.Show(false,true);
            // With no argument, all areas are shown normally again. When a new area is selected
            // below, ShowAllArea is called with that area's def name instead.
            ObnoVo.AreaMgr.Instance.ShowAllArea();
        }

        EventMgr.Instance.RemoveEvent(g_emEvent.ThingUpdate,OnThingUpdateData);
        EventMgr.Instance.RemoveEvent(g_emEvent.BagUpdate, OnBagUpdateData);

        thing = null;
        area = null;

        Panel.m_fengshui.visible = false;

        Panel.m_ExInfo.selectedIndex = 0;

        if (t != null)
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
            EventMgr.Instance.RemoveEvent(g_emEvent.BagUpdate, OnBagUpdateData);

            thing = t;
            thing.Selected(true);
            
            Panel.m_n12.text = t.GetName();
            Panel.m_count.text ="x" + t.Count;

            Panel.m_ExInfo.selectedIndex = 0;

            // The element icon page is the numeric value of t.ElementKind, so the controller's
            // pages must follow that enum's order.
            Panel.m_n16.m_Fouls.selectedIndex = (int)t.ElementKind;

            // NPCs get their own click sound; every other thing and every area use the generic
            // one.
            if (t.ThingType == g_emThingType.Npc)
            {
                GameWatch.Instance.PlayUIAudio("Sound/UI/clicknpc");
            }
            else
            {
                GameWatch.Instance.PlayUIAudio("Sound/UI/click");
            }
        }

        if (a != null)
        {
            area = a;
            Panel.m_n12.text = TFMgr.Get("一个区域");
            
            ObnoVo.AreaMgr.Instance.ShowAllArea(area.def.Name);

            GameWatch.Instance.PlayUIAudio("Sound/UI/click");
        }
        
        // UpdateThing builds the page. UpdateBnts then runs again here, but not for a hidden
        // thing, whose NPC branch has already hidden the panel.
        UpdateThing(t, a);

        if ((t!= null && !t.IsHide )|| a!= null)
        {
            UpdateBnts();
        }
    }

    /// <summary>
    /// Hover on a command or magic button. Its data holds the action object, whose target lines are
    /// drawn. Buttons whose data is not a ThingUIActionBntBase, such as story buttons with int
    /// data, draw nothing.
    /// </summary>
    void OnBntTouchBegin(EventContext context)
    {
        GButton bnt = context.sender as GButton;

        if (bnt == null)
        {
            return;
        }

        ThingUIActionBntBase actbnt = bnt.data as ThingUIActionBntBase;

        if (actbnt != null)
        {
            ShowLines(actbnt);
        }
    }

    /// <summary>
    /// Draws lines from the selected thing to each target of the action. A null action falls back
    /// to CurBnt, the last clicked command, which is how OnUpdateUIBntLine redraws. All ten line
    /// slots are cleared first. Then one line per target is drawn up to ten, so 14 targets draw
    /// only the first 10, using IDs 10000 to 10009.
    /// </summary>
    public void ShowLines(ThingUIActionBntBase actbnt)
    {
        if (thing == null)
        {
            return;
        }

        if(actbnt == null)
        {
            actbnt = CurBnt;
        }

        if (actbnt == null)
        {
            return;
        }

        if (!actbnt.IsEnable(thing, area))
        {
            return;
        }

        // Clearing first removes lines left by a previous action that had more targets.
        for (int i = 0; i < 10; i++)
        {
            MapRender.Instance.LineView.SetLine(10000 + i);
        }

        List<Vector3> targetPos = actbnt.GetTargetPos(thing, area);
        if (targetPos == null)
        {
            for (int i = 0; i < 10; i++)
            {
                MapRender.Instance.LineView.SetLine(10000 + i);
            }
        }
        else
        {
            for (int i = 0; i < Mathf.Min(10, targetPos.Count); i++)
            {
                MapRender.Instance.LineView.SetLineBegin(10000 + i, thing);
                MapRender.Instance.LineView.LinkTarget(targetPos[i],10000+i);
            }
        }
    }

    /// <summary>
    /// Removes the target lines when the pointer leaves a button. Lines are kept while in
    /// IndividualCommand mode with Left Shift held, so they stay visible while more targets are
    /// being picked.
    /// </summary>
    void OnBntTouchEnd()
    {
        if (UILogicMgr.Instance.GetCurMode().Mode == g_emUILogicMode.IndividualCommand && Input.GetKey(KeyCode.LeftShift))
            return;

        if (thing == null)
        {
            return;
        }

        if (SelectObj != null)
        {
            SelectObj.SetActive(false);
        }

        for (int i = 0; i < 10; i++)
        {
            MapRender.Instance.LineView.SetLine(10000 + i);
        }
    }

    /// <summary>
    /// The last command clicked. Every click handler clears it first, and OnClickCMD sets it again
    /// only once the action has passed its enable check.
    /// </summary>
    public ThingUIActionBntBase CurBnt;

    /// <summary>
    /// Runs a command button. Grayed or disabled actions are ignored. Act runs inside try so an
    /// exception is logged instead of breaking the UI event chain. If the action asks for it, the
    /// panel hides afterwards even when Act threw.
    /// </summary>
    void OnClickCMD(EventContext context)
    {
        CurBnt = null;
        UI_ThingCMDButton p = context.sender as UI_ThingCMDButton;

        if (p.grayed) {
            return;
        }

        ThingUIActionBntBase action = p.data as ThingUIActionBntBase;

        if (!action.IsEnable(thing, area))
        {
            return;
        }

        try
        {
            CurBnt = action;

            action.Act(thing, area);

            ShowLines(action);
        }
        catch (Exception e)
        {
            KLog.Err(e.ToString());
        }

        if (action.Hide)
        {
            Hide();
        }
    }
        
    /// <summary>
    /// Story button. Its data is the index into thing.def.StoryBnts that UpdateBnts stored. A Lua
    /// script takes precedence and runs with the thing bound as "bind". Otherwise a simple action
    /// command is queued. The default animation is "gain" and the default icon is the hand icon.
    /// </summary>
    void OnClickStoryBnt(EventContext context)
    {
        CurBnt = null;
        UI_ThingCMDButton p = context.sender as UI_ThingCMDButton;
        int bnti = (int)p.data;
        MenuData data = thing.def.StoryBnts[bnti];

        if (!string.IsNullOrEmpty(data.Script))
        {
            LuaMgr.Instance.NpcDoLua(null, data.Script,new Dictionary<string, object> { { "bind", thing } });
        }
        else
        {
            if (data.Appoint == 0)
            {
                CommandSimpleAction action = thing.AddSimpleActionCommand(data.Cost,string.IsNullOrEmpty(data.Ani) ? "gain" : data.Ani, data.Name, "ThingStory", 0,null,1,string.IsNullOrEmpty(data.Icon)?"res/Sprs/ui/icon_hand": data.Icon);
                action.SetIcon();
                // P1 keeps the story index and StoryCMD keeps the command ID. UpdateBnts uses both
                // to find the running story command and show only its button as a cancel.
                action.P1 = ExParam.Create(bnti);

                thing.StoryCMD = action.ID;
            }
            else
            {
                // Appoint 1 asks for a Worker and 2 for a Disciple. Any other non-zero value still
                // opens the picker, with Normal rank.
                g_emNpcRank rank = g_emNpcRank.Normal;
                if (data.Appoint == 1)
                {
                    rank = g_emNpcRank.Worker;
                }
                if (data.Appoint == 2)
                {
                    rank = g_emNpcRank.Disciple;
                }
                Wnd_SelectNpc.Instance.Select((rs)=>
                {
                    // Only the first picked NPC is bound. An empty or null pick queues nothing.
                    if (rs != null && rs.Count > 0)
                    {
                        CommandSimpleAction action = thing.AddSimpleActionCommand(data.Cost, string.IsNullOrEmpty(data.Ani) ? "gain" : data.Ani, data.Name, "ThingStory", 0, null, 1, string.IsNullOrEmpty(data.Icon) ? "res/Sprs/ui/icon_hand" : data.Icon);
                        action.BindNpc = rs[0];
                        action.SetIcon();
                        action.P1 = ExParam.Create(bnti);

                        thing.StoryCMD = action.ID;
                    }
                },rank,1,1,null,null,TFMgr.Get("指定交互角色"));
            }
        }
    }

    /// <summary>
    /// Finishes the running story command and resets StoryCMD to 0, so UpdateBnts lists every story
    /// button again. It relies on StoryCMD still resolving to a CommandSimpleAction.
    /// </summary>
    void OnClickStoryBntCancel(EventContext context)
    {
        CurBnt = null;
        UI_ThingCMDButton p = context.sender as UI_ThingCMDButton;
        CommandSimpleAction action = CommandMgr.Instance.FindCommandByID(thing.StoryCMD) as CommandSimpleAction;
        action.FinishCommand(true,false);
        thing.StoryCMD = 0;
    }

    /// <summary>
    /// Rebuilds the button lists in three passes. Story buttons and then sort-specific commands
    /// share the counter i in m_cmdbnts, so the commands follow the story buttons. i then restarts
    /// at -1 for the magic or skill list. Pooled buttons are reused by position and surplus ones
    /// are returned afterwards.
    /// </summary>
    public void UpdateBnts()
    {
        // The sort normally comes from the current selection mode. It is forced to Npc whenever
        // the selected thing is an NPC.
        g_emSelectThingSort sort = UILogicMode_Select.Instance.CurSelectType;
        if (thing != null && thing.ThingType == g_emThingType.Npc)
        {
            sort = g_emSelectThingSort.Npc;
        }

        int i = -1;

        if (thing != null && thing.Actable)
        {
            if (thing.def.StoryBnts!=null && thing.AtG)
            {
                if (thing.CheckWorkingAfterPutdown())
                {
                    // While a story command is running, only the button whose index equals the
                    // command's P1 is shown, selected and titled with the cancel prefix. Otherwise
                    // every story button is shown. For example, with three story buttons and P1
                    // equal to 1, only button 1 appears, as a cancel.
                    for (int j = 0; j < thing.def.StoryBnts.Count; j++)
                    {
                        CommandSimpleAction action = CommandMgr.Instance.FindCommandByID(thing.StoryCMD) as CommandSimpleAction;

                        bool select = action != null && (action.P1.Get<int>() == j);

                        if (action != null && select == false)
                        {
                            continue;
                        }

                        MenuData data = thing.def.StoryBnts[j];

                        i++;
                        UI_ThingCMDButton p = null;
                        if (Panel.m_cmdbnts.numChildren <= i)
                        {
                            p = Panel.m_cmdbnts.AddItemFromPool() as UI_ThingCMDButton;
                        }
                        else
                        {
                            p = Panel.m_cmdbnts.GetChildAt(i) as UI_ThingCMDButton;
                        }

                        p.title = (select ? TFMgr.Get("取消") : string.Empty) +  data.Name;
                        p.selected = select;
                        p.tooltips = data.Desc;
                        p.icon = string.IsNullOrEmpty(data.Icon) ? "res/Sprs/ui/icon_hand" : data.Icon;

                        p.data = j;

                        // A pooled button may have been a command button on an earlier pass, so
                        // all handlers are removed before the story handler is attached. Story
                        // buttons get no hover lines.
                        p.onRollOver.Remove(OnBntTouchBegin);
                        p.onRollOut.Remove(OnBntTouchEnd);
                        p.onClick.Remove(OnClickCMD);
                        p.onClick.Remove(OnClickStoryBnt);
                        p.onClick.Remove(OnClickStoryBntCancel);

                        if (!select)
                        {
                            p.onClick.Add(OnClickStoryBnt);
                        }
                        else
                        {
                            p.onClick.Add(OnClickStoryBntCancel);
                        }
                    }
                }
            }
        }

        // For NPCs marked IsGod, both the command list and the magic section are suppressed.
        bool isTeacher = false;
        if ((sort == g_emSelectThingSort.Npc) && (thing as Npc).IsGod)
{
            isTeacher = true;
}

        Dictionary < g_emSelectThingSort,List<ThingUIActionBntBase>> cmds = ThingUICommandDefine.sThingUICommands;

        // sThingUICommands lists the commands for each selection sort. IsVaild decides whether a
        // command appears at all, while IsEnable only grays it.
        if (cmds != null && cmds.ContainsKey(sort) && !isTeacher)
        {
            List<ThingUIActionBntBase> listact = cmds[sort];

            for (int j = 0; j < listact.Count; j++)
            {
                ThingUIActionBntBase act = listact[j];

                if (!act.IsVaild(thing, area))
                {
                    continue;
                }

                i++;
                UI_ThingCMDButton p = null;
                if (Panel.m_cmdbnts.numChildren <= i)
                {
                    p = Panel.m_cmdbnts.AddItemFromPool() as UI_ThingCMDButton;
                }
                else{
                    p = Panel.m_cmdbnts.GetChildAt(i) as UI_ThingCMDButton;
                }

                // index and ThingSort are written onto shared action objects on each rebuild, so
                // they describe the most recent rebuild.
                act.index = j;
                act.ThingSort = sort;

                var isShift = Input.GetKey(KeyCode.LeftShift);

                // A Shift-capable action is shown unselected, without the cancel prefix, while
                // Left Shift is held. Its m_shift marker is visible only in that state.
                bool select = (!act.Shift || !isShift) ? act.IsActed(thing, area) : false;
                p.title = (select ? TFMgr.Get("取消") : string.Empty) + act.Name;
                p.selected = select;
                p.m_shift.visible = act.Shift ? isShift : false;

                // The tooltip adds the work kind when there is one, and a Shift hint for actions
                // that accept several targets.
                string desc = act.Desc;
                if (act.WorkKind != g_emBehaviourWorkKind.None)
                {
                    desc += string.Format(TFMgr.Get("\n[color=#0000FF]所属工作:{0}[/color]"),GameDefine.GetWorkName(act.WorkKind,false));
                }
                if (act.Shift)
{
                    desc += TFMgr.Get("\n-\n[color=#009900][按住Shift可指定多个目标][/color]");
}

                // For a plant area that already has a crop set, the button shows that plant's
                // name, description and texture instead of the action's own. This assumes the
                // selected area is an AreaPlant.
                if (act.Flag == "PlantArea")
                {
                    AreaPlant area = this.area as AreaPlant;
                    if (string.IsNullOrEmpty(area.PlantName))
                    {
                        p.tooltips = desc;
                        p.icon = act.Icon;
                    }
                    else
                    {
                        ThingDef plantDef = ThingMgr.Instance.GetDef(g_emThingType.Plant, area.PlantName);
                        p.tooltips = plantDef.ThingName+"\n"+plantDef.Desc;
                        p.icon = plantDef.GetTexPath();
                    }
                }
                else if (act.Flag == "TangArea")
                {
                    // For a Tang area bound to a tang (BindTang not 0), the tooltip shows the tang
                    // name, its master and its mastery. "无" stands in for a missing master or
                    // mastery, and a fixed background icon is used when no mastery def is found.
                    AreaTang area = this.area as AreaTang;
                    if (area.BindTang == 0)
                    {
                        p.tooltips = desc;
                        p.icon = act.Icon;
                    }
                    else
                    {
                        ObnoVo.SchoolMgr.Tang tang = ObnoVo.SchoolMgr.Instance.GetTang(area.BindTang);
                        TangMasteryDef def = ObnoVo.SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
                        if (def != null)
{
                            p.icon = def.Icon;
}
                        else
{
                            p.icon = "Res/Sprs/ui/xrui_bg42";
}

                        Thing thg = ThingMgr.Instance.FindThingByID(tang.Master);
                        p.tooltips = string.Format(TFMgr.Get("{0}\n堂主：{1}\n\n专精：{2}\n{3}"),tang.Name,thg!=null?thg.GetName():TFMgr.Get("无"),def!=null? def.DisplayName:TFMgr.Get("无"),def!=null?def.Desc:string.Empty);
                    }
                }
                else
                {
                    p.tooltips = desc;
                    p.icon = string.IsNullOrEmpty(act.Icon) ? "res/Sprs/ui/icon_hand" : act.Icon;
                }
                p.data = act;
                // The gray state mirrors IsEnable. OnClickCMD checks it again, so a stale gray
                // state cannot run a disabled action.
                p.grayed = !act.IsEnable(thing,area);
                p.onClick.Remove(OnClickCMD);
                p.onClick.Remove(OnClickStoryBnt);
                p.onClick.Remove(OnClickStoryBntCancel);
                p.onClick.Add(OnClickCMD);
                p.onRollOver.Add(OnBntTouchBegin);
                p.onRollOut.Add(OnBntTouchEnd);
            }
        }
        
        // Returns command buttons beyond the last one filled to the pool.
        if (Panel.m_cmdbnts.numChildren > i + 1)
        {
            for (int j = i + 1; j < Panel.m_cmdbnts.numChildren; j++)
            {
                Panel.m_cmdbnts.RemoveChildToPoolAt(j);
            }
        }

        i = -1;

        Npc npc = thing as Npc;

//------------------------------------------------------------------------------
        Panel.m_magicplane.visible = false;
        // Magics and fight skills are offered only for the player's own disciples that are not
        // visitors. For every other selection the magic panel stays hidden.
        if (sort == g_emSelectThingSort.Npc && thing.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple && !npc.IsVistor )
        {
            // Outside combat, and when not under the thundering flag, the NPC's learned magics are
            // listed. Otherwise the fight skills are listed, but only while fighting or
            // thundering. An idle disciple with no magics reaches the else branch and ends with
            // the panel hidden.
            if (!npc.FightBody.IsFighting && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_THUNDERING) && npc.PropertyMgr.Practice.Magics.Count > 0)
            {
                if (!isTeacher)
                {
                    //非战斗状态下的法术
                    for (int j = 0; j < npc.PropertyMgr.Practice.Magics.Count; j++)
                    {
                        string magicname = npc.PropertyMgr.Practice.Magics[j];
                        NpcMagicBnt magic = NpcMagicBnt.GetBntData(magicname);

                        // Magics that have no button definition, or are not valid for the current
                        // selection, are skipped without taking a slot.
                        if (magic == null || !magic.IsVaild(thing, area))
                        {
                            continue;
                        }

                        i++;
                        UI_ThingMagicButton p = null;
                        if (Panel.m_magicbnts.numChildren <= i)
                        {
                            p = Panel.m_magicbnts.AddItemFromPool() as UI_ThingMagicButton;
                        }
                        else
                        {
                            p = Panel.m_magicbnts.GetChildAt(i) as UI_ThingMagicButton;
                        }

                        magic.index = j;
                        magic.ThingSort = sort;

                        var isShift = Input.GetKey(KeyCode.LeftShift);

                        bool select = (!magic.Shift || !isShift) ? magic.IsActed(thing, area) : false;
                        p.title = (select ? TFMgr.Get("取消") : string.Empty) + magic.Name;
                        p.selected = select;

                        string desc = magic.Desc;
                        // Each cost is shown with the current stock in brackets and turns red when
                        // short. For example, CostLing 500 against LingV 300 shows a red line with
                        // 500 and (300). Age is compared with the remaining lifespan, MaxAge minus
                        // Age. Item costs print name, need and warehouse count, and Gong is
                        // compared with StageValue.
                        MagicDef mdef = PracticeMgr.Instance.GetMagicDef(magicname);

                        string tiplist = string.Empty;//description
                        if (mdef.CostLing > 0)
                        {
                            string ling = string.Format(TFMgr.Get("\n灵气：{0:N0}({1:N0})"), mdef.CostLing,npc.LingV);
                            if (mdef.CostLing > npc.LingV)
                            {
                                ling = "[color=#FF0000]" + ling + "[/color]";
                            }
                            tiplist += ling;
                        }
                        if (mdef.CostAge > 0)
                        {
                            string age = string.Format(TFMgr.Get("\n寿元：{0:N0}({1:N0})"), mdef.CostAge, (npc.MaxAge - npc.Age));
                            if (mdef.CostAge > npc.MaxAge - npc.Age)
                            {
                                age = "[color=#FF0000]" + age + "[/color]";
                            }
                            tiplist += age;
                        }
                        if (mdef.ItemCost != null && mdef.ItemCost.Count > 0)
                        {
                            foreach (ItemCostData itemcost in mdef.ItemCost)
                            {
                                ThingDef itemdef = ThingMgr.Instance.GetDef(g_emThingType.Item, itemcost.name);
                                int count = World.Instance.Warehouse.GetItemCount(itemcost.name);
                                string need = string.Format("\n{0}: {1}/{2}", itemdef.ThingName, itemcost.count, count);
                                if (itemcost.count > count)
                                {
                                    need = "[color=#FF0000]" + need + "[/color]";
                                }
                                tiplist += need;
                            }
                        }
                        if (mdef.CostGong > 0)
                        {
                            string gong = string.Format(TFMgr.Get("\n修为：{0:N0}({1:N0})"), mdef.CostGong, npc.PropertyMgr.Practice.StageValue);
                            if (mdef.CostGong > npc.PropertyMgr.Practice.StageValue)
                            {
                                gong = "[color=#FF0000]" + gong + "[/color]";
                            }
                            tiplist += gong;
                        }
                        if (!string.IsNullOrEmpty(tiplist))
                        {
                            desc += "\n" + tiplist;
                        }
                        p.tooltips = desc;
                        p.icon = magic.Icon;
                        p.data = magic;
                        p.m_cd.fillAmount = 0;
                        p.grayed = !magic.IsEnable(thing, area);

                        // Cleared because the closure captures this particular magic. A pooled
                        // button reused for another magic must not keep the old handler.
                        p.onClick.Clear();
                        p.onClick.Add((context) =>
                        {
                            UI_ThingMagicButton bnt = context.sender as UI_ThingMagicButton;

                            ThingUIActionBntBase action = bnt.data as ThingUIActionBntBase;

                            if (!action.IsEnable(thing, area))
                            {
                                return;
                            }

                            // The enable check runs again at click time. Act is guarded like
                            // OnClickCMD. The replay record is written after the try block, so it
                            // is written even when Act threw.
                            try
                            {
                                action.Act(thing, area);
                            }
                            catch (Exception e)
                            {
                                KLog.Err(e.ToString());
                            }

                            ReplayMgr.Instance.RecordCMD(new ReplayCommandThingBnt(thing,area,magic.ThingSort,magic.index,false));

                            if (action.Hide)
                            {
                                Hide();
                            }
                        });
                        p.onRollOver.Add(OnBntTouchBegin);
                        p.onRollOut.Add(OnBntTouchEnd);
                    }
                    // The plane becomes visible only if at least one button was filled.
                    if (i >= 0)
{
                        Panel.m_magicplane.visible = true;
}
                }
            }
            else
            {
                if (npc.FightBody.IsFighting || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_THUNDERING))
                {
                    //只有战斗状态下才能用
                    if (npc.FightBody.Skills.Count > 0)
                    {
                        // Each skill's value is compared with World.Instance.TolSecond to get the
                        // cooldown fill. With cd 10, a value of 100 and TolSecond 104, the fill is
                        // 1 - 4/10 = 0.6. The skill is ready when the fill reaches 0 or below.
                        // Empty keys and skills with ShowInUI of 0 or less are skipped.
                        foreach (var skill in npc.FightBody.Skills)
                        {
                            if (string.IsNullOrEmpty(skill.Key))
                            {
                                continue;
                            }

                            FightSkillDef skilldef = FightMgr.Instance.GetSkillDef(skill.Key);
                            if (skilldef.ShowInUI <= 0)
                            {
                                continue;
                            }

                            i++;
                            UI_ThingMagicButton p = null;
                            if (Panel.m_magicbnts.numChildren <= i)
                            {
                                p = Panel.m_magicbnts.AddItemFromPool() as UI_ThingMagicButton;
                            }
                            else
                            {
                                p = Panel.m_magicbnts.GetChildAt(i) as UI_ThingMagicButton;
                            }

                            float cd = FightMgr.Instance.GetSkillCD(skilldef, npc);
                            p.m_cd.fillAmount = 1-(World.Instance.TolSecond - skill.Value) / cd;

                            p.title = skilldef.DisplayName;
                            p.tooltips = FightDefine.GetSkillDesc(skilldef.Name, npc);
                            p.icon = skilldef.GetIcon();

                            p.onClick.Clear();

                            // The spirit cost is scaled by the NPC's spell-cost property. A
                            // LingCost of 100 with a property of 0.2 needs 120 spirit. The button
                            // is enabled only when the cooldown is over, the cost can be paid, and
                            // that same skill is not already waiting to cast or casting.
                            float cost = skilldef.LingCost * (1 + npc.GetProperty("NpcFight_SpellLingCostAddP"));

                            if (p.m_cd.fillAmount <= 0f && cost <= npc.LingV && (npc.FightBody.WaitCast == null || npc.FightBody.WaitCast.Skill != skilldef.Name) && (npc.FightBody.Casting == null || npc.FightBody.Casting.Skill != skilldef.Name))
                            {
                                // Without the thundering flag, skills that target a thing, point
                                // or area enter IndividualCommand mode so the player picks a
                                // target. Other skills cast at once with no target. Under
                                // thundering, the skill is cast through FightBody on the NPC
                                // itself.
                                p.onClick.Add(() =>
                                {
                                    if (!npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_THUNDERING))
                                    {
                                        FightDefine.SelectHelper helper = FightDefine.SelectHelpers[skilldef.SelectType];
                                        if (helper.Type == g_emFightSkillTargetType.Thing)
                                        {
                                            UIMainMenuListDef_Data uiMainMenuListDef_Data = new UIMainMenuListDef_Data();
                                            uiMainMenuListDef_Data.Icon = p.icon;
                                            UIMainMenuListDef_Data data = uiMainMenuListDef_Data;

                                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, data, false, npc, g_emIndividualCommandType.CastSkill, skill.Key);
                                        }
                                        else if (helper.Type == g_emFightSkillTargetType.Point || helper.Type == g_emFightSkillTargetType.Area)
                                        {
                                            UIMainMenuListDef_Data uiMainMenuListDef_Data = new UIMainMenuListDef_Data();
                                            uiMainMenuListDef_Data.Icon = p.icon;
                                            UIMainMenuListDef_Data data = uiMainMenuListDef_Data;

                                            UILogicMgr.Instance.ChangeMode(g_emUILogicMode.IndividualCommand, data, false, npc, g_emIndividualCommandType.CastSkill, skill.Key);
                                        }
                                        else
                                        {
                                            npc.CastSkill(skilldef.Name, null);
                                        }

                                    }
                                    else
                                    {
                                        npc.FightBody.CastSkill(skilldef.Name, npc, npc.Key);
                                    }
                                });
                                p.grayed = false;
                            }
                            else
                            {
                                // Unavailable skills are grayed and have no handler, since onClick
                                // was cleared above.
                                p.grayed = true;
                            }
                        }
                        if (i >= 0)
{
                            Panel.m_magicplane.visible = true;
}
                    }
                    else
                    {
                        Panel.m_magicplane.visible = false;
                    }
                }
                else
                {
                    Panel.m_magicplane.visible = false;
                }
            }
            // Returns magic buttons beyond the last filled slot to the pool. For NPCs outside this
            // section, the plane is simply hidden.
            if (Panel.m_magicbnts.numChildren> i + 1)
            {
                for (int j = i + 1; j < Panel.m_magicbnts.numChildren; j++)
                {
                    Panel.m_magicbnts.RemoveChildToPoolAt(j);
                }
            }
        }else{
            Panel.m_magicplane.visible = false;
        }
    }

    /// <summary>
    /// Tooltip provider for the room feng shui icon. It is called on hover, so it reflects the
    /// current room. Returning null shows no tooltip, which happens in real mode, for non-room
    /// areas, and for rooms without a feng shui rank.
    /// </summary>
    string GetRoomFengshui(GObject gobj, object obj)
    {
        if (World.Instance.IsRealMode)
        {
            return null;
        }

        if (area == null || area.def.Name != "Room")
        {
            return null;
        }

        AreaRoom room = area as AreaRoom;

        if (room.FengShui == g_emFengshuiRank.None)
        {
            return null;
        }

        string desc = TFMgr.Get("风水详情:");

        // The layout value is mapped to a level. A positive level adds a green "+++" line and
        // anything else a red "---" line.
        float value = GameDefine.GetValueByMap<float>(GameDefine.LayoutValueLevel,room.LayoutValue);
        desc += string.Format(TFMgr.Get("\n[color=#{1}]{0}房间布局(拥挤程度)[/color]"), value > 0 ? "+++" : "---", value > 0 ? "009900" : "FF0000");

        // Walks every g_emRoomKind member and lists the kinds whose bit is set in room.RoomKind. A
        // zero-valued member never matches. Each kind's rank picks its colour and flag from
        // DesColor and DesFlag. If RoomFengshuiRs is empty, every kind is shown red with "---".
        string[] strs = Enum.GetNames(typeof(g_emRoomKind));

        foreach(string str in strs)
        {
            g_emRoomKind kind = (g_emRoomKind)Enum.Parse(typeof(g_emRoomKind), str);

            if ((room.RoomKind & kind) > 0)
            {
                GameDefine.RoomKindData data = GameDefine.m_RoomKindData[kind];
                desc += string.Format("\n[color=#{1}]{2}{0}[/color]", data.Name, room.RoomFengshuiRs.Count > 0 ? DesColor[room.RoomFengshuiRs[kind]] : "FF0000", room.RoomFengshuiRs.Count > 0 ? DesFlag[room.RoomFengshuiRs[kind]] : "---");
            }
        }

        if (room.FengshuiOut)
        {
            desc += string.Format(TFMgr.Get("\n[color=#FF0000]---风水外泄[/color]"));
        }

        // Lists every building in the room that takes part in feng shui. Ranks above Funny are
        // shown red, the rest green, with FlagTxt giving the plus or minus marks.
        foreach (Thing thing in room.m_lisThingsInRoom)
        {
            if(thing.ThingType != g_emThingType.Building || thing.def.Building.NoFengshui > 0)
            {
                continue;
            }
            BuildingThing building = thing as BuildingThing;

            desc += string.Format("\n[color=#{1}]{2}{0}[/color]", building.GetName(), building.FengShui > g_emFengshuiRank.Funny ? "FF0000" : "009900", FlagTxt[(int)building.FengShui]);
        }

        return desc;
    }

    /// <summary>
    /// Fills the area page. Rooms get their own page; every other area shares the generic one.
    /// Renaming is allowed for rooms, storage and plant areas. Tang areas keep m_n60 hidden.
    /// Unnamed areas fall back to a default title.
    /// </summary>
    void ShowArea()
    {
        if (area.def.Name == "Room")
        {
            Panel.m_Mode.SetSelectedPage("room");
        }
        else
        {
            Panel.m_Mode.SetSelectedPage("area");
        }

        Panel.m_RoomFengshuiGroup.visible = false;
            
        Panel.m_n60.visible = false;

        if (area.def.Name == "Room")
        {
            Panel.m_n60.visible = true;

            if (string.IsNullOrEmpty(area.Name)) {
                Panel.m_n12.text = TFMgr.Get("房间");
            } else {
                Panel.m_n12.text = area.Name;
            }
            

            // The grid count is appended to the title, so a 12-grid room shows its name followed
            // by 12 in brackets.
            Panel.m_n12.text += string.Format(TFMgr.Get("  ({0}格)"),area.m_lisGrids.Count);

            AreaRoom room = area as AreaRoom;

            // Owners are listed one per line in m_n35, and ExInfo page 1 makes that text visible.
            // A room without owners stays on page 0.
            if (room.m_lisOwner.Count > 0)
            {
                string str = string.Empty;
                for (int i = 0; i < room.m_lisOwner.Count; i++)
                {
                    str += "\n" + room.m_lisOwner[i].Name;
                }
                Panel.m_n35.text = string.Format(TFMgr.Get("拥有者:{0}"), str);

                Panel.m_ExInfo.selectedIndex = 1;
            }
            else
            {
                Panel.m_ExInfo.selectedIndex = 0;
            }

            // The feng shui group appears only when the world has feng shui enabled. Its tooltip
            // is built on hover by GetRoomFengshui.
            if (World.Instance.Fengshui)
            {
                Panel.m_Roomfengshui.m_Fs.selectedIndex = (int)room.FengShui;
                Panel.m_RoomFengshuiGroup.visible = true;
                Panel.m_n130.SetTooltip(GetRoomFengshui);
            }

            Panel.m_n109.title = string.Format("{0:N1}℃", room.Temperature);
            Panel.m_n109.tooltips = TFMgr.Get("房间温度\n室内的当前温度");

            // GetValueByMap turns each raw room value into a descriptive text for the tile titles.
            Panel.m_n114.title = string.Format("{0}", GameDefine.GetValueByMap<string>(GameDefine.LayoutValueDesc, room.LayoutValue));
            Panel.m_n114.tooltips = TFMgr.Get("房间布局\n房间内家具摆放拥挤或空旷程度。");

            Panel.m_n110.title = string.Format("{0}", GameDefine.GetValueByMap<string>(GameDefine.ImpressionValueDesc, room.ImpressionValue));
            Panel.m_n110.tooltips = TFMgr.Get("房间影响\n房屋内家具设施的品阶高低。");

            Panel.m_n112.title = string.Format("{0}", GameDefine.GetValueByMap<string>(GameDefine.BeautyValueDesc, room.BeautyValue));
            Panel.m_n112.tooltips = TFMgr.Get("房间美观\n房间内的美观程度。");
        }
        else if (area.def.Name == "Storage")
        {
            Panel.m_n60.visible = true;

            if (string.IsNullOrEmpty(area.Name)) {
                Panel.m_n12.text = TFMgr.Get("储存区");
            } else {
                Panel.m_n12.text = area.Name;
            }
        }
        else if (area.def.Name == "Plant" || area.def.Name == "DisciplePlant")
        {
            Panel.m_n60.visible = true;

            if (string.IsNullOrEmpty(area.Name)) {
                Panel.m_n12.text = TFMgr.Get("种植区");
            } else {
                Panel.m_n12.text = area.Name;
            }

            AreaPlant ao = area as AreaPlant;

        }
        else if (area.def.Name == "Tang")
{
            Panel.m_n12.text = area.Name;
}
    }

    /// <summary>
    /// Fills the wild-NPC page with health and a one-line status, then the buffs. Death shows the
    /// corpse or dying countdown. A living NPC shows its current job's description, its health
    /// conditions, or the idle text when it has neither.
    /// </summary>
    void ShowWildNpc()
    {
        Npc npc = thing as Npc;

        Panel.m_Hp.value = npc.HealthValue * 100;

        Panel.m_Mode.SetSelectedPage("wildnpc");

        if (npc.IsDeath)
        {
            if (npc.IsCorpse)
            {
                Panel.m_count.text = string.Format(TFMgr.Get("尸体({0:N0}秒)"), npc.CorpseTime);
            }
            else
            {
                Panel.m_count.text = string.Format(TFMgr.Get("弥留({0:N0}秒)"), npc.CorpseTime);
            }
        }
        else
        {
            if (npc.JobEngine.CurJob != null)
            {
                Panel.m_count.text = npc.JobEngine.CurJob.GetDesc();
            }
            else
            {
                if (npc.HealthState != g_emNpcHealthState.None)
                {
                    string condition = string.Empty;

                    if(npc.IsSleeping)
{
                        condition = TFMgr.Get("(睡觉)");
}

                    if (npc.CheckHealthState(g_emNpcHealthState.Downed))
                    {
                        condition += TFMgr.Get("倒地") + " ";
                    }

                    if (npc.CheckHealthState(g_emNpcHealthState.Coma))
                    {
                        condition += TFMgr.Get("昏迷") + " ";
                    }

                    if (npc.CheckHealthState(g_emNpcHealthState.Dying))
                    {
                        condition += TFMgr.Get("濒死");
                    }

                    Panel.m_count.text = condition;
                }
                else
                {
                    Panel.m_count.text = TFMgr.Get("(发呆)");
                }
            }
        }

        UpdateBuff();
    }

    /// <summary>
    /// Shows gold-core breakthrough progress. v is mapped to a grade, and the bar runs from
    /// GoldDanValue[grade-1] toward GoldDanValue[grade-2]. For grade 3 that is index 2 toward index
    /// 1. The text shows the grade in Chinese numerals and the raw value.
    /// </summary>
    void UpdateGold(float v)
    {
        Panel.m_NpcProgress.visible = true;
        int gold = (int)GameDefine.GetValueByMap<float>(GameDefine.GoldDanLevel, v);
        Panel.m_NpcProgressName.text = string.Format(TFMgr.Get("{0}品金丹"), GameUlt.Num2Chinese(gold));
        float olds = GameDefine.GoldDanValue[gold - 1];
        float news = GameDefine.GoldDanValue[Mathf.Max(0, gold - 2)];
        Panel.m_NpcProgressBar.value = (v - olds) / (news - olds) * 100;
        Panel.m_NpcProgressValue.text = string.Format("{0:N0}",v);
    }
    /// <summary>
    /// Shows the tribulation cloud's spirit during a thunder or god breakthrough. While waitcloud
    /// is above zero, the value grows linearly toward CloudDamage: waitcloud 30 of 120 with
    /// CloudDamage 1000 gives 750. After that it reads the fabao's own Ling. Nothing is shown if
    /// the cloud fabao is not found.
    /// </summary>
    void UpdateCloud(ToilBrokenNeck toil)
    {
        Npc npc = thing as Npc;
        FabaoBase item = FightMgr.Instance.FabaoMgr.GetFaBao(npc.PropertyMgr.Practice.JieCloudID);
        if (item != null)
        {
            Panel.m_NpcProgress.visible = true;
            Panel.m_NpcProgressName.text = TFMgr.Get("劫云灵气");
            float ling = 0;
            if (toil.waitcloud > 0)
            {
                ling = (1 - toil.waitcloud / toil.waitcloudMax) * item.CloudDamage;
            }
            else
            {
                ling = item.Ling;
            }
            Panel.m_NpcProgressBar.value = ling / item.CloudDamage * 100;
            Panel.m_NpcProgressValue.text = string.Format("{0:F0}",ling);
        }
    }

    /// <summary>
    /// The tooltip providers below are evaluated on hover, so they show the mode currently set on
    /// the NPC. They return null when the selection is not an NPC.
    /// </summary>
    string GetAtkTip(GObject gobj, object obj)
    {
        Npc npc = thing as Npc;

        if (npc == null)
        {
            return null;
        }

        return string.Format(TFMgr.Get("{0}\n选择一个目标，对其发起攻击。(快捷键：~)\n[color=#D06508]右击可改变模式[/color]"), npc.AtkMode != 0 ? TFMgr.Get("[color=#FF0000][击杀模式][/color]") : TFMgr.Get("[击败模式]"));
    }

    string GetDefTip(GObject gobj, object obj)
    {
        Npc npc = thing as Npc;

        if (npc == null)
        {
            return null;
        }

        return string.Format(TFMgr.Get("{0}\n防御及保护，开启后会自动反击发起攻击的敌人\n[color=#D06508]点击可改变模式[/color]"), npc.DefMode != 0 ? TFMgr.Get("[color=#009900][打开][/color]") : TFMgr.Get("[关闭]"));
    }

    /// <summary>
    /// Indexed by TargetMode, whose values 0 to 2 come from the cycle in the target button handler.
    /// </summary>
    private string[] Targettxt = new string[] { TFMgr.Get("仅外门"), TFMgr.Get("仅内门"), TFMgr.Get("外门及内门") };

    string GetTargetTip(GObject gobj, object obj)
    {
        Npc npc = thing as Npc;

        if (npc == null)
        {
            return null;
        }

        return string.Format(TFMgr.Get("[{0}]\n自动攻击目标\n[color=#D06508]点击可改变模式[/color]"), Targettxt[npc.TargetMode]);
    }

    /// <summary>
    /// The player NPC that last received a hot point. It stops the per-frame refresh from adding
    /// points again and again. It is reset on non-NPC selections, on an empty selection and in
    /// OnHide, so reselecting the NPC adds a point again.
    /// </summary>
    Npc lastnpc;

    /// <summary>
    /// Fills the NPC page: combat buttons, breakthrough progress, fabao spirit, info buttons,
    /// health, level, status line, needs, mood and buffs. OnUpdate calls it every frame, so
    /// everything here is recomputed from the NPC's current state.
    /// </summary>
    void ShowNpc()
    {
        Npc npc = thing as Npc;

        if (npc == null) {
            return;
        }

        if (npc.IsPlayerThing)
        {
            if (lastnpc != npc)
            {
                NpcMgr.Instance.AddNpcHotPoint(npc.ID, 5);
                lastnpc = npc;
            }
            UILogicMgr.Instance.ShowMiniHelp(1,true);
        }

        // Defence and target mode are offered only for the player's own non-visitor NPCs. The
        // target controller page is TargetMode + 1, so mode 0 shows page 1.
        Panel.m_def.visible = npc.IsPlayerThing && !npc.IsVistor;
        Panel.m_target.visible = npc.IsPlayerThing && !npc.IsVistor;
        Panel.m_target.grayed = !npc.IsDisciple;

        Panel.m_atk.m_AtkMode.selectedIndex = npc.AtkMode;
        Panel.m_def.m_DefMode.selectedIndex = npc.DefMode;
        Panel.m_target.m_Mode.selectedIndex = npc.TargetMode + 1;

        Panel.m_atk.SetTooltip(GetAtkTip);
        Panel.m_def.SetTooltip(GetDefTip);
        Panel.m_target.SetTooltip(GetTargetTip);

        // The progress block is hidden first. The breakthrough checks below show it again only
        // while a matching toil is running.
        Panel.m_NpcProgress.visible = false;

        Panel.m_n60.visible = npc.IsPlayerThing;

        Panel.m_atkleave.visible = npc.IsPlayerThing && !npc.IsVistor;
        Panel.m_atk.visible = npc.IsPlayerThing && !npc.IsVistor;

        JobBase job = npc.JobEngine.CurJob;

        // Progress is shown only while the current job is JobBrokenNeck and its current toil is
        // ToilBrokenNeck. A gold bottleneck shows the core grade, and thunder or god bottlenecks
        // show the cloud's spirit.
        if (job != null)
        {
            ToilBase toil = job.GetCurToil();
            if (toil != null && job is JobBrokenNeck && toil is ToilBrokenNeck)
            {
                ToilBrokenNeck broken = toil as ToilBrokenNeck;
                GongStageNeck neck = npc.PropertyMgr.Practice.CurNeck;
                if (neck.Kind == g_emGongBottleNeckType.Gold)
                {
                    UpdateGold(broken.gold);
                }
                else if (neck.Kind == g_emGongBottleNeckType.Thunder || neck.Kind == g_emGongBottleNeckType.God)
                {
                    UpdateCloud(broken);
                }
            }
        }

        ItemThing fabao = npc.GetEquip(g_emEquipType.AtkFabao);

        // The fabao bar shows current spirit as a percentage of MaxLing. The block is hidden when
        // no attack fabao is equipped.
        if (fabao != null) {
            var lingmax = fabao.MaxLing;
            Panel.m_fabaoLing.value = fabao.LingV / lingmax * 100;
            Panel.m_fabao.visible = true;
            Panel.m_fabaoLing.tooltips = string.Format(TFMgr.Get("法宝灵气值：{0:N0}/{1:N0}\n法宝在空闲时，或灵气耗完后会从角色身上吸取灵气。"), fabao.LingV, lingmax);
        }
        else {
            Panel.m_fabao.visible = false;
        }

        // Info buttons are shown or hidden per NPC by name. Only Health is shown for every NPC.
        // Practice needs a player or disciple NPC that is neither puppet nor zombie, and its plus
        // marker follows TreeActived.
        foreach (var child in Panel.m_NpcInfoBnts.GetChildren()) {
            var bnt = child as UI_Button_NpcData;

            switch (bnt.name) {

                case "Info":
                bnt.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
                break;

                case "Equpt":
                bnt.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom;
                break;

                case "Mood":
                bnt.visible = npc.Race.RaceType == g_emNpcRaceType.Wisdom && !npc.IsPuppet && !npc.IsZombie;
                break;

                case "Health":
                bnt.visible = true;
                break;

                case "Parctice":
                bnt.visible = (npc.IsPlayerThing || npc.IsDisciple) && !npc.IsPuppet && !npc.IsZombie;
                bnt.m_plus.visible = npc.PropertyMgr.Practice.TreeActived && !npc.IsPuppet && !npc.IsZombie;
                break;
            }
        }
        {
            bool show = true;

            // This result replaces the attack visibility set above. Attack is offered only for the
            // player's own healthy, living, valid NPCs that lack FLAG_NOFIGHT.
            if (npc.HealthState != g_emNpcHealthState.None || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOFIGHT))
            {
                show = false;
            } else {
                show = npc.IsPlayerThing && !npc.IsDeath && npc.IsValid;
            }

            Panel.m_atk.visible = show;
        }
        {
            // Retreat is enabled only for healthy, living player NPCs that are in a fight they are
            // able to stop. Otherwise it stays visible but grayed.
            bool show = true;
            if (npc.HealthState != g_emNpcHealthState.None)
            {
                show = false;
            }
            else
            {
                show = npc.IsPlayerThing && !npc.IsDeath && npc.IsValid && npc.FightBody.IsFighting && !npc.FightBody.CantStop;
            }

            Panel.m_atkleave.grayed = !show;
        }
        
        Panel.m_Hp.value = npc.HealthValue * 100;

        // Non-puppet disciples get the disciple page, puppets and zombies the puppet page, and
        // everything else the plain NPC page.
        if (npc.IsDisciple && !npc.IsPuppet)
        {
            Panel.m_Mode.SetSelectedPage("Dnpc");
        }
        else if (npc.IsPuppet || npc.IsZombie)
            Panel.m_Mode.SetSelectedPage("puppet");
        else
            Panel.m_Mode.SetSelectedPage("npc");

        // The level text is looked up by GongStateLevel. The tooltip adds DaoHang and the current
        // stage name, if there is a stage.
        Panel.m_lvl.text = GameDefine.GongStageLevelTxt[npc.PropertyMgr.Practice.GongStateLevel];
        GongStage stage = npc.PropertyMgr.Practice.CurStage;
        Panel.m_lvl.tooltips = string.Format(TFMgr.Get("道行:{0}\n{1}"), npc.PropertyMgr.Practice.DaoHang, stage == null ? null : stage.DisplayName);

        if (npc.IsDeath)
        {
            if (npc.IsCorpse)
            {
                Panel.m_count.text = string.Format(TFMgr.Get("尸体({0:N0}秒)"), npc.CorpseTime);
            }
            else
            {
                Panel.m_count.text = string.Format(TFMgr.Get("弥留({0:N0}秒)"), npc.CorpseTime);
            }
        }
        else
        {
            if (npc.JobEngine.CurJob != null)
            {
                Panel.m_count.text = npc.JobEngine.CurJob.GetDesc();
            }
            else
            {
                if (npc.HealthState != g_emNpcHealthState.None)
                {
                    string condition = string.Empty;

                    if (npc.IsSleeping)
{
                        condition = TFMgr.Get("(睡觉)");
}

                    if (npc.CheckHealthState(g_emNpcHealthState.Downed))
                    {
                        condition += TFMgr.Get("倒地") + " ";
                    }

                    if (npc.CheckHealthState(g_emNpcHealthState.Coma))
                    {
                        condition += TFMgr.Get("昏迷") + " ";
                    }

                    if (npc.CheckHealthState(g_emNpcHealthState.Dying))
                    {
                        condition += TFMgr.Get("濒死");
                    }

                    Panel.m_count.text = condition;
                }
                else
                {
                    Panel.m_count.text = TFMgr.Get("(发呆)");
                }
            }

            // Only living disciples get the mind-state bar, the practice-mode selection and the
            // spirit bar with its per-second regeneration. Other player NPCs see the foundation
            // bar instead, if the school has practice unlocked.
            if (npc.Rank == g_emNpcRank.Disciple && !npc.IsDeath)
            {
                Panel.m_MindState.visible = true;
                //更新显示心境
                Panel.m_n39.value = npc.Needs.GetNeedValue(g_emNeedType.MindState);

                int mindstatelevel = npc.Needs.GetNeedLevel(g_emNeedType.MindState);
                Panel.m_n39.tooltips = string.Format(TFMgr.Get("心境:{0:N0} ({1})\n心境会大幅度影响修炼相关行为的效率和成功率。"), Panel.m_n39.value, GameDefine.MindState2Txt[mindstatelevel]);

                Panel.m_n47.selectedIndex = (int)npc.PropertyMgr.Practice.PracticeMode;

                float max = npc.MaxLing;
                Panel.m_lingvalue.max = max;
                Panel.m_lingvalue.value = npc.LingV;
                Panel.m_n102.text = string.Format(TFMgr.Get("+{0:N2}/秒"), npc.DynamicLing);
                Panel.m_lingvalue.tooltips = string.Format(TFMgr.Get("灵气:{0:N0}/{1:N0}\n灵气是施展内门行为的基础资源。\n角色会从环境中吸取灵气"), npc.LingV, max);
            }
            else
            {
                Panel.m_MindState.visible = false;

                if (npc.IsPlayerThing && SchoolMgr.Instance.Practice)
                {
                    Panel.m_zhuji.visible = true;

                    // The foundation bar is a percentage of ZhuJiMax. For example, 300 of 1000
                    // shows 30.
                    Panel.m_zhuji.value = (npc.PropertyMgr.Practice.ZhuJiValue / NpcPractice.ZhuJiMax) * 100;
                    Panel.m_zhuji.tooltips = string.Format(TFMgr.Get("筑基值:{0:F0}/{1:F0} ({2:F0}%)"), npc.PropertyMgr.Practice.ZhuJiValue,NpcPractice.ZhuJiMax, Panel.m_zhuji.value);
                }
                else {
                    Panel.m_zhuji.visible = false;
                }
            }

            if (npc.IsPlayerThing && !npc.IsVistor)
            {
                Panel.m_pra.visible = true;
            }
            else {
                Panel.m_pra.visible = false;
            }

            // Bar i-1 shows need (g_emNeedType)i, so need values 1 to 5 must line up with these
            // five labels. The fifth bar is shown only for disciples. Animals show only needs 1
            // and 3. Needs 1 and 2 are capped at 100, and the last bar's maximum is raised to 999.
            string[] jinengname = new string[] { TFMgr.Get("食物"), TFMgr.Get("饮水"), TFMgr.Get("精力"), TFMgr.Get("娱乐"), TFMgr.Get("精元") };
            int count = 5;
            for (int i =1;i<=count;i++)
            {
                UI_SkillProgressBar child = Panel.m_npcjineng.GetChildAt(i - 1) as UI_SkillProgressBar;

                if (i == 5 && npc.Rank != g_emNpcRank.Disciple)
                {
                    child.visible = false;
                    continue;
                }

                if (npc.Race.RaceType == g_emNpcRaceType.Animal)
                {
                    if (i == 2 || i >= 4)
                    {
                        child.visible = false;
                        continue;
                    }
                }

                child.visible = true;

                float v = npc.Needs.GetNeedValue((g_emNeedType)i);

                if (i == 1 || i == 2)
                {
                    v = Mathf.Min(100, v);
                }

                child.value = v;
                child.m_level.text = string.Format("{0:N0}",child.value);
                child.m_text.text = jinengname[i - 1];
                child.tooltips = string.Format("{0}:{1:N0}", jinengname[i - 1],child.value);

                if (i == count)
                {
                    child.max = 999;
                }
            }


                //修改情绪显示
                Panel.m_n28.value = npc.PropertyMgr.MoodData.RealMoodValue;
                // The bar shows the real mood and the flag shows the current mood. The direction
                // page is 1 when current is below real, 0 when they are equal, and 2 when current
                // is above real.
                Panel.m_n28.m_Flag.value = npc.PropertyMgr.MoodData.CurMoodValue;
                Panel.m_n28.tooltips = string.Format(TFMgr.Get("情绪:{0:N0}\n外门弟子情绪低于30会发生怠工。\n内门弟子的情绪太差则会影响到心境的变化甚至发生入魔"), npc.PropertyMgr.MoodData.RealMoodValue, npc.PropertyMgr.MoodData.CurMoodValue);
                if (npc.PropertyMgr.MoodData.CurMoodValue < npc.PropertyMgr.MoodData.RealMoodValue)
                {
                    Panel.m_n28.m_Dir.selectedIndex = 1;
                }
                else if (npc.PropertyMgr.MoodData.CurMoodValue == npc.PropertyMgr.MoodData.RealMoodValue)
                {
                    Panel.m_n28.m_Dir.selectedIndex = 0;
                }
                else
                {
                    Panel.m_n28.m_Dir.selectedIndex = 2;
                }
                
                //更新Buff显示
                UpdateBuff();
            
        }
    }

    /// <summary>
    /// Rebuilds the buff icons from the NPC's modifiers. Invalid ones are skipped, and so are those
    /// with Display of 0 or less unless ShowAllBuff is on. Icons are reused by position and surplus
    /// ones are returned to the pool.
    /// </summary>
    void UpdateBuff() {
        //更新Buff显示
        Npc npc = thing as Npc;
        List<ModifierBase> buffs = npc.PropertyMgr.m_lisModifiers;
        int i = -1;
        for (int j = 0; j < buffs.Count; j++)
        {
            ModifierBase buff = buffs[j];

            if (!buff.IsVaild || (buff.def.Display <= 0 && !GameMain.Instance.ShowAllBuff))
            {
                continue;
            }
            i++;
            UI_bufficon p = null;
            if (Panel.m_buffs.numChildren <= i)
            {
                p = Panel.m_buffs.AddItemFromPool() as UI_bufficon;
            }
            else
            {
                p = Panel.m_buffs.GetChildAt(i) as UI_bufficon;
            }
            // duration.x is read as the elapsed fraction and duration.y as the total length.
            // Remaining time is (1 - x) * y, so x 0.25 with y 400 leaves 300. A negative y means
            // no remaining time is shown.
            var duration = buff.GetCurDuration();
            if (duration.y >= 0)
                p.tooltips = string.Format(TFMgr.Get("{2}\n {0}\n剩余:{1}"), buff.GetDesc(), GameDefine.Time2String(Mathf.Max(0f, (1f - duration.x) * duration.y),false), buff.GetName());

            else
            {
                p.tooltips = string.Format("{1}\n {0}", buff.GetDesc(), buff.GetName());
            }

            p.m_n59.fillAmount = 1 - duration.x;
            // The icon title is the first character of the buff name, and the stack count is shown
            // only above 1.
            p.title = buff.GetName().Substring(0, 1);

            if (buff.Stack > 1)
            {
                p.m_n62.text = buff.Stack.ToString();
            }
            else
{
                p.m_n62.text = string.Empty;
}
        }
        if (Panel.m_buffs.numChildren > i + 1)
        {
            for (int j = i + 1; j < Panel.m_buffs.numChildren; j++)
            {
                Panel.m_buffs.RemoveChildToPoolAt(j);
            }
        }
    }

    /// <summary>
    /// Fills the item page. Only equipment can be renamed. The count line adds the item's label
    /// name. A thing routed here as an item whose ThingType is Npc is titled as that NPC's corpse.
    /// </summary>
    void ShowItem()
    {
        UILogicMgr.Instance.ShowMiniHelp(4,true);

        Panel.m_Hp.value = thing.Hp / thing.MaxHp * 100;
        Panel.m_Priority.selectedIndex = thing.Priority;
        Panel.m_Mode.SetSelectedPage("item");

        Panel.m_n60.visible = false;
        ItemThing item = thing as ItemThing;
        if (item.def.Item.Kind == g_emItemKind.Equipment)
{
            Panel.m_n60.visible = true;
}

        if (item != null)
        {
            Panel.m_count.text = "x" + item.Count+" ["+GameDefine.GetItemLalbeName(thing.def.Item.Lable)+"]";

        }

        if (thing.ThingType == g_emThingType.Npc)
        {
            Panel.m_n12.text = string.Format(TFMgr.Get("{0}的尸体"), thing.GetName());
        }
    }

    /// <summary>
    /// Bag changes refresh the material list, but only for the building currently shown.
    /// </summary>
    void OnBagUpdateData(Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
        {
            return;
        }

        if (thing.ThingType == g_emThingType.Building)
        {
            UpdateBuildingNeed(thing as BuildingThing);
        }
    }

    /// <summary>
    /// Builds the "waiting for items" text for a building's pending deliveries, skipping entries
    /// whose command is disabled. A named item shows the needed count, the warehouse count and a
    /// hauling marker, and turns red when stock is short and nothing is being hauled. A label
    /// request shows the picked item, or the allowed names or labels, in red when the warehouse
    /// cannot meet it.
    /// </summary>
    void UpdateBuildingNeed(BuildingThing building)
    {
        // 检查是否存在建造材料，如果有则显示。
        string str = null;
        if (building.Bag.m_lisGetingList.Count > 0)
        {
            str = TFMgr.Get("等待物品:\n");

            bool have = false;
            bool beling = false;
            foreach (ThingsBag.GetingData data in building.Bag.m_lisGetingList)
            {
                if (data.cmd != null && data.cmd.ActDisable)
                {
                    continue;
                }

                have = true;


                if (!string.IsNullOrEmpty(data.name))
                {
                    ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, data.name);

                    bool locking = data.cmd != null && data.cmd.HaveLocked;

                    // Per-item line: the count in flight, the item name, the warehouse stock in
                    // brackets, and the hauling marker when the command holds a lock.
                    string lockstr = string.Format("x{1} {0} ({2}) {3}\n", def.ThingName, data.locktool.LockCount,World.Instance.Warehouse.GetItemCount(data.name), locking ?  TFMgr.Get("搬运中"):string.Empty);

                    if (!locking)
                    {
                        int count = ObnoVo.World.Instance.Warehouse.GetItemCount(def.Name);
                        if (count < data.locktool.LockCount)
                        {
                            lockstr = GameDefine.BindUBBColor(Color.red, lockstr);
                        }
                    }

                    str += lockstr;
                }
                else if (data.lables != null)
                {
                    CommandBagBegItem commandBagBegItem = data.cmd;
                    if (commandBagBegItem != null && commandBagBegItem.WorkParam2 != null)
                    {
                        ItemThing item = data.cmd.WorkParam2 as ItemThing;
                        str += string.Format("x{0} {1} ({3}) {2}\n", data.locktool.LockCount, item.def.ThingName, commandBagBegItem.HaveLocked ? TFMgr.Get("搬运中"): string.Empty,ObnoVo.World.Instance.Warehouse.GetItemCount(item.def.Name));
                    }
                    else
                    {
                        // When the request lists restricted item names, those are shown. Otherwise
                        // its labels are joined with the "or" separator, and the trailing
                        // separator is trimmed off.
                        string need = string.Empty;
                        if (data.restricts != null)
                        {
                            foreach (string name in data.restricts)
                            {
                                ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, name);
                                need = need + def.ThingName + " ";
                            }
                        }
                        else
                        {
                            //接受的标签
                            bool have2 = World.Instance.Warehouse.CheckLableCount(data.lables, data.count);
                            foreach (g_emItemLable lab in data.lables)
                            {
                                need = need + GameDefine.GetItemLalbeName(lab) + TFMgr.Get(" 或 ");
                            }

                            need = need.Substring(0, need.Length - 2);

                            if (!have2)
                            {
                                need = string.Format("[color=#ff0000]{0}[/color]", need);
                            }
                        }

                        // Label requests that are not being hauled yet set beling. That attaches
                        // the GetTip breakdown of candidate warehouse items to m_n35.
                        if (commandBagBegItem != null && commandBagBegItem.HaveLocked) {
                            str += string.Format(TFMgr.Get("{0} 搬运中\n"), need);
                        } else {
                            str += string.Format("{0}\n", need);
                            beling = true;
                        }
                    }
                }
            }

            if (have)
            {
                Panel.m_ExInfo.selectedIndex = 1;
                if (beling)
{
                    Panel.m_n35.SetTooltip(GetTip,thing);
}
                else
{
                    Panel.m_n35.SetTooltip(null);
}
            }
            else{
                // If every entry was skipped as disabled, the text is dropped and the extra-info
                // page closes.
                str = null;

                Panel.m_ExInfo.selectedIndex = 0;
            }
        }

        // A blocked work position is put in front of any waiting list, as a red line.
        if (!building.CheckWorkSpaceOK())
        {
            Panel.m_ExInfo.selectedIndex = 1;
            str = TFMgr.Get("[color=#FF0000]工作位被阻挡[/color]\n") + str;
        }

        // This final assignment decides the ExInfo page from whether any text was built,
        // overriding the earlier page choices in this method.
        Panel.m_ExInfo.selectedIndex = string.IsNullOrEmpty(str)?0:1;
        Panel.m_n35.text =str;
    }

    /// <summary>
    /// Hover breakdown for label requests. For each candidate warehouse item it prints the item
    /// name, then the need, then the current count, with the count in red when it falls short. It
    /// falls back to a "no suitable materials" text when nothing matches.
    /// </summary>
    string GetTip(GObject gobj, object obj)
    {
        string str = null;
        BuildingThing building = obj as BuildingThing;

        if (building.Bag.m_lisGetingList.Count > 0)
        {
            foreach (ThingsBag.GetingData data in building.Bag.m_lisGetingList)
            {
                CommandBagBegItem command = data.cmd;
                if (command != null && command.ActDisable)
                {
                    continue;
                }

                if (data.lables != null)
                {
                    List<WorldWarehouse.LableCountData> tms = World.Instance.Warehouse.GetLableCount(data.lables, data.count);
                    if (tms != null && tms.Count > 0)
                    {
                        foreach (WorldWarehouse.LableCountData pl in tms)
                        {
                            ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, pl.name);
                            if (pl.count < pl.need)
                            {
                                str += string.Format("[{0}] : {2}/[color=#ff0000]{1}[/color]\n", def.ThingName, pl.count, pl.need);
                            }
                            else
                            {
                                str += string.Format("[{0}] : {2}/{1}\n", def.ThingName, pl.count, pl.need);
                            }
                        }
                    }
                }
            }
        }

        if (str == null) {
            str = TFMgr.Get("无合适材料");
        }

        return str;
    }

    /// <summary>
    /// Fills the building page. Permission is offered only for work buildings that are not virtual,
    /// doors or beds, and its change handler is cleared and re-added on every refresh so only one
    /// writes back. The status text comes from BuildingState, and the material list from
    /// UpdateBuildingNeed.
    /// </summary>
    void ShowBuilding()
    {
        BuildingThing building = thing as BuildingThing;
        Panel.m_Priority.selectedIndex = building.Priority;

        if (building.def.Building.IsVirtualBuilding > 0 || building.def.Building.IsDoor > 0 || building.def.Building.IsBed > 0 || !building.IsWorkBuilding()) {
            Panel.m_Permission.visible = false;
        } else {
            Panel.m_Permission.visible = true;
            Panel.m_Permission.selectedIndex = (int)building.Permission;
            Panel.m_Permission.onChanged.Clear();
            Panel.m_Permission.onChanged.Add(() =>
            {
                building.Permission = (g_emBuildingPermission)Panel.m_Permission.selectedIndex;
            });
        }

        string str = string.Empty;

        if (World.Instance.Fengshui)
        {
            Panel.m_fengshui.m_Fs.selectedIndex = (int)building.FengShui;
            Panel.m_fengshui.visible = true;
            Panel.m_fengshui.tooltips = GameDefine.FengshuiTxts[building.FengShui];
        }
        
        switch (building.BuildingState)
        {
            case g_emBuildingState.Stoped:
                str = TFMgr.Get("(停止工作)");
                break;
            case g_emBuildingState.Building:
                str = TFMgr.Get("(建造中)");
                break;
            case g_emBuildingState.WaitBuild:
                str = TFMgr.Get("(等待建造)");
                break;
            case g_emBuildingState.WaitingMats:
                str = TFMgr.Get("(缺乏建造材料)");
                break;
            case g_emBuildingState.WaitMats:
                str = TFMgr.Get("(等待建造材料)");
                break;
            case g_emBuildingState.WaitMove:
                str = TFMgr.Get("(等待被移动)");
                break;
            case g_emBuildingState.WaitMoveHere:
                str = TFMgr.Get("(等待安装)");
                break;
            case g_emBuildingState.Working:
                str = TFMgr.Get("(正常工作)");
                break;
            case g_emBuildingState.Destroied:
                str = TFMgr.Get("(被摧毁)");
                break;
            default:
                break;
        }

        // This relies on the declaration order of g_emBuildingState. States from WaitMove up to,
        // but not including, Working show HP. All others show build progress.
        if (building.BuildingState >= g_emBuildingState.WaitMove && building.BuildingState < g_emBuildingState.Working)
        {
            Panel.m_Hp.value = building.Hp / building.MaxHp * 100;
        }
        else
        {
            Panel.m_Hp.value = building.BuildPercentage * 100;
        }

        UpdateBuildingNeed(building);

        // The produce page and sub-panel are used only when the building has a produce machine
        // with entries and its state is at least WaitMove.
        if (building.ProduceMachine != null && building.BuildingState >= g_emBuildingState.WaitMove && building.ProduceMachine.m_lisProduceList.Count > 0)
        {
            Panel.m_Mode.SetSelectedPage("buildingWithProduce");

            ProduceList.SetBuilding(building);
        }
        else
        {
            Panel.m_Mode.SetSelectedPage("building");
        }

        Panel.m_count.text = str;

        if (building.Owners != null && building.Owners.Count > 0)
        {
            string str2 = string.Empty;
            for (int i = 0; i < building.Owners.Count; i++)
            {
                str2 = str2 + "\n" + building.Owners[i].Name;
            }
            Panel.m_n35.text = string.Format(TFMgr.Get("拥有者:{0}"), str2);
            Panel.m_ExInfo.selectedIndex = 1;
        }

        // For buildings tagged "Zhen" that are working, the fabao count replaces the owner list in
        // m_n35, because this runs after the owner text.
        if (building.TagData.CheckTag("Zhen") > 0 && building.BuildingState == g_emBuildingState.Working)
        {
            Panel.m_ExInfo.selectedIndex = 1;
            Panel.m_n35.text = string.Format(TFMgr.Get("法宝:{0}件"), building.Bag.m_lisItems.Count);
        }
    }

    /// <summary>
    /// Fills the plant page. Mines show no status text. A plant whose growth is disabled also shows
    /// an empty status. Otherwise the status comes from PlantState.
    /// </summary>
    void ShowPlant()
    {
        UILogicMgr.Instance.ShowMiniHelp(4,true);

        PlantThing plant = thing as PlantThing;

        Panel.m_Priority.selectedIndex = plant.Priority;

        Panel.m_Mode.SetSelectedPage("plant");

        Panel.m_Hp.value = plant.Hp / plant.MaxHp * 100;

        if (plant.def.Plant.Kind == g_emPlantKind.Mine)
        {
            Panel.m_count.text = string.Empty;
        }
        else
        {
            string str = string.Empty;

            if (!plant.GrowDisable)
            {
                switch (plant.PlantState)
                {
                    case g_emPlantState.Growing:
                        str = TFMgr.Get("(成长中)");
                        break;
                    case g_emPlantState.HarvestedDie:
                        str = TFMgr.Get("(被收获)");
                        break;
                    case g_emPlantState.Riped:
                        str = TFMgr.Get("(已成熟)");
                        break;
                    case g_emPlantState.Riping:
                        str = TFMgr.Get("(成熟中)");
                        break;
                    case g_emPlantState.Wither:
                        str = TFMgr.Get("(凋谢中)");
                        break;
                    case g_emPlantState.FireDie:
                        str = TFMgr.Get("(被烧毁)");
                        break;
                    default:
                        break;
                }

                string str2 = string.Empty;
                if (plant.IsRest)
{
                    str2 = TFMgr.Get("(休眠)");
}
            }

            Panel.m_count.text = str;

        }
    }

    /// <summary>
    /// Nothing is prepared on show. The content comes from ShowThing, ShowThings and the per-frame
    /// OnUpdate.
    /// </summary>
    public override void OnShow(object[] objs = null)
    {

    }

    /// <summary>
    /// Redraws the target lines for CurBnt when other code asks for the lines to be refreshed.
    /// </summary>
    void OnUpdateUIBntLine(Thing sender, object[] obs)
    {
        ShowLines(null);
    }

    /// <summary>
    /// Clears all ten target-line slots when individual-command mode ends.
    /// </summary>
    void OnIndividualLeave(Thing sender, object[] obs)
    {
        for (int i = 0; i < 10; i++)
        {
            MapRender.Instance.LineView.SetLine(10000 + i);
        }
    }

    /// <summary>
    /// Hotkeys act only while the panel is visible and the selection is an NPC or a non-empty
    /// group. On the group page, Ctrl+` retreats and ` attacks. For a single NPC, C, F, H, X and Z
    /// press info buttons 0 to 4 by position. Those buttons are the same children the name switch
    /// matches, so their child order decides which tab each key opens.
    /// </summary>
    void OnHotKey(Thing t, object[] objs)
    {
        if (!Panel.visible) {
            return;
        }

        if (thing == null || thing.ThingType != g_emThingType.Npc)
        {
            if (things == null || things.Count == 0)
{
                return;
}
        }

        GButton bnt = null;

        if (Panel.m_Mode.selectedIndex == 10)
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.BackQuote))
                {
                    bnt = Panel.m_atkleave;
                }
            }
            else if (Input.GetKey(KeyCode.BackQuote))
            {
                bnt = Panel.m_atk;
            }
        }
        else
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (Input.GetKey(KeyCode.BackQuote))
                {
                    bnt = Panel.m_atkleave;
                }
            }
            else if (Input.GetKey(KeyCode.C))
            {
                bnt = Panel.m_NpcInfoBnts.GetChildAt(0) as GButton;
            }
            else if (Input.GetKey(KeyCode.F))
            {
                bnt = Panel.m_NpcInfoBnts.GetChildAt(1) as GButton;
            }
            else if (Input.GetKey(KeyCode.H))
            {
                bnt = Panel.m_NpcInfoBnts.GetChildAt(2) as GButton;
            }
            else if (Input.GetKey(KeyCode.X))
            {
                bnt = Panel.m_NpcInfoBnts.GetChildAt(3) as GButton;
            }
            else if (Input.GetKey(KeyCode.Z))
            {
                bnt = Panel.m_NpcInfoBnts.GetChildAt(4) as GButton;
            }
            else if (Input.GetKey(KeyCode.BackQuote))
            {
                bnt = Panel.m_atk;
            }
        }
        
        // Hidden buttons are ignored. FireClick plays the press effect, and onClick.Call runs the
        // handlers, which still apply their own gray checks.
        if (bnt != null && bnt.visible)
        {
            bnt.FireClick(true);
            bnt.onClick.Call();
        }
    }

    /// <summary>
    /// Drops the hot-point memory and removes the update, hotkey and line-refresh handlers.
    /// </summary>
    public override void OnHide()
    {
        lastnpc = null;
        
        EventMgr.Instance.RemoveEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RemoveEvent(g_emEvent.HotKey, OnHotKey);
        EventMgr.Instance.RemoveEvent(g_emEvent.UpdateUIBntLine, OnUpdateUIBntLine);
    }

    /// <summary>
    /// Refreshes the panel every frame while it is visible. A group of more than one refreshes the
    /// group view. Otherwise the single selection is refreshed and the produce list gets its
    /// per-frame update.
    /// </summary>
    public override void OnUpdate(float dt)
    {
        if (!Panel.visible) { return; }

        if (things != null && things.Count>1)
        {
            UpdateThings();
        }
        else
        {
            UpdateThing(thing, area);

            ProduceList.OnUpdate(dt);
        }
    }

    /// <summary>
    /// Pairs a button name with the action it runs, an optional condition and an optional tooltip.
    /// The constructor leaves the condition and tooltip null when they are omitted.
    /// </summary>
    public class BntData
    {
        public string name;
        public Action<Thing, AreaBase> act;
        public Func<Thing, AreaBase, bool> con;
        public string tip;

        public BntData(string n, Action<Thing, AreaBase> a, Func<Thing, AreaBase, bool> c = null, string t = null)
        {
            name = n;
            act = a;
            con = c;
            tip = t;
        }
    }

}
