/*
 * Manages one floating FairyGUI label for either a game thing (NPC, item or building) or an area.
 * The constructor creates the UI object, inserts it into the main game window and fills it once.
 * Show and Hide toggle its visibility and subscribe or unsubscribe the event handlers, and each
 * handler refreshes the label only when the event concerns this HUD's own thing or area. CheckShow
 * decides from camera zoom, light, selection and object state whether the label should be visible.
 * Update repositions the label over the object on screen, drives the NPC progress bar and
 * refreshes buildings periodically. UpdateBase picks the display page and builds the title and,
 * for buildings, the list of requested items.
 */
using FairyGUI;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class ThingHUD
{
    public bool IsShowing { get; private set; }

    private Thing thing;
    private AreaBase area;

    private UI_ThingHUD UIInfo;

    /// <summary>
    /// Either the thing or the area may be null; wherever both are tested, a non-null thing is
    /// checked first.
    /// </summary>
    public ThingHUD(Thing t, AreaBase a)
    {
        thing = t;
        area = a;

        UIInfo = UIPackage.CreateObjectFromURL("ui://0xrxw6g7swr650") as UI_ThingHUD;
        
        // Placed right after the window's first child when there is one, otherwise simply
        // appended.
        if ((Wnd_GameMain.Instance).numChildren > 0)
        {
            (Wnd_GameMain.Instance).AddChildAt(UIInfo, 1);
        }
        else
        {
            (Wnd_GameMain.Instance).AddChild(UIInfo);
        }
        // Neither opaque nor touchable, so the label does not take clicks aimed at the map behind
        // it.
        UIInfo.opaque = false;
        UIInfo.touchable = false;

        UpdateBase();
    }
    
    /// <summary>
    /// Calls made while already showing return early, so each handler is registered once per show;
    /// BagBegUpdate is subscribed only for buildings, whose label lists bag requests.
    /// </summary>
    public void Show()
    {
        if (IsShowing)
            return;

        EventMgr.Instance.RegisterEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateThingHUD, OnThingHUDUpdate);
        EventMgr.Instance.RegisterEvent(g_emEvent.AreaUpdate, OnAreaUpdate);

        if (thing != null && thing.ThingType== g_emThingType.Building)
        {
            EventMgr.Instance.RegisterEvent(g_emEvent.BagBegUpdate, OnBagBegUpdate);
        }

        UIInfo.visible = true;
        IsShowing = true;
        UpdateBase();
    }

    private void OnBagBegUpdate(Thing t, params object[] objs)
    {
        if (thing == null)
            return;
        if (t != thing)
            return; ;
        UpdateBase();
    }

    private void OnThingHUDUpdate(Thing t, params object[] objs)
    {
        if (thing == null)
            return;

        if (t != thing)
            return;

        // The first event argument must be a bool; it becomes UpdateBase's countmust, which forces
        // the item count into the title.
        var force = (bool)objs[0];
        UpdateBase(true, force);
    }

    private void OnThingUpdateData(Thing t, params object[] objs)
    {
        if (thing == null)
            return;

        if (t != thing)
            return;

        UpdateBase();
    }

    private void OnAreaUpdate(Thing t, params object[] objs)
    {
        // For this event the area arrives in the first argument, not in t.
        var areat = objs[0] as AreaBase;
        if (area == null)
            return;

        if (areat != area)
            return;
        UpdateBase();
    }

    /// <summary>
    /// Last camera-plus-view position and zoom recorded by CheckChange.
    /// </summary>
    private Vector3 lastpos;
    float osize = 0;

    /// <summary>
    /// 位置发生变化
    /// </summary>
    bool CheckChange()
    {
        // True when the camera position plus the thing's view position, or the zoom, differs from
        // the stored values; the new values are stored, so Update recomputes the screen position
        // only after such a change.
        if (MapCamera.Instance.transform.position + thing.ViewPos != lastpos || MapCamera.Instance.MainCamera.orthographicSize != osize)
        {
            lastpos = MapCamera.Instance.transform.position + thing.ViewPos;
            osize = MapCamera.Instance.MainCamera.orthographicSize;
            return true;
        }
        return false;
    }

    /// <summary>
    /// For a thing: hidden when out of light or off screen, shown while Left Alt is held, and
    /// otherwise decided by type. NPCs show if ShowNpcHud is positive, if they are fighting, at
    /// zoom 10 or less, when selected, or when an enemy whose race is not Animal. Items show at
    /// zoom 6 or less or when selected. Areas show at zoom 16 or more or when AreaMgr is showing
    /// that area.
    /// </summary>
    public bool CheckShow()
    {
        Camera c = MapCamera.Instance.MainCamera;

        if (c == null)
            return false;

        // A null thing, or a thing whose AtG is false, falls to the area branch.
        if (thing != null && thing.AtG)
        {
            if(!thing.InLight) //在黑暗中什么也看不到
            {
                return false;
            }

            if (!MapCamera.Instance.InScreen(thing.Pos))
            {
                return false;
            }
            if (Input.GetKey(KeyCode.LeftAlt))

            {
                return true;
            }

            if (thing.ThingType == g_emThingType.Npc)
            {
                if(GlobleDataMgr.Instance.GetInt("ShowNpcHud", 0) > 0)
                {
                    return true;
                }

                if (thing.InLight)
                {
                    if (thing.FightBody!=null && thing.FightBody.IsFighting)
                        return true;
                    if (c.orthographicSize<=10|| thing.IsSelected ||  thing.Camp==ObnoVo.Fight.g_emFightCamp.Enemy && ((Npc)thing).Race.RaceType!=g_emNpcRaceType.Animal)
                    {
                        return true;
                    }
                }
                
            }
            else if (thing.ThingType == g_emThingType.Item)
            {
                if (c.orthographicSize <= 6 || thing.IsSelected)
                {
                    return true;
                }
            }
            else if (thing.ThingType == g_emThingType.Building)
            {
                var b = thing as BuildingThing;
                // Zoomed out past 6, a building stays hidden unless its production machine exists,
                // has tasks and has a FreeTime of at least 600; zoomed in, this test is skipped.
                if (c.orthographicSize > 6)
                {
                    if (b.ProduceMachine == null || b.ProduceMachine.GetTaskCount() <= 0 || b.ProduceMachine.FreeTime < 600)
                    {
                        return false;
                    }
                }
                // In both cases it needs at least one bag request whose command is not disabled.
                if (b.Bag != null && b.Bag.m_lisGetingList != null)
                {
                    foreach (var dat in b.Bag.m_lisGetingList)
                    {
                        if (dat.cmd != null && dat.cmd.ActDisable)
                            continue;
                        return true;
                    }
                }
                return false;
            }
        }
        else if (area != null)
        {
            if (c.orthographicSize >= 16 || AreaMgr.Instance.Showing == area.def.Name)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Seconds until Update refreshes a building again; UpdateBase resets it to a random value
    /// between 4 and 6.
    /// </summary>
    float buildingupdate = 1;

    /// <summary>
    /// First picks the m_Mode page, then builds the title text that is assigned at the end.
    /// </summary>
    void UpdateBase(bool now = true, bool countmust = false)
    {
        if (thing != null)
        {
            if(thing.ThingType==g_emThingType.Npc && !((Npc)thing).IsPuppet)
            {
                //需要根据情况
                UIInfo.m_Mode.selectedIndex = (int)thing.Camp + 2;
                var npc = thing as Npc;
                if (npc.IsVistor)
                    UIInfo.m_Mode.selectedIndex = 4;

                if ( GlobleDataMgr.Instance.GetInt("ShowTitleHud",1) > 0 && npc.CurTitlte>0)
                {
                    var tilte = npc.GetCurTitle();
                    if (tilte != null)
                    {
                        UIInfo.m_npctitle.text = tilte.GetTitle();
                        UIInfo.m_TitleMode.selectedIndex = tilte.GetLevel();
                    }
                    else
                    {
                        UIInfo.m_npctitle.text = null;
                    }
                }
                else
                {
                    UIInfo.m_npctitle.text = null;
                }
            }
            else if(thing.ThingType == g_emThingType.Item || thing.ThingType == g_emThingType.Npc && thing is Npc && ((Npc)((Npc)thing)).IsPuppet)
            {
                UIInfo.m_Mode.selectedIndex = 0;
            }

            if (thing.ThingType == g_emThingType.Building )
            {
                UIInfo.m_Mode.selectedIndex = 6;
            }
        }
        else if (area != null)
        {
            if (area.def.Name == "Tang")
            {
                UIInfo.m_Mode.selectedIndex = 7;
            }
            else
            {
                UIInfo.m_Mode.selectedIndex = 1;
            }
        }
        string str = string.Empty;
        if (thing != null)
        {
            if (thing.ThingType == g_emThingType.Building )
            {
                buildingupdate = Random.Range(4f, 6f);
                var bb = thing as BuildingThing;

                // A building whose produce kind is None gets no title text.
                if (bb.def.Building.ProduceKind != g_emProduceKind.None)
                {
                    str = thing.GetName();
                }
                else
                {
                    str = null;
                }

                // The request list is rebuilt from the pool on every refresh, with one icon for
                // each request that is not disabled.
                UIInfo.m_NeedList.RemoveChildrenToPool();
                foreach (var dat in bb.Bag.m_lisGetingList)
                {
                    if (dat.cmd != null && dat.cmd.ActDisable)
                        continue;

                    // Requests come in three kinds: a named item, a specific item carried in
                    // WorkParam2, or a label group. m_Enough is page 1 when the command is locked,
                    // otherwise 2 when LockCount exceeds the warehouse count for that item,
                    // otherwise 0.
                    if (!string.IsNullOrEmpty(dat.name))
                    {
                        UI_Button_BegIcon ss = UIInfo.m_NeedList.AddItemFromPool() as UI_Button_BegIcon;
                        var ddd = ThingMgr.Instance.GetDef(g_emThingType.Item, dat.name);

                        // The third format argument is null and formats as empty, so the URL ends
                        // with a comma after the name.
                        ss.icon = string.Format("thing://{0},{1},{2}", (int)ddd.Type, ddd.Name, null);
                        ss.m_icon.color = ddd.Color;
                        ss.m_Mode.selectedIndex = 0; //开放选择
                        var lock_ = dat.cmd!=null && dat.cmd.HaveLocked;

                        if (!lock_)
                        {
                            if (dat.locktool.LockCount > World.Instance.Warehouse.GetItemCount(dat.name))
                            {
                                ss.m_Enough.selectedIndex = 2;
                            }
                            else 
                            {
                                ss.m_Enough.selectedIndex = 0;
                            }
                        }
                        else
                        {
                            ss.m_Enough.selectedIndex = 1;
                        }
                    }
                    else if(dat.lables != null)
                    {
                        var cmd = dat.cmd;
                        if (cmd != null && cmd.WorkParam2 != null)
                        {
                            var item = dat.cmd.WorkParam2 as ItemThing;
                            UI_Button_BegIcon ss = UIInfo.m_NeedList.AddItemFromPool() as UI_Button_BegIcon;
                            ss.m_Mode.selectedIndex = 0;
                            ss.icon = string.Format("thingid://{0}", item.ID);
                            var lock_ = cmd.HaveLocked;

                            if (!lock_)
                            {
                                if (dat.locktool.LockCount > World.Instance.Warehouse.GetItemCount(item.def.Name))
                                {
                                    ss.m_Enough.selectedIndex = 2;
                                }
                                else
                                {
                                    ss.m_Enough.selectedIndex = 0;
                                }
                            }
                            else
                            {
                                ss.m_Enough.selectedIndex = 1;
                            }
                        }
                        else
                        {
                            //添加类型
                            UI_Button_BegIcon ss = UIInfo.m_NeedList.AddItemFromPool() as UI_Button_BegIcon;
                            // Label requests test CheckLableCount against dat.count instead of
                            // comparing LockCount.
                            ss.m_Mode.selectedIndex = 1; //标签icon
                            var lock_ = cmd != null && cmd.HaveLocked;


                            if (!lock_)
                            {
                                if(World.Instance.Warehouse.CheckLableCount(dat.lables,dat.count))
                                    ss.m_Enough.selectedIndex = 0;
                                else
                                    ss.m_Enough.selectedIndex = 2;
                            }
                            else
                            {
                                ss.m_Enough.selectedIndex = 1;
                            }
                        }
                    }
                }
            }
            else
            {

                // At Rate 3 or above the name is wrapped in the rate colour, except for NPCs that
                // are not the player's.
                if (thing.Rate >= 3)
                {
                    if (thing.ThingType != g_emThingType.Npc || thing.IsPlayerThing)
                    {
                        Color c = GameDefine.GetRateColor(thing.Rate);
                        str = string.Format("[color=#{0}]{1}", GameUlt.Color2HtmlString(c), thing.GetName());
                    }
                    else
                    {
                        str = thing.GetName();
                    }
                }
                else
                {
                    str = thing.GetName();
                }

            
                if (thing.ThingType == g_emThingType.Item)
                {
                    if (countmust || thing.IsSelected)
                    {
                        // Example: a selected item titled Stone with Count 5 becomes
                        // Stone[size=10](5)[/size][/color].
                        str = string.Format("{1}[size=10]({0})[/size][/color]", thing.Count, str);
                    }
                }

                if (thing.ThingType == g_emThingType.Item)
                {
                    if (((ItemThing)thing).YouPower>0 || ((ItemThing)thing).LingPower >0)
                    {
                        // The asterisk is added last, so it comes before any colour tag.
                        str = "*"+str;
                    }
                }
                
            }
        }
        else if (area != null)
        {
            str = area.Name;
        }
        UIInfo.title = str;
    }

    public void Hide()
    {
        if (!IsShowing) return;
        IsShowing = false;

        UIInfo.visible = false;

        // All four handlers are removed whatever the thing type.
        EventMgr.Instance.RemoveEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RemoveEvent(g_emEvent.UpdateThingHUD, OnThingHUDUpdate);
        EventMgr.Instance.RemoveEvent(g_emEvent.AreaUpdate, OnAreaUpdate);
        EventMgr.Instance.RemoveEvent(g_emEvent.BagBegUpdate, OnBagBegUpdate);
    }


    public void Dispose()
    {
        // Hide runs first so no handler fires on the disposed UI object.
        Hide();
        UIInfo.Dispose();
        UIInfo = null;
    }


    /// <summary>
    /// Called each frame; the label moves to the thing's ViewPos only after CheckChange reports a
    /// change, and keeps its previous place otherwise.
    /// </summary>
    public void Update()
    {
        Camera c = MapCamera.Instance.MainCamera;
        if (thing != null)
        {
            if (thing.ThingType == g_emThingType.Npc)
            {
                if (CheckChange())
                {
                    Vector3 vec;
                    Vector2 vc;

                    vec = c.WorldToScreenPoint(thing.ViewPos);
                    // Unity screen y grows upward and FairyGUI's grows downward, so y is flipped
                    // before GlobalToLocal.
                    vec.y = Screen.height - vec.y;
                    vc = (GRoot.inst).GlobalToLocal(vec);
                    UIInfo.xy = vc;
                }

                var npc = thing as Npc;
                if (npc.JobEngine.CurJob != null)
                {
                    var toil = npc.JobEngine.CurJob.GetCurToil();
                    if (toil != null && toil.Progress != 0)
                    {
                        UIInfo.m_Progress.visible = true;
                        // The bar shows the work left: a Progress of 0.25 fills it to 0.75, and a
                        // Progress of exactly 0 hides it.
                        UIInfo.m_Progress.fillAmount = 1 - toil.Progress;
                    }
                    else
                        UIInfo.m_Progress.visible = false;
                }
                else
                    UIInfo.m_Progress.visible = false;

            }
            else if (thing.ThingType == g_emThingType.Item)
            {
                if (CheckChange())
                {
                    Vector3 vec;
                    Vector2 vc;

                    vec = c.WorldToScreenPoint(thing.ViewPos);
                    vec.y = Screen.height - vec.y;
                    vc = (GRoot.inst).GlobalToLocal(vec);
                    UIInfo.xy = vc;
                }
            }
            else if (thing.ThingType == g_emThingType.Building)
            {
                if (CheckChange())
                {
                    Vector3 vec;
                    Vector2 vc;

                    vec = c.WorldToScreenPoint(thing.ViewPos);
                    vec.y = Screen.height - vec.y;
                    vc = (GRoot.inst).GlobalToLocal(vec);
                    UIInfo.xy = vc;
                }

                // Counts down the timer set by UpdateBase; at zero it refreshes, and the refresh
                // sets a new timer.
                if (buildingupdate > 0)
                {
                    buildingupdate -= Time.deltaTime;
                    if (buildingupdate <= 0)
                    {
                        UpdateBase();
                    }
                }
            }
        }
        else if (area != null)
        {
            Vector3 vec;
            Vector2 vc;

                // Areas are repositioned and made visible every frame, with no CheckChange test.
                vec = c.WorldToScreenPoint(area.Center);
                vec.y = Screen.height - vec.y;
                vc = (GRoot.inst).GlobalToLocal(vec);
            UIInfo.xy = vc;
            UIInfo.visible = true;
        }
    }
}
