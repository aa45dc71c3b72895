/*
 * Runs the full-screen world map. It shows one button per unlocked place, a marker for our own
 * position, a list of secrets and moving icons for NPCs out exploring. Opening the window pauses
 * the game, rebuilds the buttons and list, and registers for place and secret events. Hiding it
 * unregisters those events and resumes play only if this window did the pausing. The place panel
 * and the NPC panel are mutually exclusive: showing one hides the other, and clicking the map
 * background hides both. From the place panel the player picks disciples, who are given
 * "GoMapExplore" commands.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using static ObnoVo.PlacesMgr;
using ObnoVo.UI.InGame;


public class Wnd_World : Window
{

    #region 属性

    public static Wnd_World Instance
    {
        get
        {
            return UILogicMgr.GetWindow<Wnd_World>();
        }
    }

    private List<UI_BntPlace> bnts = new List<UI_BntPlace>(); //场景UI按钮列表
    private UI_WindowPlaces UIInfo;          //配置UI控件

    #endregion

    /// <summary>
    /// Marker for our own location, created once in OnInit. It is not in bnts, so UpdatePlace never
    /// removes it.
    /// </summary>
    private UI_BntPlace ourbnt;

    public Wnd_World()
    {
    }

    /// <summary>
    /// Records whether this window paused the game, so repeated OnShowUpdate calls pause only once
    /// and OnHide resumes only a pause made here.
    /// </summary>
    private bool pause;
    /// <summary>
    /// Last World.FrameCount for which the NPC icons were laid out; OnUpdate skips relayout while
    /// it is unchanged.
    /// </summary>
    private int lastf;
    protected override void OnInit()
    {
        this.UIInfo = UI_WindowPlaces.CreateInstance();
        // Clicking the map background closes both info panels.
        UIInfo.m_map.m_n46.onClick.Add(() =>
            {
                ShowPlaceInfo(null);
                ShowNpcInfo(null, true);
            });

        this.contentPane = this.UIInfo;
        this.closeButton = UIInfo.m_close;
        // The sender's data is the MapExploreData stored by ShowNpcInfo. After the recall the
        // panel is refreshed with updatepos false, so it stays where it is.
        UIInfo.m_callbacknpc.onClick.Add((EventContext context) =>
            {
                var bnt = (GObject)context.sender;
                var npc = (MapExploreData)bnt.data;
                PlacesMgr.Instance.CallBackNpc(npc);
                ShowNpcInfo(npc, false);
            });

        ourbnt = UIPackage.CreateObjectFromURL("ui://0xrxw6g7nd594g") as UI_BntPlace;
        // In FairyGUI, higher child indices draw on top. Place buttons are later inserted at index
        // 1 too, which pushes this marker above them.
        UIInfo.m_map.AddChildAt(ourbnt, 1);
        ourbnt.scale = Vector2.one * 0.8f;
        // Positioned once here, centred on OurPlace; later calls only change its title.
        ourbnt.SetXY(World.Instance.OurPlace.x - ourbnt.width / 2, World.Instance.OurPlace.y - ourbnt.height / 2);
        ourbnt.title = TFMgr.Get("我们的位置");
        ourbnt.titleColor = Color.white;
        ourbnt.icon = "res/Sprs/map/map_tongyong01";
        ourbnt.m_PlaceKind.selectedIndex = 1;
        UIInfo.m_map.scrollPane.ScrollToView(ourbnt);
        // Each item's data is a place key, set in UpdateSecrets. Locked places show a hint message
        // instead of being located.
        UIInfo.m_miwenlist.onClickItem.Add((EventContext context) =>
            {
                var bnt = (GObject)context.data;
                var name = (string)bnt.data;
                PlaceData data = PlacesMgr.Instance.GetPlaceData(name);
                if (data.UnLock)
                LocalPlace(name);
                else
                {
                    Wnd_Message.Show(TFMgr.Get("我们不知道这个地方在哪，或许应该多转转？"), MessageShowType.Appear);
                }
            });

        UIInfo.m_n91.onClick.Add(() =>
            {
                Wnd_Bang.Instance.ShowOrUpdate();
            });
        UIInfo.m_dxdf.onClick.Add(() =>
            {
            });
        MakeFullScreen();
    }

    /// <summary>
    /// Only unlocked places have buttons, so nothing happens for any other key. FireClick triggers
    /// the button's own handler, which opens the panel with a null target. The second ShowPlaceInfo
    /// call then repositions the panel against the button.
    /// </summary>
    private void LocalPlace(string place)
    {
        var bnt = bnts.Find((item) =>
            {
                return (string)item.data == place;
            });
        if (bnt != null)
        {
            UIInfo.m_map.scrollPane.ScrollToView(bnt, false);
            bnt.FireClick();
            ShowPlaceInfo(place, bnt);
        }
    }

    /// <summary>
    /// Discards every place button and creates new ones for the unlocked places; buttons are not
    /// pooled. It runs on each show and on each PlaceUpdate event.
    /// </summary>
    private void UpdatePlace()
    {
        foreach (var i in bnts)
            UIInfo.m_map.RemoveChild(i);
        bnts.Clear();
        foreach (var i in PlacesMgr.Instance.Places)
        {
            if (!i.Value.UnLock)
                continue;
            var def = PlacesMgr.Instance.GetPlaceDef(i.Key);
            var bnt = UIPackage.CreateObjectFromURL("ui://0xrxw6g7nd594g") as UI_BntPlace;
            {
                UIInfo.m_map.AddChildAt(bnt, 1);
                var icon = def.Icon;
                if (string.IsNullOrEmpty(icon))
                    icon = "res/Sprs/map/map_tongyong01";
                // When a sprite is found, the button width is set to the sprite width; otherwise
                // the package default width is kept.
                Sprite sprIcon = RenderPool.Instance.GetSprite(icon);
		        if (sprIcon != null)
		        {
			        bnt.width = sprIcon.rect.width;
		        }
                // 不要修改这里的缩放值，场景用到了
                bnt.scale = Vector2.one*def.Scale;
                // Half the scaled size is subtracted so the button's centre lands on def.Location.
                // For example, width 100 with Scale 0.5 gives left = X - 25.
                bnt.SetXY(def.Location.X - bnt.width * bnt.scale.x / 2, def.Location.Y - bnt.height * bnt.scale.y / 2);
                bnt.title = def.DisplayName;
                // Dividing by Scale cancels the button's own scale, so titles keep a constant
                // size; level-2 places get 0.6 of that size. For example, Scale 2 gives a title
                // scale of 0.5 and an effective size of 1.
                bnt.m_title.scale = Vector3.one / def.Scale * (def.Level != 2 ? 1 : 0.6f);
                
                bnt.m_school.scale = bnt.m_school.scale / def.Scale;
                bnt.icon = icon;
                if (def.Level == 3)
                    name = "[" + name + "]";
                // Level 1 maps to controller index 0, level 4 to index 3, and anything outside
                // that is clamped.
                bnt.m_PlaceKind.selectedIndex = Mathf.Clamp(def.Level - 1, 0, 3);
                // Flipping mirrors the icon, then moves it right by the sprite width so it stays
                // within the button; without a sprite the button width is used instead.
                if (def.Flipping > 0)
                {
                    bnt.m_icon.scaleX = -1;
                    bnt.m_icon.x = sprIcon != null ? sprIcon.rect.width : bnt.width;
                }
                    
            }
            // The handler captures def and passes no target, so the popup position is chosen
            // without an anchor.
            bnt.onClick.Add(() =>
                {
                    ShowPlaceInfo(def.Name, null);
                });
            if (i.Value.School > 0)
            {
                var school = SchoolGlobleMgr.Instance.GetSchoolData(i.Value.School);
                bnt.m_school.text = school.Name;
            }
            else {
                bnt.m_school.text = null;
            }
            // The data holds the place key, which LocalPlace searches for and secret-list items
            // carry.
            bnt.data = i.Key;
            bnts.Add(bnt);
            
        }
    }

    /// <summary>
    /// Runs each time the window is shown or refreshed. Registrations made here are removed in
    /// OnHide.
    /// </summary>
    protected override void OnShowUpdate(params object[] objs)
    {
        if (SchoolMgr.Instance.Created)
            ourbnt.title = SchoolMgr.Instance.Name;
        UpdatePlace();
        UpdateSecrets();
        EventMgr.Instance.RegisterEvent(g_emEvent.SecretUpdate, OnSecretUpdate);
        EventMgr.Instance.RegisterEvent(g_emEvent.PlaceUpdate, OnPlaceUpdate);
        if (!pause)
        {
            MainManager.Instance.Pause(true);
            pause = true;
        }
      
            UILogicMgr.Instance.ShowMiniHelp(7, true);
       

    }

    private void OnPlaceUpdate(Thing t, params object[] objs)
    {
        UpdatePlace();
    }

    private void OnSecretUpdate(Thing t, params object[] objs)
    {
        UpdateSecrets();
    }

    /// <summary>
    /// Pool of hidden NPC icons. Icons stay children of the map and are only hidden or shown, never
    /// removed.
    /// </summary>
    private Queue<UI_BntPlace_Npc> npccache = new Queue<UI_BntPlace_Npc>();
    /// <summary>
    /// Icons in use for the current layout; OnUpdate returns all of them to npccache before each
    /// relayout.
    /// </summary>
    private List<UI_BntPlace_Npc> npcicons = new List<UI_BntPlace_Npc>();

    private UI_BntPlace_Npc GetNpcIcon()
    {
        UI_BntPlace_Npc bnt;
        if (npccache.Count > 0)
        {
            bnt = npccache.Dequeue();
            bnt.visible = true;
            return bnt;
        }
        bnt = FairyGUI.UIPackage.CreateObjectFromURL("ui://0xrxw6g7eb9i4n") as UI_BntPlace_Npc;
        // Appended last, so NPC icons draw above the place buttons and our marker.
        UIInfo.m_map.AddChildAt(bnt, UIInfo.m_map.numChildren);
        // The handler is attached once when the icon is created. It reads whatever MapExploreData
        // OnUpdate most recently stored in the icon's data.
        bnt.onClick.Add((EventContext context) =>
            {
                var select = (GObject)context.sender;
                var data = (MapExploreData)select.data;

                ShowNpcInfo(data);
            });
        return bnt;
    }
    private List<string> AddName = new List<string>();


    private void RemoveNpcIcon(UI_BntPlace_Npc bnt)
    {
        bnt.visible = false;
        npccache.Enqueue(bnt);
    }

    /// <summary>
    /// Rebuilds the secrets list through the list's item pool and skips defs marked Hide. Each
    /// item's data is the place key that the onClickItem handler reads.
    /// </summary>
    private void UpdateSecrets()
    {
        UIInfo.m_miwenlist.RemoveChildrenToPool();

        foreach (var i in MapStoryMgr.Instance.lisSecrets)
        {
            var def = MapStoryMgr.Instance.GetSecretDef(i.ID);
            if (def.Hide)
                continue;
            var bnt = UIInfo.m_miwenlist.AddItemFromPool() as UI_BntPlaceMiWen;
            var pdef = PlacesMgr.Instance.GetPlaceDef(i.Place);
            bnt.title = def.Name;
            bnt.tooltips = GameDefine.GetFixedStory(null, def.Desc, null, pdef.DisplayName);
            var icon = pdef.Icon;
            if (string.IsNullOrEmpty(icon))
                icon = "res/Sprs/map/map_tongyong01";
            bnt.icon = icon;
            bnt.data = i.Place;
        }
    }

    /// <summary>
    /// Relayout happens only when World.FrameCount changes. All icons go back to the pool, then one
    /// icon is taken for each MapExplors entry.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (lastf == World.Instance.FrameCount)
            return;
        lastf = World.Instance.FrameCount;
        foreach (var i in npcicons)
        {
            RemoveNpcIcon(i);
        }
        npcicons.Clear();
        var start = World.Instance.OurPlace;
        var end = Vector2.zero;
        foreach (var i in PlacesMgr.Instance.MapExplors)
        {
            var bnt = GetNpcIcon();
            npcicons.Add(bnt);
            var npc = ThingMgr.Instance.FindThingByID(i.NpcID) as Npc;
            bnt.title = npc.GetName();
            var def = PlacesMgr.Instance.GetPlaceDef(i.Place);
            end.x = def.Location.X;
            end.y = def.Location.Y;
            var p = Vector2.zero;
            // Stage 0 moves from our place toward the destination; Vector2.Lerp clamps its
            // fraction to 0..1, so StageP 30 of NeedTime 120 puts the icon 25% of the way. Stage 1
            // sits at the destination with a fresh random offset of up to 15 on each relayout.
            // Stage 2 moves back toward our place. Any other stage leaves p at zero.
            switch (i.Stage)
            {
                case 0:
                    p = Vector2.Lerp(start, end, i.StageP / i.NeedTime);
                    break;
                case 1:
                    p = end;
                    p += new Vector2(UnityEngine.Random.Range(-15f, 15f), UnityEngine.Random.Range(-15f, 15f));
                    break;
                case 2:
                    p = Vector2.Lerp(end, start, i.StageP / i.NeedTime);
                    break;
            }



            bnt.SetXY(p.x - bnt.width / 2, p.y - bnt.height / 2);
            bnt.data = i;
        }
    }

    /// <summary>
    /// Mirrors OnShowUpdate: removes the event handlers and resumes with Play(0) only if pause was
    /// set by this window.
    /// </summary>
    protected override void OnHide()
    {
        EventMgr.Instance.RemoveEvent(g_emEvent.SecretUpdate, OnSecretUpdate);
        EventMgr.Instance.RemoveEvent(g_emEvent.PlaceUpdate, OnPlaceUpdate);
        UILogicMode_Select.Instance.ClearSelect();
        if (pause)
        {
            pause = false;
            MainManager.Instance.Play(0);
        }
    }

    /// <summary>
    /// A null name just hides the place panel. Otherwise the NPC panel is hidden and the place
    /// panel is filled from the place's data, def and cost.
    /// </summary>
    private void ShowPlaceInfo(string name, GObject target = null)
    {
        if (name == null)
        {
            UIInfo.m_lilian.visible = false;
            return;
        }
        ShowNpcInfo(null);
        UIInfo.m_lilian.visible = true;
        
        var placeData = PlacesMgr.Instance.Places[name];
        var def = PlacesMgr.Instance.GetPlaceDef(name);
        var cost = PlacesMgr.Instance.GetLingCost(name);

        UIInfo.m_name.text = def.DisplayName;
        UIInfo.m_desc.text = def.Desc;
        UIInfo.m_ling.text = cost.ToString();
        // The same two buttons are reused for every place, so handlers are cleared first to avoid
        // stacking. A handler is re-added only when a school exists and the button is not grayed.
        UIInfo.m_goexp.onClick.Clear();
        // These names are what ShowGoSelect checks to tell a stay from an exploration trip.
        UIInfo.m_goexp.name = "exp";
        UIInfo.m_goexp.grayed = !SchoolMgr.Instance.Created;
        UIInfo.m_goexp.tooltips = TFMgr.Get("建立门派后，派遣内门弟子前往历练");
        UIInfo.m_gostay.name = "stay";
        UIInfo.m_gostay.onClick.Clear();
        UIInfo.m_gostay.grayed = !SchoolMgr.Instance.Created;
        UIInfo.m_gostay.tooltips = TFMgr.Get("建立门派后，派遣内门弟子前往驻扎，弟子会持续历练直到28天后或者发生受伤。\n驻扎后角色需要静修，静修时间与驻扎时间有关。\n（驻扎中每隔2到4天触发一次事件且随时可以召回）");
        UIInfo.m_gostay.data = name;
        UIInfo.m_goexp.data = name;
        UIInfo.m_bang.visible = def.Bang > 0;
        // Shows ArrivedCount / ExploreNum capped at 1 with no decimals, so 3 of 4 gives 75
        // percent. A non-positive ExploreNum always shows 100%.
        if (def.ExploreNum <= 0)
            UIInfo.m_allunlock.text = "100%";
        else
            UIInfo.m_allunlock.text = string.Format("{0:P0}", Mathf.Min(1, placeData.ArrivedCount * 1f / def.ExploreNum));
        if(!UIInfo.m_goexp.grayed)
            UIInfo.m_goexp.onClick.Add(ShowGoSelect);
        if(!UIInfo.m_gostay.grayed)
            UIInfo.m_gostay.onClick.Add(ShowGoSelect);
        if (placeData.School > 0)
        {
            var school = SchoolGlobleMgr.Instance.GetSchoolData(placeData.School);
            UIInfo.m_school.text = string.Format("{0}({1})", school.Name, GameDefine.PrestigeTxts[school.Rank]);
        }
        else
        {
            UIInfo.m_school.text =  TFMgr.Get("无");
        }


   
        if ((def.Produce != null && def.Produce.Count > 0) || (def.HighProduce != null && def.HighProduce.Count > 0))

        {
            UIInfo.m_chanchu.visible = true;
            UIInfo.m_n79.RemoveChildrenToPool();
            if (def.Produce != null)
            {
                // AddName removes duplicate ThingDefs within one list. It is cleared between the
                // two lists, so an item in both Produce and HighProduce gets two icons.
                AddName.Clear();
                foreach (var i in def.Produce)
                {
                    if (AddName.Contains(i.ThingDef))
                        continue;
                    var bnt = UIInfo.m_n79.AddItemFromPool() as UI_Button_iconOnly;
                    var d = ThingMgr.Instance.GetDef(g_emThingType.Item, i.ThingDef);
                    bnt.icon = d.GetTexPath();
                    bnt.m_icon.color = d.Color;
                    bnt.tooltips = d.ThingName + "\n" + d.Desc;
                    AddName.Add(i.ThingDef);
                }
            }
            if (def.HighProduce != null)
            {
                AddName.Clear();
                foreach (var i in def.HighProduce)
                {
                    if (AddName.Contains(i.ThingDef))
                        continue;
                    var bnt = UIInfo.m_n79.AddItemFromPool() as UI_Button_iconOnly;
                    var d = ThingMgr.Instance.GetDef(g_emThingType.Item, i.ThingDef);
                    bnt.icon = d.GetTexPath();
                    bnt.m_icon.color = d.Color;
                    bnt.tooltips = d.ThingName + "\n" + d.Desc;
                    AddName.Add(i.ThingDef);
                }
            }





        }
        else
        {
            UIInfo.m_chanchu.visible = false;
        }
        var pos = GRoot.inst.GetPoupPosition(UIInfo.m_lilian,target);
        UIInfo.m_lilian.xy = pos;
    }

    /// <summary>
    /// The sender's data is the place key and its name tells stay from exploration. The selector's
    /// filter hides disciples that already have a GoMapExplore command, and the info callback
    /// returns text only for exploration trips.
    /// </summary>
    private void ShowGoSelect(EventContext context)
    {
        var name = (string)((GObject)context.sender).data;
        var def = PlacesMgr.Instance.GetPlaceDef(name);
        bool isstay = ((GObject)context.sender).name == "stay";
        Wnd_SelectNpc.Instance.Select((ids) =>
        {
            if (ids != null && ids.Count > 0)
            {
                foreach (var i in ids)
                {
                    var npc = ThingMgr.Instance.FindThingByID(i) as Npc;
                    //存在瓶颈的弟子也无法外出
                    //且不处于入魔期间
                    //且经脉瓶颈不为天劫 和 渡劫
                    if (npc.PropertyMgr.Practice.TouchNeck && npc.PropertyMgr.Practice.CurNeck != null &&
                         npc.PropertyMgr.Practice.CurNeck.NeckCountdown > 0 && !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_PRACTICEDIE)
                        && npc.PropertyMgr.Practice.CurNeck.Kind != g_emGongBottleNeckType.Thunder && npc.PropertyMgr.Practice.CurNeck.Kind != g_emGongBottleNeckType.God)
                    {
                        Wnd_Message.Show(string.Format(TFMgr.Get("{0}的的瓶颈即将松动，暂时不宜外出历练。"), npc.GetName()), MessageShowType.Appear, null, true, (isstay) ? (TFMgr.Get("驻扎")) : (TFMgr.Get("历练")));
                    }
                    else if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_CANTEXPLORESTAY))
                    {
                        Wnd_Message.Show(string.Format(TFMgr.Get("{0}正在静修中，不能外出历练。"), npc.GetName()), MessageShowType.Appear, null, true, (isstay) ? (TFMgr.Get("驻扎")) : (TFMgr.Get("历练")));
                    }
                    else
                    {
                        // Travel time is (GetCoat * 2 + 120) / 600, so a cost of 840 gives exactly
                        // 3 and is sent at once, while 900 gives 3.2 and asks for confirmation.
                        // The command is added only if the dialog returns "1".
                        var time = (PlacesMgr.Instance.GetCoat(npc, name) * 2 + 120) / 600;
                        if (time > 3)
                        {
                            Wnd_Message.Show(string.Format(TFMgr.Get("此去路途遥远({2:F2}天)，确定要派遣{0}前往{1}吗？"), npc.GetName(), def.DisplayName, time),
                              MessageShowType.Choose, r =>
                              {
                                    if (r == "1")
                                        npc.AddCommand("GoMapExplore", name, isstay);
                              }, true);
                        }
                        else
                        {
                            npc.AddCommand("GoMapExplore", name, isstay);
                        }
                    }
                }
            }
        }, g_emNpcRank.Disciple, 1, 10, null, npc => npc.CheckCommandSingle("GoMapExplore") == null, string.Format(TFMgr.Get("前往{0}"), def.DisplayName), npc =>
        {
            if (!isstay)
            {
                // This uses the same formula as the dispatch check, so the time shown while
                // selecting matches the one that later triggers confirmation.
                var time = (PlacesMgr.Instance.GetCoat(npc, name) * 2 + 120) / 600;
                string ret = string.Format(TFMgr.Get("耗时：{0:N2}天\n"), time);
                if (time > 3)
                    ret += TFMgr.Get("[color=#B65704]耗时较长[/color]\n");
                return ret;
            }
            return null;
        }
        );

        return;
    }

    /// <summary>
    /// A null data just hides the NPC panel. Otherwise the place panel is hidden and the panel
    /// shows the NPC's stage and remaining time t.
    /// </summary>
    private void ShowNpcInfo(MapExploreData data, bool updatepos = true)
    {
        if (data == null)
        {
            UIInfo.m_npc.visible = false;
            return;
        }
        ShowPlaceInfo(null);
        UIInfo.m_npc.visible = true;
        var npc = ThingMgr.Instance.FindThingByID(data.NpcID) as Npc;
        UIInfo.m_npcname.text = npc.GetName();
        float t = 0;
        switch (data.Stage)
        {
            case 0:
                var def = PlacesMgr.Instance.GetPlaceDef(data.Place);
                UIInfo.m_doing.text =  TFMgr.Get("前往")+ def.DisplayName;
                UIInfo.m_callbacknpc.enabled = true;
                // Remaining outbound time, plus 120, plus the return leg: NeedTime 100 and StageP
                // 40 give 60 + 120 + 100 = 280.
                t = data.NeedTime * 2 - data.StageP + 120;
                break;
            case 1:
                UIInfo.m_doing.text = data.IsStay ? TFMgr.Get("驻扎中") : TFMgr.Get("历练中");
                UIInfo.m_callbacknpc.enabled = true;
                // Stays pass StageP itself along with IsStay; exploration counts down the 120 on
                // site plus the return NeedTime.
                t = data.IsStay ? data.StageP : (120 - data.StageP + data.NeedTime);
                break;
            case 2:
                UIInfo.m_doing.text = TFMgr.Get("返回中");
                // Recall is disabled once the NPC is already heading back.
                UIInfo.m_callbacknpc.enabled = false;
                t = data.NeedTime - data.StageP ;
                break;
        }
        UIInfo.m_dotime.text = GameDefine.Time2String(t, data.IsStay);
        UIInfo.m_callbacknpc.data = data;
        //npc外出UI位置
        if (updatepos)
        {
            // The position is recomputed only when updatepos is true; the recall refresh keeps the
            // panel where it is.
            var pos = GRoot.inst.GetPoupPosition(UIInfo.m_n48);
            UIInfo.m_npc.xy = pos;
        }
    }

    protected override void OnShown(params object[] objs)
    {
    }
}
