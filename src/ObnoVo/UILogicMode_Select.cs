/*
 * Handles normal map selection: a left click picks one target, a left drag picks many controllable
 * player NPCs, and LeftControl adds NPCs to or removes them from a group. Repeated clicks on the
 * same grid key cycle through what lies there in g_emSelectThingSort order, starting after the
 * sort shown last, while a new key restarts the cycle at Npc. Selection lives in SelectThings,
 * whose first entry is CurSelectThing, together with CurSelectType, CurSelectArea and
 * CurSelectKey; ClearSelect resets all but the key. Through the static Instance other code can
 * call SelectThing, SelectNpcs, SelectNpc and CancelSelect, and results are shown through
 * Wnd_GameMain, with a SelectNpc event when a click or SelectThing picks an NPC.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ObnoVo;

namespace ObnoVo
{
    //框选

    public class UILogicMode_Select : UILogicModeBase
    {
        /// <summary>
        /// -1 makes OnClickMap ignore clicks; any other nonzero value lets a click keep only the
        /// thing with that ID, and drops an area result; 0 allows any target.
        /// </summary>
        public int JustThing;

        //寄存开始位置 框选用 结合拖动放到下个临时的ui界面显示
        private Vector3 dragbegin;
        private bool isdraging;
        /// <summary>
        /// World position stored at drag begin and used as one corner of the drag's overlap
        /// rectangle.
        /// </summary>
        Vector2 beginpos;
        int beginkey;

        /// <summary>
        /// Sort the next click on the same key starts from; updated at the end of SelectObj.
        /// </summary>
        g_emSelectThingSort LastSort = g_emSelectThingSort.Npc;

        public List<Thing> SelectThings = new List<Thing>();

        //目标集
        public g_emSelectThingSort CurSelectType
        {
            get; private set;
        }

        /// <summary>
        /// The first entry of SelectThings, or null when the list is empty.
        /// </summary>
        public Thing CurSelectThing
        {
            get
            {
                if (SelectThings.Count > 0)
                    return SelectThings[0];
                return null;
            }
        }

        public AreaBase CurSelectArea
        {
            get; private set;
        }

        /// <summary>
        /// Key of the last click; a different key resets the cycle to Npc.
        /// </summary>
        public int CurSelectKey
        {
            get; private set;
        }
        //----------

        public static UILogicMode_Select Instance
        {
            get; private set;
        }

        /// <summary>
        /// Each new instance replaces the static Instance; OnDestroy sets it back to null.
        /// </summary>
        public UILogicMode_Select()
        {
            Mode = g_emUILogicMode.Select;

            Instance = this;
        }

        public override void OnModeEnter(params object[] objs)
        {
        }


        public override void OnDestroy()
        {
            Instance = null;
        }

        //判断npc是不是玩家npc  可选 
        bool CheckSelectPlayerNpc(Npc npc)
        {
            // Null fails; only player NPCs that are not puppets, corpses or zombies count as
            // controllable.
            if (npc == null)
                return false;

            if (npc.IsPlayerThing)
            {
                if (!npc.IsPuppet &&
                    !npc.IsCorpse &&
                    !npc.IsZombie)
                    return true;
            }

            return false;
        }

        void SelectPlayerNpc(Npc npc)
        {

        }

        /// <summary>
        /// Returns false only when a LeftControl group edit already updated the selection and
        /// window, telling the caller to stop; otherwise it returns true even when nothing was
        /// found and CurSelectType is None. The old selection is copied to addKeepSel before
        /// ClearSelect so a Ctrl click can rebuild the group.
        /// </summary>
        bool SelectObj(Vector3 pos, int k)
        {
            bool vaildgrid = GridMgr.Inst.KeyVaild(k);

            bool skItemKey = false;
            // ctInDark is fog at the clicked key; skItemKey is fog at the grid above, checked only
            // when that key is valid.
            bool ctInDark = World.Instance.map.IsInDark(k, true);
            int upgrid = GridMgr.Inst.GetGrid(k, g_emGridDir.Up, false);
            if (GridMgr.Inst.KeyVaild(upgrid))
            {
                skItemKey = MapRender.Instance.Fog.IsInDrak(upgrid);
            }

            List<Thing> addKeepSel = new List<Thing>();
            addKeepSel.AddRange(SelectThings);
            ClearSelect();

            // When the click point and the grid above are both fogged, an attacking NPC
            // (FightBody.IsAttacker) under the cursor is selected at once, skipping the cycle and
            // leaving LastSort unchanged.
            if (MapRender.Instance.Fog.IsInDrak(pos))
            {
                if (skItemKey)
                {
                    Collider2D hit = Physics2D.OverlapPoint(pos, 1024);
                    if (hit != null)
                    {
                        //对于npc，得用触发器上的碰撞器。
                        Npc n = hit.GetComponentInParent<NpcView>().npc;
                        if (n != null && n.FightBody.IsAttacker && n.def.SelectAble > 0 && !n.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_CANTSELECT))
                        {
                            SelectThings.Add(n);

                            CurSelectType = g_emSelectThingSort.Npc;
                            return true;
                        }
                    }
                }
            }

            //如果是点选有新的目标了，那么要重设轮选
            if (k != CurSelectKey)
                LastSort = g_emSelectThingSort.Npc;


            Map m = WorldMgr.Instance.curWorld.map;

            CurSelectKey = k;
            g_emSelectThingSort r = g_emSelectThingSort.None;

            //轮循，顺序：npc，物品，建筑，植物，格子
            for (int i = 0; i < (int)g_emSelectThingSort.Max; i++)
            {
                // An offset past the last sort wraps by subtracting Max and adding Npc, so sorts
                // before LastSort are tried after those at or after it.
                int t = (int)LastSort + i;
                if (t >= (int)g_emSelectThingSort.Max)
                {
                    t = t - (int)g_emSelectThingSort.Max + (int)g_emSelectThingSort.Npc;
                }

                g_emSelectThingSort tp = (g_emSelectThingSort)t;

                // Each case either continues to the next sort when nothing fits, or breaks from
                // the switch, after which the break below ends the loop at the first hit.
                switch (tp)
                {
                    case g_emSelectThingSort.Npc:
                        {
                            Collider2D hit = Physics2D.OverlapPoint(pos, 1024);
                            if (hit != null)
                            {
                                //对于npc，得用触发器上的碰撞器。
                                Npc n = hit.GetComponentInParent<NpcView>().npc;

                                //不可选中，还有刻意让npc不被右击选中的标示。
                                if (n == null || n.def.SelectAble == 0 || n.IsHide || n.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_CANTSELECT))
                                    continue;

                                //处理ctrl 加选中多个npc
                                if (Input.GetKey(KeyCode.LeftControl))
                                {
                                    // A Ctrl click only edits the group when both the previous
                                    // first selection and the clicked NPC are controllable player
                                    // NPCs; otherwise it falls through to a normal single
                                    // selection.
                                    if (addKeepSel.Count > 0)
                                    {
                                        if (CheckSelectPlayerNpc(addKeepSel[0] as Npc) && CheckSelectPlayerNpc(n))
                                        {
                                            SelectThings.AddRange(addKeepSel);

                                            if (!SelectThings.Contains(n))
                                                SelectThings.Add(n);
                                            else
                                            {
                                                // Clicking an NPC already in the group deselects and
                                                // removes it instead of adding it twice.
                                                n.Selected(false);
                                                SelectThings.Remove(n);
                                            }
                                            foreach (var sel in SelectThings)
                                            {
                                                if (sel != null)
                                                {
                                                    sel.Selected(true);
                                                }
                                            }
                                            Wnd_GameMain.Instance.ShowThings(SelectThings);
                                            return false;
                                        }
                                    }
                                }

                                SelectThings.Add(n);
                            }
                            else
                                continue;

                            r = g_emSelectThingSort.Npc;
                            CurSelectType = g_emSelectThingSort.Npc;
                        }
                        break;
                    case g_emSelectThingSort.Item:
                        {
                            if (!vaildgrid || ctInDark)
                                continue;

                            // GetThingAtGrid may return null; it is added anyway and the list is
                            // cleared if CurSelectThing turns out null, unselectable or hidden.
                            SelectThings.Add(m.Things.GetThingAtGrid(k, g_emThingType.Item));

                            if (CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || CurSelectThing.IsHide)
                            {
                                SelectThings.Clear();
                                continue;
                            }

                            r = g_emSelectThingSort.Item;
                            CurSelectType = g_emSelectThingSort.Item;
                        }
                        break;
                    case g_emSelectThingSort.Building:
                        {
                            if (!vaildgrid || ctInDark)
                                continue;

                            SelectThings.Add(m.Things.GetThingAtGrid(k, g_emThingType.Building));
                            if (CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || CurSelectThing.IsHide)
                            {
                                SelectThings.Clear();
                                continue;
                            }

                            r = g_emSelectThingSort.Building;
                            CurSelectType = g_emSelectThingSort.Building;
                        }
                        break;
                    case g_emSelectThingSort.Plant:
                        {
                            if (!vaildgrid || ctInDark)
                                continue;


                            SelectThings.Add(m.Things.GetThingAtGrid(k, g_emThingType.Plant));
                            // Plants are also rejected when dead; the cast expects the Plant query
                            // to return a PlantThing.
                            if (CurSelectThing == null || CurSelectThing.def.SelectAble == 0 || (CurSelectThing as PlantThing).PlantState == g_emPlantState.Dead || CurSelectThing.IsHide)
                            {
                                SelectThings.Clear();
                                continue;
                            }

                            r = g_emSelectThingSort.Plant;
                            CurSelectType = g_emSelectThingSort.Plant;
                        }
                        break;
                    case g_emSelectThingSort.PlantSpace:
                        {
                            if (!vaildgrid)
                                continue;


                            // A "Plant" area is tried first, then "DisciplePlant".
                            CurSelectArea = AreaMgr.Instance.CheckArea(k, "Plant");
                            if (CurSelectArea == null)
                                CurSelectArea = AreaMgr.Instance.CheckArea(k, "DisciplePlant");

                            if (CurSelectArea == null)
                                continue;

                            CurSelectType = g_emSelectThingSort.PlantSpace;
                            r = CurSelectType;
                        }
                        break;

                    case g_emSelectThingSort.RoomSpace:
                        {
                            if (!vaildgrid)
                                continue;


                            CurSelectArea = AreaMgr.Instance.CheckArea(k, "Room");

                            if (CurSelectArea == null)
                                continue;

                            CurSelectType = g_emSelectThingSort.RoomSpace;
                            r = CurSelectType;
                        }
                        break;

                    case g_emSelectThingSort.TangSpace:
                        {
                            if (!vaildgrid)
                                continue;
                            CurSelectArea = AreaMgr.Instance.CheckArea(k, "Tang");
                            if (CurSelectArea == null)
                                continue;
                            CurSelectType = g_emSelectThingSort.TangSpace;
                            r = CurSelectType;
                        }
                        break;

                    case g_emSelectThingSort.StorageSpace:
                        {
                            if (!vaildgrid)
                                continue;

                            CurSelectArea = AreaMgr.Instance.CheckArea(k, "Storage");

                            if (CurSelectArea == null)
                                continue;

                            CurSelectType = g_emSelectThingSort.StorageSpace;
                            r = CurSelectType;
                        }
                        break;

                    case g_emSelectThingSort.VBuilding:
                        {
                            if (!vaildgrid)
                                continue;

                            // Only the first virtual building with SelectAble above 0 is taken.
                            // CurSelectType becomes Building, but r records VBuilding so the next
                            // click on this key continues the cycle after VBuilding.
                            List<BuildingThing> building = m.Things.GetVirtualBuildings(k);
                            bool found = false;
                            if (building != null)
                            {
                                if (building.Count > 0)
                                {
                                    foreach (BuildingThing one in building)
                                    {
                                        if (one.def.SelectAble > 0)
                                        {
                                            SelectThings.Add(one);

                                            CurSelectType = g_emSelectThingSort.Building;
                                            r = g_emSelectThingSort.VBuilding;
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!found)
                                continue;
                        }
                        break;

                    default:
                        continue;
                }
                break;
            }

            //如果列出轮选的余项< max 那么下次就列出这些。以后都列出npc->物品->建筑->植物。
            //这么写有个好处，就是随着新增目标方便。否则得遍历增加。现在比较像一个迭代过程。用数组就是遍历了，麻烦。
            LastSort = r + 1;
            // The next click on the same key starts after the sort just shown, wrapping back to
            // Npc past the last one.
            if (LastSort >= g_emSelectThingSort.Max)
            {
                LastSort = g_emSelectThingSort.Npc;
            }

            // A JustThing filter turns any other thing or any area into no result, which the block
            // below then clears.
            if (JustThing != 0)
            {
                if ((CurSelectThing != null && CurSelectThing.ID != JustThing) || CurSelectArea != null)
                {
                    r = g_emSelectThingSort.None;
                }
            }

            // No result leaves nothing selected, but CurSelectKey keeps the clicked key.
            if (r == g_emSelectThingSort.None)
            {
                CurSelectArea = null;
                SelectThings.Clear();
                CurSelectType = g_emSelectThingSort.None;
            }
            return true;
        }


        /// <summary>
        /// Each entry is cast to Npc in the foreach, so the list must hold only NPCs. The old
        /// selection is cleared only when the first player NPC is found; with none, it is left as
        /// it was.
        /// </summary>
        public void SelectNpcs(List<Thing> npcs)
        {
            bool selectnpc = false;
            foreach (Npc n in npcs)
            {
                if (n.IsPlayerThing)
                {
                    if (!selectnpc)
                    {
                        ClearSelect();
                        selectnpc = true;
                    }
                    n.Selected(true);
                    SelectThings.Add(n);
                }
            }

            //npc优先
            if (selectnpc && SelectThings.Count > 0)
            {
                Wnd_GameMain.Instance.ShowThings(SelectThings);
            }
        }

        /// <summary>
        /// Acts only while LeftControl is held and both the given NPC and the current first
        /// selection are controllable player NPCs; it toggles the NPC's membership and returns
        /// true. Otherwise nothing changes and it returns false.
        /// </summary>
        public bool SelectNpc(Npc npc)
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                if (CheckSelectPlayerNpc(npc) && SelectThings.Count > 0 && CheckSelectPlayerNpc(SelectThings[0] as Npc))
                {
                    if (!SelectThings.Contains(npc))
                        SelectThings.Add(npc);
                    else
                    {
                        npc.Selected(false);
                        SelectThings.Remove(npc);
                    }
                    foreach (var t in SelectThings)
                    {
                        if (t != null)
                        {
                            // Each marker is turned off and on again so every group member is
                            // redrawn as selected.
                            t.Selected(false);
                            t.Selected(true);
                        }
                    }
                    Wnd_GameMain.Instance.ShowThings(SelectThings);
                    return true;
                }
            }
            return false;
        }

        //选中显示
        public void SelectThing(Thing t)
        {
            // Selects a given thing directly, without the click cycle or fog checks. Thing types
            // other than the four below leave CurSelectType at None from ClearSelect, though the
            // thing is still added and shown.
            ClearSelect();

            CurSelectKey = t.Key;

            switch (t.ThingType)
            {
                case g_emThingType.Building:
                    CurSelectType = g_emSelectThingSort.Building;
                    break;
                case g_emThingType.Item:
                    CurSelectType = g_emSelectThingSort.Item;
                    break;
                case g_emThingType.Npc:
                    CurSelectType = g_emSelectThingSort.Npc;
                    break;
                case g_emThingType.Plant:
                    CurSelectType = g_emSelectThingSort.Plant;
                    break;
            }

            if (CurSelectType == g_emSelectThingSort.Npc)
            {
                Npc n = t as Npc;
                SelectThings.Add(t);

                // The SelectNpc event fires only for NPCs, matching OnClickMap.
                EventMgr.Instance.EventTrigger(g_emEvent.SelectNpc, (Npc)CurSelectThing);
            }
            else
            {
                SelectThings.Add(t);
            }

            Wnd_GameMain.Instance.ShowThingInfo(t, null);
        }

        /// <summary>
        /// Unmarks each selected thing, resets list, area and type, unlocks the camera and clears
        /// the info panel and window selection. CurSelectKey and LastSort are kept, so the next
        /// click on the same key continues the cycle.
        /// </summary>
        public void ClearSelect()
        {
            foreach (var t in SelectThings)
            {
                if (t != null)
                {
                    t.Selected(false);
                }
            }

            SelectThings.Clear();
            CurSelectArea = null;
            CurSelectType = g_emSelectThingSort.None;
            if (MapCamera.Instance != null)
            {
                MapCamera.Instance.LockAtThing(null);
            }
            Wnd_GameMain.Instance.ShowThingInfo(null, null);
            Wnd_GameMain.Instance.CancelSelect();
        }

        //点击选中
        public override void OnClickMap(Vector3 v, int k, int bnt)
        {
            if (isdraging || bnt != 0)
                return;

            // -1 turns off click selection entirely.
            if (JustThing == -1)
                return;

            // False means a Ctrl group edit already handled the click.
            if (SelectObj(v, k) == false)
                return;

            // If nothing was found, the grid below is tried as well; that second SelectObj clears
            // again and makes the lower key CurSelectKey.
            if (CurSelectType == g_emSelectThingSort.None)
            {
                int down = GridMgr.Inst.GetGrid(k, g_emGridDir.Down, false);
                if (GridMgr.Inst.KeyVaild(down))
                {
                    if (SelectObj(v, down) == false)
                        return;
                }
            }


            if (CurSelectType == g_emSelectThingSort.Npc)
                EventMgr.Instance.EventTrigger(g_emEvent.SelectNpc, (Npc)CurSelectThing);

            Wnd_GameMain.Instance.ShowThingInfo(CurSelectThing, CurSelectArea);
        }

        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            // Left drags start the camera rectangle at the screen mouse position; OnDragEnd clears
            // it.
            if (bnt == 0)
                MapCamera.Instance.DrawRectBegin = Input.mousePosition;

            //界面显示寄存一下框选开始时候的位置。
            beginkey = key;
            beginpos = pos;

            base.OnDragBegin(pos, key, bnt);
        }

        public override void OnDraging(Vector3 pos, int key, int bnt)
        {
            base.OnDraging(pos, key, bnt);
        }

        //框选
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {

            MapCamera.Instance.DrawRectBegin = null;

            // In TeachMode a drag selects nothing; only the rectangle is cleared.
            if (!GameMain.Instance.TeachMode)
            {
                SelectNpcs(beginpos, pos);
            }

            base.OnDragEnd(pos, key, bnt);
        }

        //拖动可以框选复数npc，和点击只能选1个互相补足
        void SelectNpcs(Vector2 pos1, Vector2 pos2)
        {
            // Uses the world corners from drag begin and drag end with the same mask 1024 used by
            // clicks.
            bool selectnpc = false;
            //射线的话长宽还是得靠运算。最后发现还是直接用collider的矩形检测了。
            Collider2D[] hit = Physics2D.OverlapAreaAll(pos1, pos2, 1024);
            if (hit != null)
            {
                foreach (Collider2D one in hit)
                {
                    //这种，如果某触发器相交但并未包含，也会被选中。到时有需求再做精细处理
                    Npc n = one.GetComponentInParent<NpcView>().npc;

                    //只能选可控制的玩家基地里的npc
                    if (n != null && n.IsPlayerThing && !n.IsPuppet && !n.IsCorpse && !n.IsZombie)
                    {
                        // The old selection is cleared once, on the first qualifying NPC; if none
                        // is found the previous selection stays.
                        if (!selectnpc)
                        {
                            ClearSelect();
                            selectnpc = true;
                        }
                        n.Selected(true);
                        SelectThings.Add(n);
                    }
                }
            }

            //npc优先
            if (selectnpc && SelectThings.Count > 0)
            {
                Wnd_GameMain.Instance.ShowThings(SelectThings);
            }
        }

        /// <summary>
        /// Removes and deselects one thing, then refreshes the window. A single remaining entry
        /// sets CurSelectType to Npc, and an empty list shows nothing.
        /// </summary>
        public void CancelSelect(Thing t)
        {
            if (SelectThings != null)
            {
                t.Selected(false);
                SelectThings.Remove(t);
            }
            if (SelectThings.Count > 0)
            {
                if (SelectThings.Count == 1)
                {
                    CurSelectType = g_emSelectThingSort.Npc;
                }

                Wnd_GameMain.Instance.ShowThings(SelectThings);
            }
            else
                Wnd_GameMain.Instance.ShowThings(null);
        }
    }
}
