/*
 * Floats a name label over one Thing or one area on the map. Each Get call builds a separate
 * window, shows it and puts it at child index 1 of the root. OnInit subscribes to thing and area
 * update events, which refresh the title, and OnHide unsubscribes. Every frame, OnUpdate projects
 * the target's world position into the UI and hides the label when the target is in the dark or
 * the camera zoom is outside its range.
 */
using FairyGUI;
using System;
using UnityEngine;
using ObnoVo;
using ObnoVo.UI.InGame;

public class Wnd_ThingHUD : Window
{
    private UI_ThingHUD UIInfo;
    Thing thing;
    AreaBase area;
    public static Wnd_ThingHUD Get(Thing t = null, AreaBase a = null)
    {
        Wnd_ThingHUD view = new Wnd_ThingHUD();
        view.thing = t;
        view.area = a;
        view.Show();
        view.root.SetChildIndex(view, 1);
        return view;
    }

    protected override void OnInit()
    {
        UIInfo = UI_ThingHUD.CreateInstance();
        contentPane = UIInfo;

        UIInfo.opaque = false;
        UIInfo.touchable = false;
        EventMgr.Instance.RegisterEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateThingHUD, OnThingHUDUpdate);
        EventMgr.Instance.RegisterEvent(g_emEvent.AreaUpdate, this.OnAreaUpdate);
    }
    /// <summary>
    /// Both thing handlers ignore events for other things and for windows built for an area.
    /// </summary>
    void OnThingHUDUpdate(ObnoVo.Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
        {
            return;
        }
        UpdateBase();
    }
    void OnThingUpdateData(ObnoVo.Thing t, params object[] objs)
    {
        if (thing == null || t != thing)
        {
            return;
        }
        UpdateBase();
    }
    void OnAreaUpdate(ObnoVo.Thing t, params object[] objs)
    {
        // Expects the changed area as the first extra argument. A different area or a non-area
        // value leaves the title alone.
        AreaBase a = objs[0] as AreaBase;
        if (area == null || a != area)
        {
            return;
        }
        UpdateBase();
    }

    protected override void OnShowUpdate(params object[] objs)
    {
        if (thing != null)
        {
            if (thing.ThingType == ObnoVo.g_emThingType.Npc)
            {
                // Mode pages are 0 for a player NPC, 1 for an item, 2 for an area and 3 for any
                // other NPC.
                UIInfo.m_Mode.selectedIndex = thing.IsPlayerThing ? 0 : 3;
            }
            if (thing.ThingType == ObnoVo.g_emThingType.Item)
            {
                UIInfo.m_Mode.selectedIndex = 1;
            }
        }
        else if (area != null)
        {
            UIInfo.m_Mode.selectedIndex = 2;
        }
        UpdateBase();
    }
    void UpdateBase()
    {
        string name = string.Empty;
        if (thing != null)
        {
            // Rates of B and above get the rate colour through a UBB color tag. A count above 1 is
            // appended with no space, so three of an item named Wood read Woodx3.
            if(thing.Rate >= (int)emRate.B)
            {
                Color c = GameDefine.GetRateColor(thing.Rate);
                name = string.Format("[color=#{0}]{1}[/color]", c.Color2HtmlString(), thing.GetName());
            }
            else
            {
                name = thing.GetName();
            }

            if (thing.Count > 1)
            {
                name += "x" + thing.Count;
            }
        }
        else if (area != null)
        {
            name = area.Name;
        }
        UIInfo.title = name;
    }
    /// <summary>
    /// Compares the camera position plus thing.ViewPos, and the orthographic size, with the last
    /// stored values. The screen position is then recomputed only after one of them changes, not on
    /// every frame.
    /// </summary>
    bool CheckChange()
    {
        if (MapCamera.Instance.transform.position + thing.ViewPos != lastpos || MapCamera.Instance.MainCamera.orthographicSize != osize)
        {
            lastpos = MapCamera.Instance.transform.position + thing.ViewPos;
            osize = MapCamera.Instance.MainCamera.orthographicSize;
            return true;
        }
        return false;
    }
    Vector3 lastpos;
    float osize;
    protected override void OnUpdate()
    {
        Camera cam = MapCamera.Instance.MainCamera;
        if (thing != null)
        {
            if (thing.InDark)
            {
                visible = false;
                return;
            }
            if (thing.ThingType == ObnoVo.g_emThingType.Npc)
            {
                // NPC labels show when zoomed in to an orthographic size of 10 or less, or when
                // the NPC is selected.
                if ((cam.orthographicSize <= 10f) || thing.IsSelected)
                {
                    //npc需要实时更新位置
                    if (CheckChange())
                    {
                        Vector3 vec1 = cam.WorldToScreenPoint(thing.ViewPos);
                        vec1.y = Screen.height - vec1.y;
                        var v2 = GRoot.inst.GlobalToLocal((Vector2)vec1);
                        this.xy = v2;
                    }
                    ObnoVo.Npc npc = thing as ObnoVo.Npc;
                    // The progress bar shows while the current toil has nonzero progress and fills
                    // as 1 minus it, so progress 0.25 gives a fill of 0.75.
                    if (npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.GetCurToil().Progress != 0)
                    {
                        UIInfo.m_Progress.visible = true;
                        UIInfo.m_Progress.fillAmount = 1 - npc.JobEngine.CurJob.GetCurToil().Progress;
                    }
                    else
                    {
                        UIInfo.m_Progress.visible = false;
                    }
                    visible = true;
                }
                else
                {
                    visible = false;
                }
            }
            else if (thing.ThingType == ObnoVo.g_emThingType.Item)
            {
                // Item labels use a tighter zoom limit of 6, again overridden by selection.
                if ((cam.orthographicSize <= 6f) || thing.IsSelected)
                {
                    if (CheckChange())
                    {
                        Vector3 vec1 = cam.WorldToScreenPoint(thing.ViewPos);
                        vec1.y = Screen.height - vec1.y;
                        var v2 = GRoot.inst.GlobalToLocal((Vector2)vec1);
                        this.xy = v2;
                    }
                    visible = true;
                }
                else
                {
                    visible = false;
                }
            }
        }
        if (area != null)
        {
            // Area labels work the other way: they show when zoomed out to 16 or more, or when
            // AreaMgr is showing that area, and their position is recomputed every frame. Here the
            // content pane is toggled, not the window.
            if (cam.orthographicSize >= 16f || AreaMgr.Instance.Showing == area.def.Name) 
            {
                Vector3 vec1 = cam.WorldToScreenPoint(area.Center);
                vec1.y = Screen.height - vec1.y;
                var v2 = GRoot.inst.GlobalToLocal((Vector2)vec1);
                this.xy = v2;
                UIInfo.visible = true;
            }
            else
            {
                UIInfo.visible = false;
            }
        }
        base.OnUpdate();
    }

    protected override void OnHide()
    {
        EventMgr.Instance.RemoveEvent(g_emEvent.ThingUpdate, OnThingUpdateData);
        EventMgr.Instance.RemoveEvent(g_emEvent.AreaUpdate, this.OnAreaUpdate);
        EventMgr.Instance.RemoveEvent(g_emEvent.UpdateThingHUD, OnThingHUDUpdate);
    }
}
