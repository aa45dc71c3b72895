using UnityEngine;
using System;
using System.Collections.Generic;
using ObnoVo;

namespace ObnoVo
{
    //法术用logicmode

    public class UILogicMode_MagicCommand : UILogicMode_SelectThingsBase
    {
        //施法指令一直在这里处理。

        string magicname;
        /// <summary>
        /// Spell definition looked up from the name on entry; every target rule and the select mode
        /// are read from it.
        /// </summary>
        private MagicDef magic;

        /// <summary>
        /// Shared instance used only for target tests: CheckThing sets "bind" and "magic" on it
        /// just before TargetCheck and clears both right after. DidApply creates its own instance
        /// instead of using this one.
        /// </summary>
        MagicBase MagicClass;

        /// <summary>
        /// The caster, taken from objs[1]; it is the start of the aiming line and the owner of the
        /// queued command or new magic instance.
        /// </summary>
        Thing bind;

        /// <summary>
        /// Marker built lazily from the "SelectObj" resource on the first step and then reused;
        /// leaving the mode only hides it.
        /// </summary>
        GameObject SelectObj;

        public UILogicMode_MagicCommand()
        {
            Mode = g_emUILogicMode.MagicCommand;
        }

        /// <summary>
        /// objs must hold the spell name string at index 0 and the caster Thing at index 1; the
        /// casts throw on other types and indexing throws if fewer are passed. The base runs before
        /// any field below is set.
        /// </summary>
        public override void OnModeEnter(params object[] objs)
        {
            
            base.OnModeEnter(objs);

            magicname = (string)objs[0];
            bind = (Thing)objs[1];

            magic = PracticeMgr.Instance.GetMagicDef(magicname);

            // Point-targeted spells pick grid cells, not things, so SelectThing false sends clicks
            // straight to DoCheckThing(key, null).
            SelectThing = !magic.CheckTarget(g_emMagicTarget.Point);

            //点选方式直接是可以求具体的目标。如果是区域点选，就是求区域里符合要求的所有点、物体等。编辑器里要注意设置。
            SelectMode = magic.SelectMode;

            //是否需要处理战争迷雾，如果区域里有点符合要求就可以选中。
            CheckFog = magic.CheckTarget(g_emMagicTarget.InLight);

            //专属器  一个法术对应的类型
            MagicClass = PracticeMgr.Instance.GetMagicClass(magicname);

            // Each clicked or dragged key is checked with CurMap.CheckKeyVaild before any target test
            // runs.
            CheckMapVaild = true;

            //最大数量，在drag里超出最大数量就不进入选中集合了。
            MaxArea = magic.MaxArea;

            // The game stays paused while a target is picked; OnModeLeave resumes it with Play(0f,
            // true).
            MainManager.Instance.Pause(true);

            Wnd_GameMain.Instance.BeginHeadMsg(magic.TargetDesc);
        }

        //在层顶端设置指示文本。黑色指示文本太难看了。所以改色。
        private void SetHeadMsg(string msg, bool error = true)
        {
            // With the default error=true a non-empty message is wrapped in a red font tag; null
            // or empty text passes through unchanged, which clears the prompt.
            if (error && !string.IsNullOrEmpty(msg))
                msg = "<font color=#FF0000>" + msg + "</font>";
            Wnd_GameMain.Instance.ChangeHeadMsg(msg);
        }

        //点击。
        public override void OnClickMap(Vector3 v, int key, int bnt)
        {
            // Only a plain left click (bnt 0) outside a drag counts here; drags finish in
            // OnDragEnd.
            if (IsDraging || bnt != 0)
                return;

            if (CheckMapVaild && !CurMap.CheckKeyVaild(key))
                return;

            bool applied = false;

            if (SelectThing)
            {
                // GetThingType returns the first matching target flag in the order Npc, Building,
                // Item, Plant, else None.
                g_emThingType type = GetThingType();

                if (type == g_emThingType.None)
                {
                    if (DoCheckThing(key, null))
                    {
                        applied = true;
                        Apply2Thing(key, null);
                    }
                }
                else if (type == g_emThingType.Npc)
                {
                    // NPCs are found by a physics overlap at the world point with layer mask 1024,
                    // not by grid key.
                    Collider2D hit = Physics2D.OverlapPoint(v, 1024);
                    if (hit != null)
                    {
                        //对于npc，得用触发器上的碰撞器。
                        Npc t = hit.GetComponentInParent<NpcView>().npc;
                        // Unselectable NPCs (SelectAble 0 or FLAG_CANTSELECT) are ignored; the
                        // click does nothing and the mode stays active.
                        if (t != null && t.def.SelectAble > 0 && !t.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_CANTSELECT))
                            if (DoCheckThing(key, t))
                            {
                                applied = true;
                                Apply2Thing(key, t);
                            }
                    }
                }
                else
                {
                    // Other thing types are looked up on the clicked grid key; a missing or
                    // invalid thing makes the click do nothing.
                    Thing t = CurMap.Things.GetThingAtGrid(key, GetThingType());
                    if (t != null && t.IsValid)
                        if (DoCheckThing(key, t))
                        {
                            applied = true;
                            Apply2Thing(key, t);
                        }
                }
            }
            else
            {
                if (DoCheckThing(key, null))
                {
                    applied = true;
                    Apply2Thing(key, null);
                }
            }
        }

        /// <summary>
        /// Runs each frame with the hovered key to give aiming feedback only; nothing is applied
        /// here.
        /// </summary>
        public override void OnModeStep(int key, float dt)
        {
            Thing t = bind;
            Npc npc = t as Npc;
            //设置光线开始点
            MapRender.Instance.LineView.SetLineBegin(999, t);

            //点击下段显示框选框
            if (SelectObj == null)
            {
                UnityEngine.Object obj = Resources.Load("SelectObj");
                SelectObj = UnityEngine.Object.Instantiate(obj) as GameObject;
            }
            // Hidden every frame and shown again only when a visible target is found below.
            SelectObj.SetActive(false);
            bool check = false;

            g_emThingType type = GetThingType();
            // With CheckFog set, a key in the dark is never tested, so thing stays null and check
            // stays false.
            Thing thing = null;

            SetHeadMsg(null);
            //可以选迷雾
            if (!CheckFog || !World.Instance.map.IsInDark(key, true))
            {
                if (type == g_emThingType.Npc)
                {
                    Collider2D hit = Physics2D.OverlapPoint(UI_WorldLayer.Instance.MousePostion, 1024);
                    if (hit != null)
                    {
                        Npc n = hit.GetComponentInParent<NpcView>().npc;
                        if (n != null && n.def.SelectAble > 0)
                        {
                            thing = n;
                            check = CheckThing(key, thing);
                        }
                    }
                }
                else if (GridMgr.Inst.KeyVaild(key))
                {
                    thing = World.Instance.map.Things.GetThingAtGrid(key, type);
                    check = CheckThing(key, thing);
                }
            }

            // For Item and Npc spells the line still goes to a hovered visible thing even when its
            // check failed, so the player sees which one is rejected in red.
            if (check || type == g_emThingType.Item || type == g_emThingType.Npc)
            {
                if (thing != null && !thing.IsHide)
                {
                    MapRender.Instance.LineView.LinkTarget(thing, 999);
                    SelectObj.transform.position = thing.Pos;
                    SelectObj.SetActive(true);
                }
                else
                {
                    // With no visible thing the line follows the mouse; for any thing-targeted
                    // spell that forces red, while point spells (type None) keep the cell's own
                    // check result.
                    MapRender.Instance.LineView.LinkTarget(UI_WorldLayer.Instance.MousePostion, 999);
                    if (type != g_emThingType.None)
                        check = false;
                }
            }
            else
            {
                MapRender.Instance.LineView.LinkTarget(UI_WorldLayer.Instance.MousePostion, 999);
                if (type != g_emThingType.None)
                    check = false;
            }

            // Line id 999 is the same id used by SetLineBegin, LinkTarget and the SetLine reset on
            // leave.
            MapRender.Instance.LineView.SetColor(!check ? Color.red : Color.green, 999);

            // error is !check, so the prompt turns red exactly when the line is red.
            SetHeadMsg(magic.TargetDesc, !check);
        }

        public override void OnModeLeave()
        {
            Wnd_GameMain.Instance.EndHeadMsg();
            MapRender.Instance.LineView.SetLine(999);
            if (SelectObj != null)
            {
                SelectObj.SetActive(false);
            }
            MainManager.Instance.Play(0f, true);

            base.OnModeLeave();
        }

        /// <summary>
        /// Only Click-or-lower select modes act here; area modes apply in OnDragEnd. A thing target
        /// is sent as a one-element ID list with isthing true, otherwise the grid key with isthing
        /// false.
        /// </summary>
        protected override void Apply2Thing(int key, Thing t)
        {
            if (magic.SelectMode <= g_emMagicSelectMode.Click)
            {
                List<int> thinglist;
                if (t != null)
                {
                    thinglist = new List<int>();
                    thinglist.Add(t.ID);
                    DidApply(thinglist, true);
                }
                else
                {
                    thinglist = new List<int>();
                    thinglist.Add(key);
                    DidApply(thinglist, false);
                }
                // Always reports success, so the mode switches back to Select after one cast.
                OnApplyFinish(true);
            }
        }

        /// <summary>
        /// A false result, such as a drag with no valid cell, keeps this mode active so the player
        /// can aim again.
        /// </summary>
        protected override void OnApplyFinish(bool did)
        {
            if (did)
            {
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select, null, false);
            }
        }

        //框选结束。
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {
            if (Wnd_TipMouse.Instance != null)
                Wnd_TipMouse.Instance.Hide();

            // Clears the camera's drag rectangle for left-button drags.
            if (bnt == 0)
                MapCamera.Instance.DrawRectBegin = null;

            if (IsDraging)
            {
                // Click-mode spells ignore drags; only area select modes collect cells here.
                if (SelectMode > g_emMagicSelectMode.Click)
                {

                    //清除框选起点贴图
                    RenderPool.Instance.RemoveALLUIIcon();

                    IsDraging = false;
                    MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);

                    //还是格子中心对格子中心。这里格子中心就在1/2处。所以弄个+0.5。
                    Vector3 op = pos + (Vector3.right + Vector3.up) * 0.5f;
                    int k1 = beginkey;
                    int[] p = GridMgr.Inst.Key2P(k1);

                    int k2 = GridMgr.Inst.Postion2Key(op, true);
                    int[] p1 = GridMgr.Inst.Key2P(k2);

                    // LastGrid, from the base class, holds the cells covered by the drag, and each
                    // one is tested in turn.
                    List<int> grids = this.LastGrid;
                    List<int> targetlist = new List<int>();
                    List<int> thingslist = new List<int>();

                    //只要有一个选中就视为合法。
                    bool applied = false;
                    for (int i = 0; i < grids.Count; i++)
                    {
                        int k = grids[i];

                        // Cells failing the map key check are skipped and do not stop the loop.
                        if (CheckMapVaild && !CurMap.CheckKeyVaild(k))
                            continue;

                        if (SelectThing)
                        {
                            g_emThingType type = GetThingType();
                            if (type == g_emThingType.None)
                            {
                                if (DoCheckThing(k, null))
                                {
                                    applied = true;
                                    targetlist.Add(k);
                                }
                            }
                            else
                            {
                                Thing t = CurMap.Things.GetThingAtGrid(k, GetThingType());
                                if (t != null && t.IsValid)
                                    if (DoCheckThing(k, t))
                                    {
                                        applied = true;
                                        targetlist.Add(k);
                                        thingslist.Add(t.ID);
                                    }
                            }
                        }
                        else
                        {
                            if (DoCheckThing(k, null))
                            {
                                applied = true;
                                targetlist.Add(k);
                            }
                        }

                    }
                    // Thing IDs win over cell keys: if any thing matched, only its ID list is
                    // sent. Example: three cells pass, one holding a valid building, giving
                    // DidApply([building ID], true). Keys are sent only when no thing matched but
                    // some cell passed.
                    if (thingslist.Count > 0)
                        DidApply(thingslist, true);
                    else if (applied)
                        DidApply(targetlist, false);
                    // applied false leaves the mode active for another drag.
                    OnApplyFinish(applied);
                }
            }
        }
        /// <summary>
        /// An Npc caster queues a "MagicNormal" command carrying the targets, the isthing flag and
        /// the spell name, with WorkParam3 also set to the name. Any other caster runs a new magic
        /// instance immediately, in the order Set bind, MagicEnter, MagicLeave(true), Destory.
        /// </summary>
        private void DidApply(List<int> keys,bool isthing)
        {
            //判断是不是npc  不是npc用法系统直接
            if (bind.ThingType == g_emThingType.Npc)
                bind.AddCommand("MagicNormal", keys, isthing, magicname).WorkParam3 = magicname;
            else
            {
                MagicBase magic = PracticeMgr.Instance.NewMagicClass(magicname);
                magic.Set("bind", bind);
                magic.MagicEnter(keys, isthing);
                magic.MagicLeave(true);
                magic.Destory();
                magic = null;
            }
        }

        /// <summary>
        /// Tests run in order and the first failing rule returns false; only if all pass is the
        /// spell's own TargetCheck asked. Example: a Walkable plus NoBuilding spell over a walkable
        /// cell holding a building fails at NoBuilding.
        /// </summary>
        protected override bool CheckThing(int key, Thing t)
        {
            Map m = World.Instance.map;

            if (t != null)
            {
                // A hidden or unselectable thing fails before any spell rule is checked.
                if (t.IsHide || t.def.SelectAble == 0)
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.Walkable))
            {
                if (!m.CheckGridWalkAble(key, false))
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.PlayerThing))
            {
                // PlayerThing rejects only non-player things; a null thing passes this rule.
                if (t != null && !t.IsPlayerThing)
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.NoBuilding))
            {
                if (m.Things.GetThingAtGrid(key, g_emThingType.Building) != null)
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.NoItem))
            {
                if (m.Things.GetThingAtGrid(key, g_emThingType.Item) != null)
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.NoPlant))
            {
                if (m.Things.GetThingAtGrid(key, g_emThingType.Plant) != null)
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.Npc))
            {
                Npc n = t as Npc;
                if (n.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGIC))//npc标志是给法术用
                {
                    return false;
                }
                if (n.HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))
                {
                    return false;
                }
                if (n.HasSpecialFlag(g_emNpcSpecailFlag.MapExploring))
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.Item))
            {
                ItemThing n = t as ItemThing;
                // The target must be an ItemThing; a FreeCount of 0 still passes and only negative
                // values are rejected.
                if (n == null || n.FreeCount < 0)
                {
                    return false;
                }
            }
            if (magic.CheckTarget(g_emMagicTarget.Building))
            {
                BuildingThing n = t as BuildingThing;
                // Buildings in Marking state or any lower state are rejected.
                if (n == null || n.BuildingState <= g_emBuildingState.Marking)			//开始施工状态以上全部允许施法
                {
                    return false;
                }

            }

            if (magic.CheckTarget(g_emMagicTarget.PathFind))
            {

                // A CheckPath result of 0 or less rejects the key, as the caster cannot path to
                // that position.
                if (m.CheckPath(bind, key, g_emPathEndMode.OnPos, false, true) <= 0)
                {
                    return false;
                }
            }

            // bind and magic are set only for this call and set back to null afterwards, so the
            // shared instance keeps no references between checks.
            MagicClass.Set("bind", bind);
            MagicClass.Set("magic", magic);
            bool r = MagicClass.TargetCheck(key, t);
            MagicClass.Set("bind", null);
            MagicClass.Set("magic", null);
            return r;
        }
        /// <summary>
        /// The order decides the type when a spell has several flags: Npc beats Building, which
        /// beats Item, which beats Plant.
        /// </summary>
        protected override g_emThingType GetThingType()
        {
            if (magic.CheckTarget(g_emMagicTarget.Npc))
                return g_emThingType.Npc;
            if (magic.CheckTarget(g_emMagicTarget.Building))
                return g_emThingType.Building;
            if (magic.CheckTarget(g_emMagicTarget.Item))
                return g_emThingType.Item;
            if (magic.CheckTarget(g_emMagicTarget.Plant))
                return g_emThingType.Plant;

            return g_emThingType.None;
        }
    }

}
