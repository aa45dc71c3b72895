/*
 * Runs the map mode for painting zones: the command passed on entry picks one of four zone kinds,
 * which sets the tile id and the area name used with AreaMgr. While the mode is active, existing
 * zones of that kind are shown, and the grid mask can follow the hovered cell. CheckThing filters
 * each candidate cell by terrain, existing zones and the rules for the chosen kind. Apply2Thing
 * adds accepted cells to the zone found at BeginKey, or creates a new zone at the cell. BeginKey
 * is reset at each left-button drag start, so each drag grows a single zone.
 */
using UnityEngine;

using defConst = ObnoVo.GameDefine.GameConst;
using ObnoVo.Fight;




namespace ObnoVo
{
    public class UILogicMode_Area : UILogicMode_SelectThingsBase
    {
        /// <summary>
        /// Set from the first entry argument; it chooses the validation branch in CheckThing.
        /// </summary>
        g_emUICommandType cmdtype;
        Map map;
        /// <summary>
        /// Anchor cell for looking up the zone being painted. OnDragBegin resets it, and
        /// Apply2Thing moves it to the cell where it creates a new zone.
        /// </summary>
        int BeginKey;
        /// <summary>
        /// Area def name shared by every AreaMgr call here and by the mini-help choice in
        /// OnApplyFinish. It is a field, so a defaulted command keeps the name from the previous
        /// entry.
        /// </summary>
        string AreaName = null;
        public UILogicMode_Area()
        {
            Mode = g_emUILogicMode.Area;
        }

        public override void OnModeEnter(params object[] objs)
        {
            base.OnModeEnter(objs);
            map = WorldMgr.Instance.curWorld.map;
            SelectThing = false;
            // The first argument must be a g_emUICommandType; an empty argument array throws here.
            cmdtype = (g_emUICommandType)objs[0];
            // Each case pairs a tile id with an area name. An unknown command only asserts.
            switch (cmdtype)
            {
                case g_emUICommandType.AreaStorage:
                    TiledID = -34;
                    AreaName = "Storage";
                    break;
                case g_emUICommandType.AreaPlant:
                    TiledID = -32;
                    AreaName = "Plant";
                    break;
                case g_emUICommandType.DiscipleAreaPlant:
                    TiledID = -38;
                    AreaName = "DisciplePlant";
                    break;
                case g_emUICommandType.AreaTang:
                    TiledID = -10;
                    AreaName = "Tang";
                    break;
                default:
                    GException.G_Assert(false);
                    break;
            }
            // Shows the zones of the kind being painted, so the player sees where they already
            // exist.
            AreaMgr.Instance.ShowAllArea(AreaName);

            // The mask appears only when the stored ShowBuildLine setting is above 0. It defaults
            // to 0, which means off.
            if (GlobleDataMgr.Instance.GetInt("ShowBuildLine", 0) > 0)
            {
                MapCamera.Instance.ShowGridMask(true);
            }
        }

        public override void OnModeStep(int key, float dt)
        {
            base.OnModeStep(key, dt);

            // Moves the mask onto the hovered cell each step.
            MapCamera.Instance.SetGridMaskPos(GridMgr.Inst.Grid2Postion(key));
        }
        public override void OnModeLeave()
        {
            // Passes null instead of the entry name before running the base leave logic.
            AreaMgr.Instance.ShowAllArea(null);

            base.OnModeLeave();

            MapCamera.Instance.ShowGridMask(false);
        }

        /// <summary>
        /// Clicks on the map are ignored by this override.
        /// </summary>
        public override void OnClickMap(Vector3 v, int key, int bnt)
        {

        }

        /// <summary>
        /// Example: a drag starts at cell 100 with no zone there. CheckArea(100) returns null, so a
        /// zone is created at 100, BeginKey becomes 100, and 100 is added. At the next cell 101,
        /// CheckArea(100) finds that zone and 101 is added. The thing argument is not read.
        /// </summary>
        protected override void Apply2Thing(int key, Thing t)
        {
            AreaBase buildingarea = null;

            //已经存在
            buildingarea = AreaMgr.Instance.CheckArea(BeginKey, AreaName);
            if (buildingarea != null)
            {
                // If the zone found at the anchor has a different def name, the anchor moves to
                // this cell and the cell is skipped.
                if (buildingarea.def.Name != AreaName)
                {
                    //不同区域
                    BeginKey = key;
                    return;
                }
            }
            else
            {
                buildingarea = AreaMgr.Instance.CreateArea(AreaName, key, map);
                BeginKey = key;
                // If creation fails, BeginKey has still moved to this cell, and nothing is added.
                if (buildingarea == null)
                {
                    return;
                }
            }

            buildingarea.AddGrid(key);
        }
        public override void OnDragBegin(Vector3 pos, int key, int bnt)
        {
            // Only the left button (0) on a positive key starts a drag. Otherwise the base drag
            // start is skipped too.
            if (bnt != 0 || key <= 0)
                return;

            BeginKey = key; //每次拖拽重置

            base.OnDragBegin(pos, key, bnt);
        }

        protected override void OnApplyFinish(bool did)
        {
            // Re-shows the zones after painting. Only Storage and Plant have a mini-help id; the
            // other kinds show none.
            AreaMgr.Instance.ShowAllArea(AreaName);
            switch (AreaName)
            {
                case "Storage":
                    UILogicMgr.Instance.ShowMiniHelp(17);
                    break;
                case "Plant":
                    UILogicMgr.Instance.ShowMiniHelp(16);
                    break;
            }
        }
        /// <summary>
        /// 检查能否建造
        /// </summary>
        protected override bool CheckThing(int key, Thing t = null)
        {
            // A cell without terrain info is rejected.
            TerrainDef tinfo = map.Terrain.GetTerrain(key);
            if (tinfo == null)
                return false;

            var areatype = AreaMgr.Instance.GetDef(AreaName);
            // A cell already covered by a zone of the same AreaType is rejected.
            if (AreaMgr.Instance.CheckType(key, areatype.AreaType))
                return false;

            // Storage and disciple plant zones need a walkable cell with no building. Plant zones
            // also need fertility above 0. Tang zones only need a valid grid key, so they may
            // cover non-walkable cells.
            switch (cmdtype)
            {
                case g_emUICommandType.AreaStorage:
                case g_emUICommandType.DiscipleAreaPlant:
                    if (!map.CheckGridWalkAble(key))
                        return false;

                    if (map.Things.GetThingAtGrid(key, g_emThingType.Building) != null)
                        return false;
                    break;
                case g_emUICommandType.AreaPlant:
                    if (!map.CheckGridWalkAble(key))
                        return false;

                    if (tinfo.Fertility <= 0)
                        return false;
                    if (map.Things.GetThingAtGrid(key, g_emThingType.Building) != null)
                        return false;
                    break;
                case g_emUICommandType.AreaTang:
                    if (!GridMgr.Inst.KeyVaild(key))
                        return false;
                    break;
                default:
                    GException.G_Assert(false);
                    break;
            }
            return true;
        }

        protected override g_emThingType GetThingType()
        {
            // Always reports Plant as the thing type for this mode.
            return g_emThingType.Plant;
        }

    }
}
