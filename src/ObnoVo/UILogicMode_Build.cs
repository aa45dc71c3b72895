/*
 * Runs the building placement mode. On entry it resolves the building def and material: it reuses
 * the last plain build when given no arguments, or carries a building being moved. It then builds
 * the collider footprint and a sprite preview. Each step re-checks the hovered cell, draws either
 * a tile preview or the sprite plus per-cell footprint markers, and updates the head message with
 * fengshui or an error. A left click schedules a delayed single placement. In Line and Rect modes,
 * a drag previews a range and places a building on every valid cell when released. The isdraging
 * flag is shared by the click, the coroutine and the drag handlers, so a drag cancels a pending
 * click.
 */
using System.Collections.Generic;
using UnityEngine;

using defConst = ObnoVo.GameDefine.GameConst;
using ObnoVo.Fight;



namespace ObnoVo
{
    public class UILogicMode_Build : UILogicModeBase
    {
        /// <summary>
        /// Facing used for the footprint and for placement. It is reset to Down on entry, and
        /// Apply2Thing may rotate it when the same floor is placed again.
        /// </summary>
        private g_emThingDir dir = g_emThingDir.Down;
        private string buildname;
        /// <summary>
        /// Set only when a drag starts in a non-Single mode. While it is set, clicks and pending
        /// delayed clicks do nothing.
        /// </summary>
        private bool isdraging = false;
        /// <summary>
        /// Cell where the current drag began; it is one corner of the line or rectangle.
        /// </summary>
        private int beginkey;
        private Map map;
        /// <summary>
        /// def is the building to place and StuffDef its material. StuffDef can be null when the
        /// remembered LastStuff is null.
        /// </summary>
        private ThingDef def, StuffDef;
        /// <summary>
        /// Footprint offsets relative to the anchor cell, rebuilt by ChangeDir from the def
        /// collider and dir.
        /// </summary>
        private CollierData coldata;
        private g_emSelectMode buildmode;
        /// <summary>
        /// Remembered only for fresh builds, so re-entering with no arguments repeats the last
        /// build.
        /// </summary>
        public string LastBuildName;
        private ThingDef LastStuff = null;
        /// <summary>
        /// Last hovered cell. OnModeStep skips work while it is unchanged, and setting it to 0
        /// forces a redraw.
        /// </summary>
        private int lastkey;
        /// <summary>
        /// Created once on the first textured def and then reused; it is hidden for defs without a
        /// texture.
        /// </summary>
        private BuildingView preView;
        /// <summary>
        /// Set when the mode is entered to relocate an existing building. A placement then hands
        /// the new building to it and leaves the mode.
        /// </summary>
        private BuildingThing MoveBuilding;
        private ItemThing MoveBuildingItem;
        private int DragingLast;
        public UILogicMode_Build()
        {
            Mode = g_emUILogicMode.Build;
        }

        public override void OnModeEnter(params object[] objs)
        {
            dir = g_emThingDir.Down;
            // With no arguments there is nothing new to build. If no previous build exists, the
            // mode switches to Select and returns before map and def are set.
            if (objs.Length == 0)
            {
                buildname = LastBuildName;
                StuffDef = LastStuff;
                MoveBuilding = null;
                MoveBuildingItem = null;
                if (string.IsNullOrEmpty(buildname))
                {
                    UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
                    return;
                }
            }
            else
            {
                // Argument layout: [0] building def name, [1] material def (WoodDef if absent),
                // [2] building being moved, [3] item tied to the move.
                buildname = objs[0] as string; //配置文件索引
                if (objs.Length > 1)
                    StuffDef = (ThingDef)objs[1];
                else
                    StuffDef = ThingMgr.WoodDef;

                if (objs.Length > 2)
                    MoveBuilding = (BuildingThing)objs[2];
                else
                    MoveBuilding = null;

                if (objs.Length > 3)
                    MoveBuildingItem = (ItemThing)objs[3];
                else
                    MoveBuildingItem = null;

                //迁移不记录上次建造的内容
                if (MoveBuilding==null&&MoveBuildingItem==null&&!string.IsNullOrEmpty(buildname))
                {
                    LastBuildName = buildname;
                    LastStuff = StuffDef;
                }
            }

            // The map and def must be set before ChangeDir and the preview, which both read them.
            map = WorldMgr.Instance.curWorld.map;

            def = ThingMgr.Instance.GetDef(g_emThingType.Building, buildname); //用于生成物件

            buildmode = def.Building.BuildMode;
            coldata = new CollierData();

            // Builds the footprint for the reset Down facing.
            ChangeDir();

            // Defs without a texture are previewed as tiles in OnModeStep, so the sprite preview
            // is hidden.
            if (string.IsNullOrEmpty(def.TexPath))
            {
                if (preView != null)
                    preView.gameObject.SetActive(false);
            }
            else
            {
                if (preView == null)
                {
                    var go = ResourceLoader.Inst.NewGameObject("Building/BuildingTemplate");
                    preView = go.GetComponent<BuildingView>();
                    preView.Building = null;
                }
                preView.gameObject.SetActive(true);
                preView.ChangeSpr(def.GetTexPath(-1), StuffDef, def.Name, true, false);
                preView.Spr.transform.localScale = Vector3.one * def.TexScale;
                // Puts the preview on the UI sorting layer.
                preView.Spr.sortingLayerName = "UI";
                preView.CloseElementArea();
                // The element range shows only when the def has a nonzero element and the world
                // fengshui option is on. A None kind falls back to the material's element kind,
                // and the radius drawn is one larger than the def radius.
                if (def.Element != null && def.Element.Value != 0 && World.Instance.Fengshui)
                {
                    g_emElementKind kind = def.Element.Kind;
                    if (kind == g_emElementKind.None && StuffDef != null)
                    {
                        kind = StuffDef.ElementKind;
                    }
                    if (kind != g_emElementKind.None)
                    {
                        preView.ShowElementArea(def.Element.Radius+1, kind);
                    }
                }
            }
            
            // Room-making buildings get the room area message; every other building gets the plain
            // placement prompt.
            if (def.Building.CanMakeRoom > 0)
            {
                Wnd_GameMain.Instance.BeginHeadMsg(TFMgr.Get("房间最小面积为4，最大面积为400"));
            }
            else
            {
                Wnd_GameMain.Instance.BeginHeadMsg(TFMgr.Get("选择建造地点"));
            }
            
            if (GlobleDataMgr.Instance.GetInt("ShowBuildLine", 0) > 0)
            {
                MapCamera.Instance.ShowGridMask(true);
            }

           

        }

        /// <summary>
        /// Re-initialises coldata from the collider grids for the current def and dir. Call it
        /// after either changes so the footprint matches.
        /// </summary>
        public void ChangeDir()
        {
            coldata.Init(def.Collider.GetGridsData(dir), def.Collider.Offset);
        }

        public override void OnClickMap(Vector3 v, int key, int bnt)
        {
            // The button release that ends a drag can also arrive as a click, so it is ignored
            // here.
            if (isdraging)  //可能是拖动的最后一个格子
                return;
            if (bnt != 0)
                return;

            // Only cells that pass the quick check schedule a placement.
            if (CheckThing(key) > 0)
            {
                GameWatch.Instance.StartMonoCoroutine(ClickDelay(key));
            }
        }

        public override void OnDestroy()
        {
            
        }

        /// <summary>
        /// Waits 0.05 s and then places, unless a drag started during the wait. Example: click at
        /// t=0, then the drag begins at t=0.03. At t=0.05 isdraging is true and the click is
        /// dropped.
        /// </summary>
        System.Collections.IEnumerator ClickDelay(int key)
        {
            yield return new WaitForSeconds(0.05f); //延时0.05 双击会取消drag
            if (isdraging)
                yield break;

            Apply2Thing(key);

            yield break;
        }

        public override void OnModeStep(int key, float dt)
        {
            // Skips hover updates while the pointer is over FairyGUI UI.
            if (FairyGUI.Stage.isTouchOnUI)
                return;

            // Redraws only when the hovered cell changed. Apply2Thing sets lastkey to 0 to force
            // the next redraw.
            if (key == lastkey)
                return;

            MapCamera.Instance.SetGridMaskPos(GridMgr.Inst.Grid2Postion(key));

            int tip = 1;
            // Tile preview path, used by defs with a TileID and by floors. Floors take the tile id
            // of their floor terrain def.
            if ((def != null && def.TileID != 0) || def.Building.IsFloor > 0)
            {
                Color c = def.Color;
                int tid = def.TileID;
                if (def.Building.IsFloor > 0)
                {
                    tid = TerrainMgr.Instance.GetTerraniDef(def.Building.FloorDefName).TiledID;
                                            
                }
                // Colour precedence: material main colour, then the floor colour, then the roof
                // colour, with NoColour forcing white last. Example: a roof def with NoColour > 0
                // ends up white.
                if ((StuffDef != null && def.Building.BeMade.InheritStuffTileID != 0)||def.Building.IsFloor>0)
                {
                    if (StuffDef.Item.BeMaterial != null)
                    {
                        c = StuffDef.Item.BeMaterial.ColorWhenBeMain;
                        if (def.Building.IsFloor>0)
                        {
                            c = StuffDef.Item.BeMaterial.ColorWhenBeFloor; ;
                        }
                        if (def.Building.IsRoof>0)
                        {
                            c = StuffDef.Item.BeMaterial.ColorWhenBeRoof;
                        }
                        if (def.Building.NoColour>0)
                        {
                            c = UnityEngine.Color.white;
                        }
                    }

                }

                // The current and previous cells are both passed to SetTileData. Roofs are drawn
                // one grid up from the hovered cell.
                int key1 = key;
                int key2 = lastkey;

                if (def.Building.IsRoof>0)
                {
                    key1 = GridMgr.Inst.GetGrid(key, g_emGridDir.Up);
                    key2 = GridMgr.Inst.GetGrid(lastkey, g_emGridDir.Up);
                }
                

                MapRender.Instance.SetTileData(g_emTileMapType.BuildingUI, key1, key2, tid, dir);
                // A tile tints red when the quick check fails at the cell.
                tip = CheckThing(key);
                if (tip > 0)
                {
                    MapRender.Instance.SetTileColor(g_emTileMapType.BuildingUI, key1, key2, c);
                }
                else
                {
                    MapRender.Instance.SetTileColor(g_emTileMapType.BuildingUI, key1, key2, Color.red);
                }
            }

            // Sprite preview path. It clears the BuildingUI tiles, then places the preview at the
            // cell position plus the collider render offset.
            if (!string.IsNullOrEmpty(def.TexPath))
            {
                MapRender.Instance.GetTilemap(g_emTileMapType.BuildingUI).ClearMap();
                //偏移问题（修正)
                Vector2 center = coldata.Center;

                if (preView != null)
                {
                    preView.transform.position = map.World.Key2Position(key) + coldata.RenderOffset;

                    List<int[]> obkeys = new List<int[]>();
                    // This overload also checks workspace cells and fills obkeys with one [cell,
                    // code] pair per checked cell. Unlike the one-argument overload, it does not
                    // test map key validity.
                    tip = CheckThing(key, ref obkeys);
                    if (tip > 0)
                    {
                        preView.Spr.color = Color.white;
                    }
                    else //这个是正确的 只在预览中显示是否碰撞
                    {
                        preView.Spr.color = Color.red;
                    }

                    Color c = new Color(0, 1, 0, 0.8f);
                    Color badc = Color.red;
                    Color wordkc = Color.yellow;
                    MapRender.Instance.CleanTileData(g_emTileMapType.BuildingShowUI);
                    // Markers by code: 1 is a usable footprint cell (tile 2, translucent green),
                    // -1 a blocked footprint cell (tile 2, red), 2 a usable workspace cell (tile
                    // 3, yellow) and -2 a blocked workspace cell (tile 3, red).
                    foreach (var kv in obkeys)
                    {
                        Color hc = c;
                        int hid = 2;
                        if (kv[1] == -1)
                        {
                            hc = badc;
                        }
                        else if (kv[1] == -2)
                        {
                            hid = 3;
                            hc = badc;
                        }
                        else if (kv[1] == 2)
                        {
                            hid = 3;
                            hc = wordkc;
                        }
                        MapRender.Instance.SetTileData(g_emTileMapType.BuildingShowUI, kv[0], 0, hid, g_emThingDir.Down, hc);
                    }
                }

            }

            // Clears the message first. A fengshui text may replace it, and an error text set
            // afterwards takes precedence.
            Wnd_GameMain.Instance.ChangeHeadMsg(null);
            // Fengshui is rated only when the def allows it, the placement is valid and the world
            // fengshui option is on.
            if (def.Building.NoFengshui<=0 && tip > 0 && World.Instance.Fengshui)
            {
                UpdateFengshui(key);
            }

            if (tip < 0)
            {
                // -2 means the building count limit is reached. Any other negative code shows the
                // generic unsuitable-location text.
                if (tip == -2)
                {
                    Wnd_GameMain.Instance.ChangeHeadMsg(string.Format(TFMgr.Get("[color=#ff0000]已达到最大拥有个数:{0}[/color]") , def.Building.MaxCount));
                }
                else
                {
                    Wnd_GameMain.Instance.ChangeHeadMsg(TFMgr.Get("<font color=#FF0000>地点不适合</font>"));
                }
                    
            }

            lastkey = key;
        }

        /// <summary>
        /// Averages the map element power of the building's element kind over the footprint cells.
        /// Example: two cells with powers 3 and 5 give f = 4, which GetBuildingFengshui turns into
        /// a rank. An empty footprint rates only the hovered cell. A None element kind falls back
        /// to the material's kind.
        /// </summary>
        private void UpdateFengshui(int key)
        {
            float f = 1;
            float ftotal = 0;
            var gridlist = coldata.GetObstacle(key);
            if (gridlist.Count == 0)
            {
                gridlist.Add(key);
            }
            g_emElementKind toKind = def.ElementKind;
            if (toKind == g_emElementKind.None && StuffDef != null)
            {
                toKind = StuffDef.ElementKind;
            }
            int gridkey = 0;
            for (int i = 0; i < gridlist.Count; i++)
            {
                 gridkey = gridlist[i];
                ftotal += map.GetElementPower(gridkey, toKind);
            }

            f = ftotal / gridlist.Count;
            g_emFengshuiRank e = GameDefine.GetBuildingFengshui(f);
            Wnd_GameMain.Instance.ChangeHeadMsg(TFMgr.Get("风水:") + GameDefine.FengshuiTxts[e]);
        }

        /// <summary>
        /// Undoes what entry and step show: the mouse tip, the preview, the three tile layers used
        /// for previews, the head message and the grid mask.
        /// </summary>
        public override void OnModeLeave()
        {
            if (Wnd_TipMouse.Instance != null)
                Wnd_TipMouse.Instance.Hide();
            if (preView != null)
                preView.gameObject.SetActive(false);
            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingUI);
            MapRender.Instance.CleanTileData(g_emTileMapType.SelectUI);
            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingShowUI);
            Wnd_GameMain.Instance.EndHeadMsg();

            MapCamera.Instance.ShowGridMask(false);
        }

        /// <summary>
        /// A drag starts only for the left button on a positive key, outside Single mode and not
        /// over UI. Otherwise isdraging stays false and OnDraging and OnDragEnd do nothing.
        /// </summary>
        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            if (bnt != 0)
                return;
            if (key <= 0)
                return;

            if (buildmode == g_emSelectMode.Single) //单体无须拖占区域建造
                return;

            if (FairyGUI.Stage.isTouchOnUI)
                return;

            isdraging = true;
            beginkey = key;
        }
        /// <summary>
        /// 检查能否放下
        /// </summary>
        bool CheckPutDown(int key, ref List<int[]> ob, bool justchek = false)
        {
            List<int> gridkeys = coldata.GetObstacle(key);
            if (gridkeys == null)
                return true; //没有占用格子 一定成功

            // Doors, and footprints with no cells, also test the anchor cell itself.
            if (def.Building.IsDoor > 0 || gridkeys.Count == 0)
            {
                gridkeys.Add(key);
            }

            List<int> wlist = new List<int>();
            if (!justchek)
            {
                // Workspace cells not already in the footprint are appended and remembered in
                // wlist, so later checks treat them more leniently.
                if (coldata.Workspaces.Count > 0)
                {
                    for (int i = 0; i < coldata.Workspaces.Count; i++)
                    {
                        int tkey = coldata.GetKey(key, coldata.Workspaces[i]);
                        if (!gridkeys.Contains(tkey))
                        {
                            gridkeys.Add(tkey);
                            wlist.Add(tkey);
                        }
                    }
                }
            }


            bool result = true;
            for (int i = 0; i < gridkeys.Count; i++)
            {
                int gridkey = gridkeys[i];
                bool haveThing = true;
                if (!GridMgr.Inst.KeyVaild(gridkey))
                {
                    haveThing = false;
                }

                else if (World.Instance.map.IsInDark(key, true))
                    haveThing = false;
                else
                {
                    // The do/while(false) block lets each failing rule break out and skip the
                    // remaining rules for this cell.
                    do
                    {
                        if (def.Building.IsVirtualBuilding == 0)
                        {
                            var b = map.Things.GetThingAtGrid(gridkey, g_emThingType.Building) as BuildingThing;
                            if (b != null)
                            {
                                // A door may go over a room-making building that is still waiting
                                // for materials; Apply2Thing removes that building before placing
                                // the door.
                                if (def.Building.IsDoor > 0 && b.def.Building.CanMakeRoom > 0 && b.BuildingState == g_emBuildingState.WaitMats)
                                {
                                    haveThing = true; //已有的角落边/位置墙体替换 
                                }
                                else if (wlist.Contains(gridkey))
                                {
                                    // On a workspace cell, only a building that can be walked
                                    // through, slowed over or has no obstacle cells is allowed.
                                    if (b.def.ColliderKind== g_emColliderKind.Slow || b.def.ColliderKind == g_emColliderKind.Pass || b.GetObstacleKeys()==null || b.GetObstacleKeys().Count==0)
                                    {
                                        haveThing = true;
                                    }
                                    else
                                    {
                                        haveThing = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    haveThing = false; //已有的
                                    break;
                                }
                            }

                            //矿土不能覆盖
                            var plant = map.Things.GetThingAtGrid(gridkey, g_emThingType.Plant);
                            if (plant != null)
                            {
                                if (plant.def.Plant.Kind == g_emPlantKind.Mine)
                                {
                                    haveThing = false; //已有的
                                    break;
                                }
                            }
                        }

                        // Roofs need a building beneath that has reached Working state and can
                        // make rooms. A building already carrying this roof def and material also
                        // blocks.
                        if (def.Building.IsRoof > 0)
                        {
                            //反向判断
                            var b = map.Things.GetThingAtGrid(gridkey, g_emThingType.Building);
                            if (b == null)
                            {
                                haveThing = false;
                                break;
                            }

                            if (((BuildingThing)b).BuildingState < g_emBuildingState.Working)
                            {
                                haveThing = false;
                                break;
                            }

                            if (b == null || (b.def.Building != null && b.def.Building.CanMakeRoom == 0) ||
                                ( b.RoofDef == def.Name &&  b.RoofStuff == StuffDef.Name)
                                )
                            {
                                haveThing = false;
                                break;
                            }
                        }

                        // Floors are blocked by mine plants and by solid room-making buildings,
                        // and the terrain must accept this floor def with this material.
                        if (def.Building.IsFloor > 0)
                        {
                            var b = map.Things.GetThingAtGrid(gridkey, g_emThingType.Plant);
                            if (b != null)
                            {
                                if (b.def.Plant.Kind == g_emPlantKind.Mine)
                                {
                                    haveThing = false; //已有的
                                    break;
                                }
                            }


                            var bd = map.Things.GetThingAtGrid(gridkey, g_emThingType.Building);
                            if (bd != null)
                            {
                                if (bd.def.ColliderKind == g_emColliderKind.NoPass && bd.def.Building.CanMakeRoom > 0)
                                {
                                    haveThing = false; //已有的
                                    break;
                                }
                            }

                            if (!map.Terrain.CheckTerrain(gridkey, def.Name, StuffDef.Name))
                            {
                                haveThing = false;
                                break;
                            }
                        }

                        //是否可以填充为地面
                        if (!string.IsNullOrEmpty(def.Building.FillTarrain))
                        {
                            if (!map.CheckGridWalkAble(gridkey) || map.Terrain.GetTerrainUnder2Top(gridkey).Name == def.Building.FillTarrain)
                            {
                                haveThing = false;
                                break;
                            }

                            var bd = map.Things.GetVirtualBuildings(gridkey);
                            if (bd != null)
                            {
                                foreach (var item in bd)
                                {
                                    if (!string.IsNullOrEmpty(item.def.Building.FillTarrain))
                                    {
                                        haveThing = false;
                                        break;
                                    }
                                }
                                if (!haveThing)
                                    break;
                            }

                        }

                        //是否可以铺地板
                        var tinfo = map.Terrain.GetTerrain(gridkey);
                        // Every cell that reaches this step needs terrain info and must be floor
                        // terrain or offer the def's required affordance.
                        if (tinfo == null)
                        {
                            haveThing = false;
                        }
                        else if (tinfo.TerrainType == g_emTerrainType.Floor || tinfo.CheckVaild(def.Building.TerrainAffordanceNeeded))
                        {

                        }
                        else
                        {
                            haveThing = false;
                        }
                    } while (false);
                }
                // Example: a footprint cell blocked and a workspace cell blocked give markers -1
                // and -2. Only the -1 makes the result false.
                if (!haveThing)
                {
                    if (!wlist.Contains(gridkey))
                    {
                        if (ob != null)  //显示格子的 透传了才操作
                            ob.Add(new int[] { gridkey, -1 });
                        result = false;
                        if (justchek)
                            return false;
                    }
                    else
                    {
                        if (ob != null)
                            ob.Add(new int[] { gridkey, -2 });  //工作范围没达标 只会在ui 里看到方块
                    }
                }
                else
                {
                    if (ob != null)
                        if (!wlist.Contains(gridkey))
                        {
                            ob.Add(new int[] { gridkey, 1 });
                        }
                        else
                            ob.Add(new int[] { gridkey, 2 }); //work area
                }
            }
            return result;
        }

        /// <summary>
        /// Quick check used by clicks, hover and drags: -1 for an invalid map key, -2 when the
        /// owned count has reached MaxCount, -3 when the footprint is blocked, 1 otherwise.
        /// Example: MaxCount 1 with one building already owned returns -2 before the footprint is
        /// examined.
        /// </summary>
        private int CheckThing(int key)
        {
            if (!map.CheckKeyVaild(key))
                return -1;

            if (World.Instance.Warehouse.GetBuildingCount(def.Name) >= def.Building.MaxCount)
                return -2;
            List<int[]> ob = null;
            if (!CheckPutDown(key, ref ob, true))
                return -3;
             return 1;
        }
        /// <summary>
        /// Hover check that fills ob for the footprint markers. On success it clears the head
        /// message.
        /// </summary>
        private int CheckThing(int key,ref List<int[]>ob)
        {
            if (World.Instance.Warehouse.GetBuildingCount(def.Name) >= def.Building.MaxCount)
                return -2;
            if (!CheckPutDown(key, ref ob))
                return -3;
            Wnd_GameMain.Instance.ChangeHeadMsg(null);
            return 1;
        }
        /// <summary>
        /// 最终的点击落实 建造
        /// </summary>
        /// <param name="draging">是拖拽操作</param>
        private void Apply2Thing(int key ,bool draging = false)
        {
            if (def.Building.IsVirtualBuilding > 0)
            {
                //查询是否有虚拟建筑， 有的话先Recover
                var vlist = map.Things.GetVirtualBuildings(key);
                if (vlist != null)
                {
                    foreach (var item in vlist)
                    {
                        // Any existing floor is removed. Only the first floor or roof match is
                        // handled because of the break.
                        if (def.Building.IsFloor > 0 && item.def.Building.IsFloor>0)
                        {
                            if (item.def != def)
                            {
                                ThingMgr.Instance.RemoveThing(item);
                            }
                            else
                            {
                                ThingMgr.Instance.RemoveThing(item);
                                if (!draging)
                                {
                                    // The facing steps through the enum and wraps from Left back
                                    // to Up. Example: an existing floor facing Left is rebuilt
                                    // facing Up. Drags keep the current facing so every cell in a
                                    // drag gets the same one.
                                    var nextdir = item.Dir + 1;
                                    if (nextdir > g_emThingDir.Left)
                                    {
                                        nextdir = g_emThingDir.Up;
                                    }

                                    dir = nextdir;
                                }

                                lastkey = 0; //强制显示预览方向
                            }
                            break;
                        }
                        if (def.Building.IsRoof > 0 && item.def.Building.IsRoof > 0)
                        {
                            ThingMgr.Instance.RemoveThing(item);
                            break;
                        }
                    }
                }

            }
            else
            {
                var b = map.Things.GetThingAtGrid(key, g_emThingType.Building) as BuildingThing;
                if (b != null)
                {
                    if (def.Building.IsDoor > 0 && b.def.Building.CanMakeRoom > 0 && b.BuildingState == g_emBuildingState.WaitMats)
                    {
                        ThingMgr.Instance.RemoveThing(b); //将墙体直接替换为 门
                    }
                }
            }

            // Created for the player camp with the moved building, if any, passed along. The
            // material name is null when StuffDef is null.
            var t=ThingMgr.Instance.AddBuildingThing(key, def.Name, map, (StuffDef==null)?null:StuffDef.Name, dir,g_emFightCamp.Player, MoveBuilding);
            if (def.Building.IsVirtualBuilding > 0)
            {
                // In quick build mode a virtual building is removed right after it is created.
                if (GameMain.Instance.QuickBuild)
                {
                    ThingMgr.Instance.RemoveThing(t);
                }
            }
            if (def.Building.IsDoor > 0)
            {
                if (GameMain.Instance.QuickBuild)
                {
                    t.ShowRoof();
                }
            }

            

            // With an item, the new building ID is queued on that item as a MoveBuilding command;
            // without one, WaitMove is called with false. Both cases return to Select mode after
            // this single placement.
            if (MoveBuildingItem != null)
            {
                MoveBuilding.WaitMove(t);
                MoveBuildingItem.AddCommand("MoveBuilding", new object[] { t.ID });
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
            }
            else if(MoveBuilding != null)
            {
                MoveBuilding.WaitMove(t, false);
                UILogicMgr.Instance.ChangeMode(g_emUILogicMode.Select);
            }
        }

        /// <summary>
        /// Previews the dragged range and shows its size, measured inclusively. Example: dragging
        /// from grid (2,3) to (5,3) shows "4x1". Valid cells are repainted on a cleared BuildingUI
        /// layer with the same colour rules as OnModeStep; roofs are painted one grid up.
        /// </summary>
        public override void OnDraging(Vector3 pos, int key, int bnt)
        {
            if (bnt != 0)
                return;

            if (buildmode == g_emSelectMode.Single) //单体无须拖占区域建造
                return;

            if (!isdraging)
                return;

            if (key <= 0)
                return;

            int[] a = GridMgr.Inst.Key2P(beginkey);
            int[] b = GridMgr.Inst.Key2P(key);

            List<int> keys = new List<int>();
            // Line mode takes the linear cells between the two corners; every other non-Single
            // mode takes the filled rectangle.
            if (buildmode == g_emSelectMode.Line)
            {
                keys = GridMgr.Inst.GetLinearGrid(a[0], a[1], b[0], b[1]);
            }
            else
            {
                keys = GridMgr.Inst.GetRectGrid(a[0], a[1], b[0], b[1]);
            }

            Wnd_TipMouse.Instance.Show(string.Format("{0}x{1}", Mathf.Abs(a[0] - b[0]) + 1, Mathf.Abs(a[1] - b[1]) + 1));
            

            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingUI);

            for (int i = 0; i < keys.Count; i++)
            {
                int key1 = keys[i];
                if (!map.CheckKeyVaild(key1))
                    continue;
                if (CheckThing(key1) > 0)
                {
                    int tkey = key1;
                    if (def.Building.IsRoof > 0)
                    {
                        tkey = GridMgr.Inst.GetGrid(key1, g_emGridDir.Up);
                    }
                    Color c = def.Color;
                    int tid = def.TileID;
                    if (def.Building.IsFloor > 0)
                    {
                        tid = TerrainMgr.Instance.GetTerraniDef(def.Building.FloorDefName).TiledID ;
                       
                    }
                    if ((StuffDef != null && def.Building.BeMade.InheritStuffTileID != 0) || def.Building.IsFloor > 0)
                    {
                        c = StuffDef.Item.BeMaterial.ColorWhenBeMain;
                        if (def.Building.IsFloor > 0)
                        {
                            c = StuffDef.Item.BeMaterial.ColorWhenBeFloor; ;
                        }
                        if (def.Building.IsRoof > 0)
                        {
                            c = StuffDef.Item.BeMaterial.ColorWhenBeRoof;
                        }
                        if (def.Building.NoColour>0)
                        {
                            c = UnityEngine.Color.white;
                        }
                    }
                    MapRender.Instance.SetTileData(g_emTileMapType.BuildingUI, tkey, 0, tid, g_emThingDir.Down);
                    MapRender.Instance.SetTileColor(g_emTileMapType.BuildingUI, tkey, 0, c);
                }
            }

            DragingLast = key;
        }

        /// <summary>
        /// The tip is hidden and the flag cleared before the UI and key checks, so a drag released
        /// over UI or off the map still ends without building.
        /// </summary>
        public override void OnDragEnd(Vector3 pos, int key, int bnt)
        {
            if (Wnd_TipMouse.Instance != null)
                Wnd_TipMouse.Instance.Hide();
            if (!isdraging)
                return;

            isdraging = false;

            MapRender.Instance.CleanTileData(g_emTileMapType.BuildingUI);

            if (FairyGUI.Stage.isTouchOnUI)
                return;

            if (key <= 0)
                return;

            // Recomputes the same line or rectangle from the drag corners, then places a building
            // on each cell that passes the quick check. draging = true keeps the facing fixed.
            int[] a = GridMgr.Inst.Key2P(beginkey);
            int[] b = GridMgr.Inst.Key2P(key);

           
            List<int> keys = new List<int>();
            if (buildmode == g_emSelectMode.Line)
            {
                keys = GridMgr.Inst.GetLinearGrid(a[0], a[1], b[0], b[1]);
            }
            else
            {
                keys = GridMgr.Inst.GetRectGrid(a[0], a[1], b[0], b[1]);
            }

            for (int i = 0; i < keys.Count; i++)
            {
                int key1 = keys[i];
                if (!map.CheckKeyVaild(key1))
                    continue;
                if (CheckThing(key1) > 0)
                {
                    Apply2Thing(key1, true);
                }
            }

            
        }

    }
}
