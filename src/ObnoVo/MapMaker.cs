/*
 * Builds a biome map in a coroutine. Every terrain decision is first made in a scratch grid of
 * TerrainMakeData, one entry per cell, and only the last phase writes terrain, mine things and
 * ground to the Map. Make runs the phases in a fixed order and sets a progress tip before each
 * one. The shaping is done by a few grid operations: seeding and growing patches
 * (RandomAndExpand), painting rims (OutLine), filling cells by neighbour count (Optimize) and
 * drawing lines along pre-walked paths (RandomLineFromMineDir). Three kinds of state carry results
 * forward to later phases, which place specials, ling sources, plants and animals: the born area,
 * a local list of edge strips, and a static index of ore and rock cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;
using ObnoVo.Fight;
namespace ObnoVo
{
    public class MapMaker
    {
        /// <summary>
        /// Static, so every MapMaker shares it. It maps a name from saveTerrain to the grid keys
        /// holding that name. The constructor and Destroy clear it, the ore-counting phase of Make
        /// fills it, and MakeSpecials and MakeLingStone read it, so those two must run after that
        /// phase.
        /// </summary>
        private static Dictionary<string, List<int>> m_mapTempTerrainMap = new Dictionary<string, List<int>>();
        /// <summary>
        /// A cell is indexed only if its name appears here. For helper cells the name is the Mine
        /// name, and for plain terrain it is the terrain Name.
        /// </summary>
        private static List<string> saveTerrain = new List<string> { "RockBrown", "IronOre", "CopperOre", "SilverOre", "RockGray", "RockMarble" };
        /// <summary>
        /// 制作器
        /// </summary>
        public class TerrainMakeData
        {
            /// <summary>
            /// Set by Fill to the cell's own grid key. The GetCount overload that takes a
            /// TerrainMakeData reads it.
            /// </summary>
            public int key;
            /// <summary>
            /// Planned terrain for the cell. A TerrainMineHelper here stands for a mine thing on a
            /// ground terrain, and the final phase of Make resolves it into both.
            /// </summary>
            public TerrainDef terrain;
        }
        /// <summary>
        /// 植物制作器
        /// </summary>
        public class TerrainPlantData
        {
            /// <summary>
            /// Not assigned anywhere in this class, so it keeps its default value.
            /// </summary>
            public int key;
            /// <summary>
            /// 植物名
            /// </summary>
            public string name;
            /// <summary>
            /// 生长进度0 - 100
            /// </summary>
            public float growpogress;
            /// <summary>
            /// 收获进度0 - 100
            /// </summary>
            public float harvestpogress;
        }
        #region 成员

        /// <summary>
        /// 宽度
        /// </summary>
        private int Width;
        /// <summary>
        /// 高度
        /// </summary>
        private int Height;
        /// <summary>
        /// 群系
        /// </summary>
        private BiomeDef Biomedef;
        /// <summary>
        /// 格子地形管理器
        /// </summary>
        private GridManagerEx<TerrainMakeData> MGDM;
        /// <summary>
        /// 格子地形植物管理器
        /// </summary>
        private GridManagerEx<TerrainPlantData> MGDM_Plant;

        #endregion
        #region 地形变量

        /// <summary>
        /// Make looks these terrain definitions up by name. Every shaping step compares cells
        /// against them by reference.
        /// </summary>
        private TerrainDef soildef;
        private TerrainDef depthwater;
        private TerrainDef ddepthwater;
        private TerrainDef shallowwater;
        private TerrainDef mud;
        private TerrainDef fertilesoil;
        private TerrainDef lingsoil;
        private TerrainDef wetland;
        private TerrainDef stoneland;

        /// <summary>
        /// Each helper pairs a mine name with the ground terrain to write beneath it. Helpers are
        /// stored in the scratch grid like any other terrain until the final write.
        /// </summary>
        private TerrainMineHelper RockBrown_stone;
        private TerrainMineHelper RockGray_stone;
        private TerrainMineHelper RockMarble_stone;
        private TerrainMineHelper RockLing;
        /// <summary>
        /// Make fills this with the brown, gray and marble rock helpers in that order. Later code
        /// indexes it from 0 to 2.
        /// </summary>
        private TerrainMineHelper[] stones = new TerrainMineHelper[3];
        private TerrainMineHelper minebase_iron;
        private TerrainMineHelper minebase_coppern;
        private TerrainMineHelper minebase_silver;

        private TerrainMineHelper plantbase_grass;

        /// <summary>
        /// Grid keys visited by the random walks of MakeMineDir. RandomLineFromMineDir draws lines
        /// along them, so MakeMineDir must run before any such line.
        /// </summary>
        private List<int> m_lisMineDir = new List<int>();

        /// <summary>
        /// After the first phase of Make, this holds the keys of the born area plus its outer ring.
        /// MakeAnimals uses it to keep animals out.
        /// </summary>
        private List<int> m_bornSpace = new List<int>();

        #endregion
        #region 构造
        /// <summary>
        /// Clears the shared static index so that ore and rock keys from an earlier map are not
        /// carried into this one.
        /// </summary>
        public MapMaker()
        {
            m_mapTempTerrainMap.Clear();
        }
        /// <summary>
        /// Walks once across the width, starting at x = 0 on a random row, and records every valid
        /// cell key it lands on. x usually advances by one, but a 10 percent draw steps it back by
        /// one, so the walk can revisit columns and record repeated keys. y drifts on every step. A
        /// walk starting above Height / 2 draws from (-fy, fx), which is (-3, 2) with the defaults.
        /// Any other walk draws from (-fx, fy), which is (-2, 3). The two cases therefore lean in
        /// opposite directions.
        /// </summary>
        private void MakeMineDir(int fx = 2, int fy = 3)
        {
            int x = 0;
            int y = World.RandomRange(0, Height);
            int s = y;
            int w = Width;
            int h = World.RandomRange(0, Height);
            while (x < w)
            {
                if (World.RandomRange(0, 100) < 10)
                {
                    x -= 1;
                }
                else
                {
                    x += 1;
                }
                // s keeps the starting row, so the drift range chosen here stays the same for the
                // whole walk.
                if (s > Height / 2)
                {
                    y += World.RandomRange(-fy, fx);
                }
                else
                {
                    y += World.RandomRange(-fx, fy);
                }
                // Off-grid positions, such as x = -1 after an early step back, are not recorded,
                // but the walk carries on from them.
                int key = GridMgr.Inst.P2Key(x, y, false);
                if (GridMgr.Inst.KeyVaild(key))
                {
                    m_lisMineDir.Add(key);
                }
            }
        }
        public void Destroy()
        {
            m_mapTempTerrainMap.Clear();
        }
        /// <summary>
        /// Replaces m_bornSpace with the key of every cell whose terrain is def, scanning from key
        /// 1 upward; key 0 is never examined. When fill is given, each matching cell is also
        /// repainted with fill.
        /// </summary>
        private void SaveBornSpace(TerrainDef def, TerrainDef fill)
        {
            m_bornSpace.Clear();
            for (int i = 1; i < GridMgr.Inst.GridCount; i++)
            {
                TerrainMakeData data = MGDM.GetGridData(i);
                if (data.terrain == def)
                {
                    m_bornSpace.Add(i);
                    if (fill != null)
                    {
                        data.terrain = fill;
                    }
                }
            }
        }
        #endregion
        #region 制作地图环节
        /// <summary>
        /// 制作环节
        /// </summary>
        /// <param name="biomename">群系名</param>
        /// <param name="w">宽度</param>
        /// <param name="h">高度</param>
        /// <param name="world">世界</param>
        /// <param name="map">地图</param>
        /// <returns></returns>
        public IEnumerator Make(string biomename, int w, int h, World world, Map map)
        {
            // Each phase below runs inside a WaitUntil predicate that does the work and returns
            // true. The work therefore runs once, when the predicate is evaluated, and the
            // coroutine then moves on to the next tip.
            GameWatch.Instance.CoroutineTip = TFMgr.Get("混沌初开，乾坤始奠");
            Biomedef = BiomenMgr.Instance.GetBiomenDef(biomename);
            Width = w;
            Height = h;
            // The division happens before the rounding. Width / 64 is integer division, so Width
            // 200 gives 3, and any width below 128 gives 0 or 1, which Mathf.Max raises to 1.
            int SizeScale = Mathf.Max(1, Mathf.RoundToInt(Width / 64));
            map.World = world;
            world.map = map;
            map.Init(Biomedef);
            // New scratch grids are made on every call. Nothing reaches the Map until the final
            // write phase.
            MGDM = new GridManagerEx<TerrainMakeData>();
            MGDM_Plant = new GridManagerEx<TerrainPlantData>();
            soildef = TerrainMgr.Instance.GetTerraniDef("Soil");
            depthwater = TerrainMgr.Instance.GetTerraniDef("DepthWater");
            ddepthwater = TerrainMgr.Instance.GetTerraniDef("DepthDepthWater");
            shallowwater = TerrainMgr.Instance.GetTerraniDef("ShallowWater");
            mud = TerrainMgr.Instance.GetTerraniDef("Mud");
            fertilesoil = TerrainMgr.Instance.GetTerraniDef("FertileSoil");
            lingsoil = TerrainMgr.Instance.GetTerraniDef("LingSoil");
            wetland = TerrainMgr.Instance.GetTerraniDef("WetLand");
            stoneland = TerrainMgr.Instance.GetTerraniDef("StoneLand");
            RockBrown_stone = new TerrainMineHelper() { Mine = "RockBrown", Ground = stoneland };
            RockGray_stone = new TerrainMineHelper() { Mine = "RockGray", Ground = stoneland };
            RockMarble_stone = new TerrainMineHelper() { Mine = "RockMarble", Ground = stoneland };
            RockLing = new TerrainMineHelper() { Mine = "LingStne", Ground = lingsoil };
            stones[0] = RockBrown_stone;
            stones[1] = RockGray_stone;
            stones[2] = RockMarble_stone;
            minebase_iron = new TerrainMineHelper() { Mine = "IronOre", Ground = stoneland };
            minebase_coppern = new TerrainMineHelper() { Mine = "CopperOre", Ground = stoneland };
            minebase_silver = new TerrainMineHelper() { Mine = "SilverOre", Ground = stoneland };
            // Three walks fill m_lisMineDir before the mountain phase draws lines along it.
            MakeMineDir();
            MakeMineDir();
            MakeMineDir();
            // Edge strips built in the first phase. CheckConNoBorn and CheckCon2 keep painting off
            // these cells. The list is local and is not stored on the map.
            List<int> bornLine = new List<int>();
            GameWatch.Instance.CoroutineTip = TFMgr.Get("生成云雾");
            yield return new WaitUntil(() =>
            {
                // Fill must run first, because it creates the TerrainMakeData for every cell and
                // later steps expect GetGridData to return an entry.
                Fill(soildef);
                // Seeds one fertile cell. Its x lies between Width / 10 * 4 and Width / 10 * 7,
                // and its y between Height / 10 * 6 and Height / 10 * 7. With Width 128, x starts
                // at 48 and stays below or near 84. The cell's key becomes map.BornCenter.
                int bornkey = BornSpaceRandomFill(fertilesoil);
                // Fertile soil acts as a marker here. Two rim passes and an Optimize grow the seed
                // into a blob, which is then recorded as the born area.
                OutLine(fertilesoil, fertilesoil, 2, 100, 0);
                OutLine(fertilesoil, fertilesoil, 5, 20);
                Optimize(fertilesoil, 2, 4);
                SaveBornSpace(fertilesoil, null);
                // map.BornSpace receives only this inner blob, before the extra ring is added.
                map.BornSpace.AddRange(m_bornSpace);
                OutLine(fertilesoil, fertilesoil, 2, 100, 0);
                // A further full rim has added a ring. This call records blob plus ring in
                // m_bornSpace and turns every fertile cell back to soil, so no fertile soil is
                // left after this phase.
                SaveBornSpace(fertilesoil, soildef);
                foreach (int key in m_bornSpace)
                {
                    if (!map.BornSpace.Contains(key))
                    {
                        TerrainMakeData terrain1 = MGDM.GetGridData(key);
                        terrain1.terrain = soildef;
                    }
                }
                map.BornCenter = bornkey;

                // Builds four strips, one per edge. i = 0 is column 0, i = 1 the last column, i =
                // 2 row 0 and i = 3 the last row. Each strip starts at an offset a between 30 and
                // 60 percent of GridMgr.Inst.Size.
                for (int i = 0; i < 4; i++)
                {
                    int a = World.RandomRange((int)(GridMgr.Inst.Size * 0.3f), (int)(GridMgr.Inst.Size * 0.6f));
                    // The loop bound calls World.RandomRange again on every check, so the strip
                    // length is not a single fixed draw from 5 to 15.
                    for (int j = 0; j < World.RandomRange(5, 15); j++)
                    {
                        if (i == 0)
                        {
                            bornLine.Add(GridMgr.Inst.P2Key(0, a + j));
                        }
                        if (i == 1)
                        {
                            bornLine.Add(GridMgr.Inst.P2Key(GridMgr.Inst.Size - 1, a + j));
                        }
                        if (i == 2)
                        {
                            bornLine.Add(GridMgr.Inst.P2Key(a + j, 0));
                        }
                        if (i == 3)
                        {
                            bornLine.Add(GridMgr.Inst.P2Key(a + j, GridMgr.Inst.Size - 1));
                        }

                    }
                }

                return true;
            });
            // With TestMap set, every shaping, ore, soil, special and ling-source phase is
            // skipped. The final write then sees only the soil fill.
            if (GameMain.Instance.TestMap)
            {
            }
            else
            {
                GameWatch.Instance.CoroutineTip = TFMgr.Get("生成山川");
                yield return new WaitUntil(() =>
                {
                    #region 生成山脉

                    // Places 20 fertile seeds and grows them over 4 passes at a 30 percent chance
                    // per cell. No condition is passed, so any cell may be painted.
                    RandomAndExpand(fertilesoil, 20, 4, 30, 5);
                    #endregion

                    return true;
                });

                // Accepts cells that still hold soil, fertile soil or ling soil. Rims using it
                // therefore stop at water, rock and ore.
                Func<TerrainMakeData, bool> CheckCon = (TerrainMakeData data) =>
                {
                    if (data.terrain == soildef || data.terrain == fertilesoil || data.terrain == lingsoil)
                    {
                        return true;
                    }
                    return false;
                };
                // Like CheckCon, but it drops ling soil and also rejects the born area and the
                // edge strips. Steps using it leave those cells untouched.
                Func<TerrainMakeData, bool> CheckConNoBorn = (TerrainMakeData data) =>
                {
                    if (data.terrain == soildef || data.terrain == fertilesoil)
                    {
                        if (!map.BornSpace.Contains(data.key) && !bornLine.Contains(data.key))
                        {
                            return true;
                        }

                    }
                    return false;
                };
                GameWatch.Instance.CoroutineTip = TFMgr.Get("生成河流");
                yield return new WaitUntil(() =>
                {
                    #region 生成河流
                    // With SizeScale 2 this means 1 deep seed, 3 expansion passes and a 25 percent
                    // chance. With SizeScale 1 the seed count 0 is raised to 1 by RandomAndExpand,
                    // and it runs 1 pass at 19 percent.
                    RandomAndExpand(ddepthwater, SizeScale - 1, 2 * SizeScale - 1, 13 + 6 * SizeScale, 5, 3, CheckConNoBorn);

                    //加界
                    OutLine(ddepthwater, depthwater, 1, 100, 0, CheckCon);
                    // Deep water has just received a complete one-cell rim of depth water. This
                    // call adds a partial second ring whose chance grows with SizeScale, and the
                    // ring stays off the born area and the strips.
                    OutLine(depthwater, depthwater, 1, 10 + 6 * SizeScale, 0, CheckConNoBorn);
                    //扩展浅层
                    OutLine(depthwater, shallowwater, 4, 50 + 12 * SizeScale, 0, CheckCon);
                    // Shallow water was spread up to 4 cells out. Here, soil-like cells with 2 to
                    // 6 shallow neighbours are filled in to close gaps.
                    Optimize(shallowwater, 2, 6, 1, CheckCon);
                    RandomAndExpand(shallowwater, 3, 3, 20, 5, 3, CheckConNoBorn);
                    //加岸
                    OutLine(shallowwater, mud, 4, 90, 0, CheckCon);
                    #endregion

                    return true;
                });
                GameWatch.Instance.CoroutineTip = TFMgr.Get("整理山脉");
                yield return new WaitUntil(() =>
                {
                    #region 生成山

                    // Iron lines. The bound is redrawn on every check, so the number of lines
                    // varies around SizeScale to SizeScale + 2.
                    for (int j = 0; j < World.RandomRange(SizeScale, SizeScale + 2); j++)
                    {
                        RandomLineFromMineDir(World.RandomRange(0, SizeScale), World.RandomRange(5 + SizeScale, 10 + SizeScale), minebase_iron, CheckConNoBorn);
                    }
                    for (int j = 0; j < 1 + SizeScale; j++)
                    {
                        RandomLineFromMineDir(World.RandomRange(0, 1), World.RandomRange(3 + SizeScale, 5 + SizeScale), minebase_coppern, CheckConNoBorn);
                    }
                    for (int j = 0; j < 1 + SizeScale; j++)
                    {
                        RandomLineFromMineDir(World.RandomRange(0, 1), World.RandomRange(3 + SizeScale, 5 + SizeScale), minebase_silver, CheckConNoBorn);
                    }
                    for (int j = 0; j < World.RandomRange(1, 3); j++)
                    {
                        // The index's lower bound is 1, so stones[0], the brown rock, is never
                        // chosen for these lines. Brown rock is added around ores in the next
                        // phase.
                        RandomLineFromMineDir(World.RandomRange(0, 1), World.RandomRange(8, 16), stones[World.RandomRange(1, 3)], CheckConNoBorn);
                    }
                    // j starts at 1, so only gray and marble rock are grown here, and only while
                    // the redrawn bound stays above j.
                    for (int j = 1; j < World.RandomRange(1, 3); j++)
                    {
                        RandomAndExpand(stones[j], World.RandomRange(0, 3), 3, 15 + 3 * SizeScale, 0, 3, CheckConNoBorn);
                    }
                    #endregion

                    return true;
                });
                GameWatch.Instance.CoroutineTip = TFMgr.Get("埋下矿石");
                yield return new WaitUntil(() =>
                {
                    #region 生成矿石
                    // RandomAndExpand raises each seed count to at least 1, even when the draw
                    // here returns 0.
                    RandomAndExpand(minebase_iron, World.RandomRange(0, SizeScale + 1), World.RandomRange(1, SizeScale + 1), 13 + SizeScale * World.RandomRange(1, 4), 0, 3, CheckConNoBorn);
                    RandomAndExpand(minebase_coppern, World.RandomRange(0, SizeScale + 1), World.RandomRange(1, SizeScale + 1), 13 + SizeScale * World.RandomRange(1, 4), 0, 3, CheckConNoBorn);
                    RandomAndExpand(minebase_silver, World.RandomRange(0, SizeScale + 1), World.RandomRange(1, SizeScale + 1), 13 + SizeScale * World.RandomRange(1, 4), 0, 3, CheckConNoBorn);
                    RandomAndExpand(RockBrown_stone, World.RandomRange(2, SizeScale + 1), SizeScale + 1, 13 + SizeScale * 4, 0, 3, CheckConNoBorn);
                    // Brown rock wraps gray rock, marble rock and the three ores. Each gets one
                    // ring at 50 + 12 × SizeScale percent (74 with SizeScale 2) and then a second,
                    // thinner ring. The result is ore sitting inside rock.
                    for (int j = 1; j < 3; j++)
                    {
                        OutLine(stones[j], RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);
                    }
                    OutLine(minebase_iron, RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_coppern, RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_silver, RockBrown_stone, 1, 50 + 12 * SizeScale, 0, CheckConNoBorn);

                    OutLine(minebase_iron, RockBrown_stone, World.RandomRange(1, 2), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_coppern, RockBrown_stone, World.RandomRange(1, 2), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    OutLine(minebase_silver, RockBrown_stone, World.RandomRange(1, 2), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    for (int j = 0; j < 3; j++)
                    {
                        OutLine(stones[j], RockBrown_stone, World.RandomRange(1, SizeScale), 8 + 8 * SizeScale, 0, CheckConNoBorn);
                    }
                    // Fills holes between the rings. Eligible cells with 2 to 9 brown-rock
                    // neighbours become brown rock.
                    Optimize(RockBrown_stone, 2, 9, 1, CheckConNoBorn);
                    #endregion

                    return true;
                });

                // && binds tighter than ||, so the born-area and strip checks apply only to the
                // RockMarble_stone test. Iron, copper, silver, brown and gray cells return false
                // wherever they are. Every other cell returns true.
                Func<TerrainMakeData, bool> CheckCon2 = (TerrainMakeData data) =>
                {
                    if (data.terrain == minebase_iron || data.terrain == minebase_coppern
                    || data.terrain == minebase_silver || data.terrain == RockBrown_stone
                    || data.terrain == RockGray_stone || data.terrain == RockMarble_stone
                    && !map.BornSpace.Contains(data.key) && !bornLine.Contains(data.key))
                    {
                        return false;
                    }
                    return true;
                };
                GameWatch.Instance.CoroutineTip = TFMgr.Get("生成星辰日月");
                yield return new WaitUntil(() =>
                {
                    #region 生成星辰日月

                    // Paints stone-land rims around rock and ore. CheckCon2 stops this from
                    // overwriting iron, copper, silver, brown or gray cells.
                    OutLine(RockBrown_stone, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(minebase_iron, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(minebase_silver, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(minebase_coppern, stoneland, 1, 30, 0, CheckCon2);
                    OutLine(RockBrown_stone, stoneland, 1, 30, 0, CheckCon2);
                    // Stone land grows a sparse 5 percent ring onto soil-like cells only. Optimize
                    // then fills soil-like cells that have 2 to 9 stone-land neighbours.
                    OutLine(stoneland, stoneland, 1, 5, 0, CheckCon);
                    Optimize(stoneland, 2, 9, 1, CheckCon);

                    #endregion

                    return true;
                });
                GameWatch.Instance.CoroutineTip = TFMgr.Get("生成大地土壤");
                yield return new WaitUntil(() =>
                {
                    #region 生成土壤
                    // Ling soil patches: SizeScale seeds and 6 passes at 33 percent, limited to
                    // soil-like cells.
                    RandomAndExpand(lingsoil, SizeScale, 6, 33, 5, 3, CheckCon);
                    // The first wetland ring around ling soil may cover any terrain except ling
                    // soil itself, including water and rock.
                    OutLine(lingsoil, wetland, 1, 100, 0, (TerrainMakeData data) =>
                    {
                        return data.terrain != lingsoil;
                    });
                    OutLine(wetland, wetland, 1, 90, 0, (TerrainMakeData data) =>
                    {
                        return data.terrain != lingsoil;
                    });
                    OutLine(wetland, wetland, 1, 5, 0, CheckCon);
                    Optimize(wetland, 2, 9, 1, CheckCon);
                    OutLine(mud, mud, 1, 10, 0, CheckCon);
                    Optimize(mud, 2, 9, 1, CheckCon);

                    // Adds scattered patches of mud, fertile soil and wetland, each limited to
                    // soil-like cells.
                    RandomAndExpand(mud, 5, 3, 20, 5, 3, CheckCon);
                    RandomAndExpand(fertilesoil, 5, 3, 20, 5, 3, CheckCon);
                    RandomAndExpand(wetland, 5, 3, 20, 5, 3, CheckCon);
                    // Each plain soil cell within 2 of fertile soil has a 2 percent chance to
                    // become wetland. The following Optimize turns plain soil with 2 to 9 wetland
                    // neighbours into wetland.
                    OutLine(fertilesoil, wetland, 2, 2, 0, (TerrainMakeData data) =>
                    {
                        return data.terrain == soildef;
                    });
                    Optimize(wetland, 2, 9, 1, (TerrainMakeData data) =>
                    {
                        return data.terrain == soildef;
                    });
                    #endregion

                    return true;
                });
                GameWatch.Instance.CoroutineTip = TFMgr.Get("埋下灵脉");
                yield return new WaitUntil(() =>
                {
                    #region 统计矿源
                    // Indexes every cell whose name is listed in saveTerrain, using the Mine name
                    // for helper cells. MakeSpecials and MakeLingStone read this index, so this
                    // phase must come before both.
                    List<int> keys = MGDM.GetExistDataKeys();
                    foreach (int k in keys)
                    {
                        TerrainMakeData data = MGDM.GetGridData(k);
                        string name = data.terrain.Name;
                        if (data.terrain is TerrainMineHelper)
                        {
                            name = (data.terrain as TerrainMineHelper).Mine;
                        }
                        if (!saveTerrain.Contains(name))
                        {
                            continue;
                        }
                        List<int> vs;
                        if (!m_mapTempTerrainMap.TryGetValue(name, out vs))
                        {
                            vs = new List<int>();
                            m_mapTempTerrainMap[name] = vs;
                        }
                        vs.Add(k);
                    }

                    #endregion

                    return true;
                });
                GameWatch.Instance.CoroutineTip = TFMgr.Get("喝杯水");
                // MakeSpecials runs directly in this coroutine step, outside any WaitUntil, and
                // before MakeLingStone. It can replace indexed cells with new helpers, but the
                // index keeps those cells under their old names.
                MakeSpecials(map);
                yield return new WaitUntil(() =>
                {
                    #region 埋灵石
                    // Passes SizeScale as the source count. MakeLingStone turns that into the
                    // number of sources and the spacing between them.
                    MakeLingStone(SizeScale, map);
                    #endregion

                    return true;
                });
            }
            GameWatch.Instance.CoroutineTip = TFMgr.Get("偷埋宝藏");
            yield return new WaitUntil(() =>
            {
                #region 生成地图
                // Final write. Plain terrains go straight to map.Terrain. Abstract entries are
                // treated as mine helpers: AddPlantThing places the thing named by Mine on the
                // cell, and then the helper's Ground is set if it has one.
                List<int> keys = MGDM.GetExistDataKeys();
                foreach (int i in keys)
                {
                    TerrainMakeData v = MGDM.GetGridData(i);
                    if (!v.terrain.Abstract)
                    {
                        map.Terrain.SetTerrain(i, v.terrain, false);
                    }
                    else
                    {
                        TerrainMineHelper def = (TerrainMineHelper)v.terrain;
                        ThingMgr.Instance.AddPlantThing(i, def.Mine, map);
                        if (def.Ground != null)
                        {
                            map.Terrain.SetTerrain(i, def.Ground, false);
                        }
                    }
                }
                #endregion

                return true;
            });
            if (GameMain.Instance.TestMap)
            {
            }
            else
            {
                #region 埋植物使用
                GameWatch.Instance.CoroutineTip = TFMgr.Get("推演灵气流动");
                yield return new WaitUntil(() =>
                {
                    // map.Size / 2 ling updates run before plants are placed. MakePlant reads
                    // map.Ling.GetLing and PutPlant reads GetAllLing, so these updates decide the
                    // values they see.
                    for (int i = 0; i < map.Size / 2; i++)
                    {
                        map.Ling.UpdateAll(true, 2);
                    }
                    return true;
                });
                yield return MakePlant(map);
                GameWatch.Instance.CoroutineTip = TFMgr.Get("推演星辰变化");
                yield return new WaitUntil(() =>
                {
                    // Another map.Size / 4 updates, with a different second argument, run after
                    // the plants exist.
                    for (int i = 0; i < map.Size / 4; i++)
                    {
                        map.Ling.UpdateAll(true, 5);
                    }
                    return true;
                });
                // NoMonster ends the coroutine here, so no animals are made.
                if (GameMain.Instance.NoMonster)
                {
                    yield break;
                }
                GameWatch.Instance.CoroutineTip = TFMgr.Get("可爱的动物");
                yield return MakeAnimals(map, SizeScale);
                #endregion
            }
            yield break;
        }

        /// <summary>
        /// For each biome animal entry, tries v.Count × SizeScale placements at random cells from
        /// key 1 upward. A rejected cell is retried for the same placement up to 49 times in a row.
        /// On the 50th consecutive failure the cell is kept, but the spawn itself still needs
        /// PathCost under 100, a non-helper terrain and a cell outside m_bornSpace.
        /// </summary>
        private IEnumerator MakeAnimals(Map map, float SizeScale)
        {
            if (Biomedef.Animals != null)
            {
                foreach (var v in Biomedef.Animals)
                {

                    int err = 0;
                    for (int i = 0; i < v.Count * SizeScale; i++)
                    {
                        int grid = 0;


                        grid = World.RandomRange(1, GridMgr.Inst.GridCount);
                        TerrainMakeData data1 = MGDM.GetGridData(grid);
                        // By precedence this reads as: (a list is given and the name is missing)
                        // or (no list and not Ground type) or abstract or inside m_bornSpace.
                        if (v.Terrains != null && !v.Terrains.Contains(data1.terrain.Name) || (v.Terrains == null && data1.terrain.TerrainType != g_emTerrainType.Ground || data1.terrain.Abstract || m_bornSpace.Contains(grid)))
                        {
                            err += 1;
                            if (err < 50)
                            {
                                i -= 1;
                                continue;
                            }
                        }
                        // err goes back to 0 after any kept cell, including one kept after 50
                        // failures, so the next placement again gets up to 49 retries.
                        err = 0;
                        if (data1.terrain.PathCost < 100 && !(data1.terrain is TerrainMineHelper) && !m_bornSpace.Contains(grid))
                        {

                            Npc npc = ThingMgr.Instance.AddNpc(v.AnimalName, grid, map, g_emFightCamp.None);

                        }

                        // The cluster is spawned around grid even when the central spawn was
                        // skipped. Each member is drawn, with repeats possible, from the cells
                        // within ClusterRadius and must pass the same checks, with no retry.
                        if (v.ClusterRadius > 0)
                        {

                            List<int> grids = GridMgr.Inst.GetAroundGrid(grid, v.ClusterRadius, false);
                            // The 0.5 to 1.1 multiplier is redrawn on every check, so the member
                            // count varies around ClusterCount.
                            for (int j = 0; j < World.RandomRange(0.5f, 1.1f) * v.ClusterCount; j++)
                            {
                                int gridA = grids[World.RandomRange(0, grids.Count)];
                                TerrainMakeData data2 = MGDM.GetGridData(gridA);
                                if (v.Terrains != null && !v.Terrains.Contains(data2.terrain.Name) || (v.Terrains == null && data2.terrain.TerrainType != g_emTerrainType.Ground || data2.terrain.Abstract || m_bornSpace.Contains(gridA))) continue;
                                if (data2.terrain.PathCost >= 100 || data2.terrain is TerrainMineHelper) continue;
                                Npc npc = ThingMgr.Instance.AddNpc(v.AnimalName, gridA, map, g_emFightCamp.None);
                            }
                        }
                    }
                }
            }

            yield break;
        }

        /// <summary>
        /// Picks count ling sources from indexed ore cells, keeping each new pick away from those
        /// already kept, and then registers one single-cell source per kept key.
        /// </summary>
        private void MakeLingStone(int count, Map map)
        {
            int lCount = count;
            // SizeScale 4 produces 7 sources. Every other value keeps its own count, so 2 gives 2.
            if (lCount == 4)
            {
                lCount = 7;
            }
            // The minimum spacing is indexed by the original count. For count 0 or 1 the threshold
            // is 0, so only an exact repeat of a kept key is rejected. For 2 to 6, a kept key
            // within squared distance 4096 (distance 64) rejects the pick.
            float[] c = { 0, 0, 4096, 4096, 4096, 4096, 4096 };
            // Only names listed in saveTerrain can be in the index, so only the three ore names
            // here can yield a key. A missing name makes TryGetValue fail, and the loop draws
            // again without counting an error.
            string[] def = { "IronOre", "CopperOre", "SilverOre", "DepthWater", "DepthDepthWater" };
            List<int> lisKeep = new List<int>();
            int err = 0;
            while (lCount > 0)
            {
                string keyd = def[World.RandomRange(0, def.Length)];
                List<int> vist;
                if (!m_mapTempTerrainMap.TryGetValue(keyd, out vist))
                {
                    continue;
                }
                int key = vist[World.RandomRange(0, vist.Count)];
                bool iscon = false;
                // After 100 consecutive spacing rejections the check is skipped and the next pick
                // is kept. err then resets, so the next source is checked normally again.
                if (err < 100)
                {
                    foreach (int v in lisKeep)
                    {
                        if (v == key || GridMgr.Inst.sqrDistance(v, key) < c[count])
                        {
                            iscon = true;
                            break;
                        }
                    }
                    if (iscon)
                    {
                        err += 1;
                        continue;
                    }
                }
                lisKeep.Add(key);
                lCount -= 1;
                err = 0;
            }
            foreach (var k in lisKeep)
            {
                map.Ling.AddLingSource(new List<int> { k }, 197);
            }
        }

        /// <summary>
        /// Applies the biome's special placements to cells in the index. Replace swaps Param cells
        /// drawn at random from the Source list; repeats are possible, so fewer distinct cells may
        /// change. RandomReplace swaps each Source cell with probability Param / 1000, so Param 250
        /// gives a 25 percent chance. Each swap builds a new helper that uses the special's Name as
        /// the mine and keeps the old helper's Ground, so the cast requires the Source cell to hold
        /// a TerrainMineHelper.
        /// </summary>
        private void MakeSpecials(Map map)
        {
            if (Biomedef.Specials == null) return;
            for (int i = 0; i < Biomedef.Specials.Count; i++)
            {
                BiomeSpecialData data = Biomedef.Specials[i];
                if (data.Type == g_emBiomePlaceType.Replace)
                {
                    int count = data.Param;
                    List<int> vs;
                    // A Source name with no indexed cells is skipped.
                    if (!m_mapTempTerrainMap.TryGetValue(data.Source, out vs))
                    {
                        continue;
                    }
                    for (int j = 0; j < count; j++)
                    {
                        int o = vs[World.RandomRange(0, vs.Count)];
                        TerrainMakeData tt = MGDM.GetGridData(o);
                        tt.terrain = new TerrainMineHelper { Mine = data.Name, Ground = ((TerrainMineHelper)tt.terrain).Ground };
                    }
                }
                else if (data.Type == g_emBiomePlaceType.RandomReplace)
                {
                    float param = data.Param / 1000f;
                    List<int> vs;
                    if (!m_mapTempTerrainMap.TryGetValue(data.Source, out vs))
                    {
                        continue;
                    }
                    for (int j = 0; j < vs.Count; j++)
                    {

                        TerrainMakeData tt = MGDM.GetGridData(vs[j]);
                        if (World.RandomRate(param))
                        {
                            tt.terrain = new TerrainMineHelper { Mine = data.Name, Ground = ((TerrainMineHelper)tt.terrain).Ground };
                        }
                    }
                }
                else { GException.G_Assert(false); }
            }
        }

        /// <summary>
        /// Plans plants in MGDM_Plant, one biome entry at a time, and then turns every planned
        /// entry into a PlantThing. A later entry that plans a plant on the same cell replaces the
        /// earlier one.
        /// </summary>
        private IEnumerator MakePlant(Map map)
        {
            if (Biomedef.Plants == null)
            {
                yield break;
            }
            for (int i = 0; i < Biomedef.Plants.Count; i++)
            {
                BiomePlantData data = Biomedef.Plants[i];
                if (data.Type == g_emBiomePlaceType.Random)
                {
                    // Random type. Every cell from key 1 upward that fits the sow kind, has
                    // fertility above FertilityMin and matches the sow tags gets one draw.
                    ThingDef plant = ThingMgr.Instance.GetDef(g_emThingType.Plant, data.PlantName);
                    GameWatch.Instance.CoroutineTip = TFMgr.Get("放点") + plant.ThingName;
                    yield return new WaitUntil(() =>
                    {
                        for (int j = 1; j < GridMgr.Inst.GridCount; j++)
                        {
                            TerrainMakeData tt = MGDM.GetGridData(j);

                            if (tt.terrain.CheckVaild(plant.Plant.SowPlaceKind) && tt.terrain.Fertility > plant.Plant.FertilityMin && tt.terrain.TagData.CheckTagString(plant.Plant.SowPlaceTag))
                            {
                                float ml = map.Ling.GetLing(j);

                                if (data.LoveLing == 0)
                                {
                                    ml = 0;
                                }

                                float v = World.RandomRange(0, 1000f);
                                // The chance grows with fertility and ling. With Param 5,
                                // Fertility 1 and ling 100, the limit is 5 × (1 + 1 + 1) = 15 out
                                // of 1000, about 1.5 percent. With LoveLing 0, ling is ignored.
                                if (v <= data.Param * (1 + tt.terrain.Fertility + ml * 0.01f))
                                {
                                    // With non-negative ling, 100 + ml / 5 is at least 100, so
                                    // growth is the draw between 10 × Fertility and 100.
                                    MGDM_Plant.SetGridData(j, new TerrainPlantData { name = data.PlantName, growpogress = Mathf.Min(100 + ml / 5, World.RandomRange(10 * tt.terrain.Fertility, 100)) });
                                }
                            }
                        }
                        return true;
                    });
                }
                else if (data.Type == g_emBiomePlaceType.Cluster)
                {
                    ThingDef plant = ThingMgr.Instance.GetDef(g_emThingType.Plant, data.PlantName);
                    GameWatch.Instance.CoroutineTip = TFMgr.Get("播种") + plant.ThingName;
                    yield return new WaitUntil(() =>
                    {
                        // Places half of Param as clusters anywhere, then the other half centred
                        // on ling cells.
                        PutPlant(data.PlantName, (int)(data.Param / 2), map);
                        return true;
                    });
                    GameWatch.Instance.CoroutineTip = plant.ThingName + TFMgr.Get("成长");
                    yield return new WaitUntil(() =>
                    {
                        PutPlant(data.PlantName, (int)(data.Param / 2), map, true);
                        return true;
                    });
                }
                else if (data.Type == g_emBiomePlaceType.Replace)
                {
                    GException.G_Assert(false);
                }
            }
            GameWatch.Instance.CoroutineTip = TFMgr.Get("推演万物生长");
            yield return new WaitUntil(() =>
            {
                // Walks cells from the highest key down to 1 and skips any cell with no planned
                // plant.
                for (int i = GridMgr.Inst.GridCount - 1; i > 0; i--)
                {
                    TerrainPlantData data = MGDM_Plant.GetGridData(i);
                    if (data == null)
                    {
                        continue;
                    }
                    ThingDef vd = ThingMgr.Instance.GetDef(g_emThingType.Plant, data.name);
                    // A high plant planned inside the born area is dropped unless the 0 to 100
                    // draw comes out at 1 or less.
                    if (vd.Plant.Kind == g_emPlantKind.HighPlant && map.BornSpace.Contains(i) && World.RandomRange(0, 100) > 1)
                    {
                        continue;
                    }
                    // The thing is created at key 0 and moved to its cell by SetPostion at the
                    // end, after its progress and glow are set.
                    PlantThing plant = ThingMgr.Instance.AddPlantThing(0, data.name, map);
                    if (!string.IsNullOrEmpty(plant.def.Plant.GlowTexPath))
                    {
                        // A plant can glow only if it has a glow texture. High plants glow with a
                        // 5 percent chance anywhere; low plants glow with a 30 percent chance only
                        // on ling soil.
                        if (plant.def.Plant.Kind == g_emPlantKind.HighPlant && World.RandomRate(0.05f))
                        {
                            plant.GlowPlant = true;
                            plant.AddLing(100f);
                        }
                        if (plant.def.Plant.Kind == g_emPlantKind.LowPlant && MGDM.GetGridData(i).terrain == lingsoil && World.RandomRate(0.3f))
                        {
                            plant.GlowPlant = true;
                            plant.AddLing(100f);
                        }
                    }
                    plant.GrowProgress = data.growpogress;
                    // Nine in ten high plants start fully grown, whatever their planned growth.
                    if (plant.def.Plant.Kind == g_emPlantKind.HighPlant && World.RandomRate(0.9f))
                    {
                        plant.GrowProgress = 100f;
                    }
                    if (plant.GrowProgress == 100)
                    {
                        plant.HarvestProgress = World.RandomRange(50, 100f);
                    }

                    // The higher the planned growth, the likelier a harvestable plant starts
                    // ready. With growth 60 the draw spans 60 to 200, and about 100 / 140, roughly
                    // 71 percent, lands above 100.
                    if (plant.def.Harvest.HarvestItems != null && plant.def.Harvest.HarvestItems.Count > 0 && World.RandomRange(data.growpogress, 200) > 100)
                    {
                        plant.GrowProgress = 100;
                        plant.HarvestProgress = 100;
                    }
                    plant.SetPostion(i, false);
                    plant.UpdateSize(false);
                }
                return true;
            });

            yield break;
        }
        /// <summary>
        /// Creates the plan entry on first use and otherwise overwrites its name and growth, so the
        /// last plant set on a cell wins. harvestpogress is never touched here.
        /// </summary>
        private void SetPlant(int key, string plant, float growpogress)
        {
            TerrainPlantData data = MGDM_Plant.GetGridData(key);
            if (data == null)
            {
                data = new TerrainPlantData();
                MGDM_Plant.SetGridData(key, data);
            }
            data.name = plant;
            data.growpogress = growpogress;
        }
        /// <summary>	
        /// PutPlant
        /// </summary>
        /// <param name="name">植物名</param>
        /// <param name="ClusterCount">群落数量</param>
        /// <param name="map">地图</param>
        /// <param name="l">是否在灵源</param>
        private void PutPlant(string name, int ClusterCount, Map map, bool l = false)
        {
            // Places ClusterCount centres of plant name, plus wild members around each one. A
            // centre that fails the sow checks is retried up to 49 times in a row; after that each
            // further failure is skipped, until a success resets err.
            int err = 0;
            ThingDef vd = ThingMgr.Instance.GetDef(g_emThingType.Plant, name);

            List<int> ll = map.Ling.GetAllLing();

            for (int j = 0; j < ClusterCount; j++)
            {
                int key = 0;
                if (l)
                {
                    // With l set, centres are drawn from map.Ling.GetAllLing; otherwise they are
                    // drawn from any key from 1 upward.
                    key = ll[World.RandomRange(0, ll.Count)];
                }
                else
                {
                    key = World.RandomRange(1, GridMgr.Inst.GridCount);
                }

                TerrainMakeData tt = MGDM.GetGridData(key);

                if (!tt.terrain.CheckVaild(vd.Plant.SowPlaceKind) || tt.terrain.Fertility <= vd.Plant.FertilityMin || !tt.terrain.TagData.CheckTagString(vd.Plant.SowPlaceTag))
                {
                    err += 1;
                    if (err < 50)
                    {
                        j -= 1;
                    }
                    continue;
                }
                err = 0;
                // With HarvestValueMin 1 and Fertility 1, growth is drawn from 60 to 100 and
                // capped at 100.
                SetPlant(key, vd.Name, Mathf.Min(100, World.RandomRange(vd.Harvest.HarvestValueMin * 50 + 10 * tt.terrain.Fertility, 100)));

                if (vd.Plant.WildClusterRadius > 0)
                {
                    List<int> llg = GridMgr.Inst.GetAroundGrid(key, vd.Plant.WildClusterRadius, false);
                    for (int i = 0; i < World.RandomRange(vd.Plant.WildClusterSizeRangemin, vd.Plant.WildClusterSizeRangemax); i++)
                    {
                        int aa = llg[World.RandomRange(0, llg.Count)];
                        TerrainMakeData tt2 = MGDM.GetGridData(aa);
                        // Members only need positive fertility, not fertility above FertilityMin.
                        // Their growth uses the centre cell's fertility. Failed members are
                        // skipped without retry.
                        if (!tt2.terrain.CheckVaild(vd.Plant.SowPlaceKind) || tt2.terrain.Fertility <= 0 || !tt2.terrain.TagData.CheckTagString(vd.Plant.SowPlaceTag))
                        {
                            continue;
                        }
                        SetPlant(aa, vd.Name, Mathf.Min(100, World.RandomRange(vd.Harvest.HarvestValueMin * 50 + 10 * tt.terrain.Fertility, 100)));
                    }
                }
            }
        }

        public void ApplyData()
        {
        }
        #endregion

        /// <summary>
        /// Starts at a random index in m_lisMineDir and follows consecutive path entries for size
        /// steps. It jumps to a new random index whenever it runs past the end. On each step it
        /// paints one random neighbour of the path cell, if con allows it. Finally it thickens the
        /// line with a width-w rim at a 4 percent chance.
        /// </summary>
        private void RandomLineFromMineDir(int w, int size, TerrainDef def, Func<TerrainMakeData, bool> con = null)
        {
            int index = World.RandomRange(0, m_lisMineDir.Count);
            for (int i = 0; i < size; i++)
            {
                if (index >= m_lisMineDir.Count)
                {
                    index = World.RandomRange(0, m_lisMineDir.Count);
                }
                int key = m_lisMineDir[index];
                index += 1;
                List<int> b = GridMgr.Inst.GetNeighbor(key);
                key = b[World.RandomRange(0, b.Count)];
                TerrainMakeData data = MGDM.GetGridData(key);
                if (con == null || con(data))
                {
                    data.terrain = def;
                }
            }
            OutLine(def, def, w, 4, 0, con);
        }
        /// <summary>
        /// Builds a wandering line of size steps. Each step moves one cell in direction dir and
        /// then jitters x and y. Off-grid results pick a new direction, and cells failing con are
        /// skipped without moving, so the line can be shorter than size. All collected cells,
        /// including the random start, are painted, then thickened with a 60 percent rim and filled
        /// by Optimize.
        /// </summary>
        private void RandomLine(int w, int size, TerrainDef def, Func<TerrainMakeData, bool> con = null)
        {
            List<int> lisCache = new List<int>();
            int x = World.RandomRange(0, Width);
            int y = World.RandomRange(0, Height);
            lisCache.Add(GridMgr.Inst.P2Key(x, y));
            int dir = World.RandomRange(1, 8);
            for (int i = 0; i < size; i++)
            {
                int gd = GridMgr.Inst.GetGrid(x, y, (g_emGridDir)dir);
                int[] xyd = GridMgr.Inst.Key2P(gd);
                xyd[0] += World.RandomRange(-1, 1);
                xyd[1] += World.RandomRange(-1, 1);
                gd = GridMgr.Inst.P2Key(xyd[0], xyd[1]);
                if (!MGDM.IsVaild(gd))
                {
                    dir = World.RandomRange(1, 8);
                    continue;
                }
                TerrainMakeData data = MGDM.GetGridData(gd);
                if (data != null && con != null)
                {
                    if (!con(data)) continue;
                }
                lisCache.Add(gd);
                GridMgr.Inst.Key2P(gd, out x, out y);
            }
            for (int i = 0; i < lisCache.Count; i++)
            {
                MGDM.GetGridData(lisCache[i]).terrain = def;
            }
            OutLine(def, def, w, 60, 0, con);
            Optimize(def, 3, 9, 1, con);
        }
        /// <summary>
        /// Creates a new entry for every key from 0, setting key so GetCount can use it. Any
        /// earlier plan is discarded.
        /// </summary>
        private void Fill(TerrainDef def)
        {
            for (int i = 0; i < GridMgr.Inst.GridCount; i++)
            {
                MGDM.SetGridData(i, new TerrainMakeData { terrain = def, key = i });
            }
        }
        /// <summary>
        /// Failed draws are not retried, and a repeated position still uses up a draw, so fewer
        /// than count cells may change.
        /// </summary>
        private void RandomFill(TerrainDef v, int count, Func<TerrainMakeData, bool> con = null)
        {
            for (int i = 0; i < count; i++)
            {
                int x = World.RandomRange(0, Width);
                int y = World.RandomRange(0, Height);
                TerrainMakeData data = MGDM.GetGridData(x, y);
                if (con == null || con(data))
                {
                    data.terrain = v;
                }
            }
        }
        /// <summary>
        /// Unlike RandomFill, this paints with no condition. It returns the key so Make can store
        /// it as the born centre.
        /// </summary>
        private int BornSpaceRandomFill(TerrainDef v)
        {
            int x = World.RandomRange(Width / 10 * 4, Width / 10 * 7);
            int y = World.RandomRange(Height / 10 * 6, Height / 10 * 7);
            TerrainMakeData data = MGDM.GetGridData(x, y);
            data.terrain = v;
            return GridMgr.Inst.P2Key(x, y);
        }
        /// <summary>
        /// 随机生成与扩张
        /// </summary>
        /// <param name="def">地表类型</param>
        /// <param name="randomcount">随机生成数量</param>
        /// <param name="expandcount">扩张次数</param>
        /// <param name="expandLv">扩张值</param>
        /// <param name="optimisedLv">优化值</param>
        /// <param name="optimisedcount">优化上限</param>
        /// <param name="con">生成条件</param>
        /// <param name="econ">扩张条件，为空时同生成条件</param>
        public void RandomAndExpand(TerrainDef def, int randomcount, int expandcount = 3, int expandLv = 30, int optimisedLv = 5
            , int optimisedcount = 3, Func<TerrainMakeData, bool> con = null, Func<TerrainMakeData, bool> econ = null)
        {
            // With no separate expansion condition, the seeding condition also controls growth and
            // the final Optimize.
            if (econ == null)
            {
                econ = con;
            }
            // At least one seed is always attempted, even when a caller's draw yields 0 or a
            // negative count.
            randomcount = Mathf.Max(1, randomcount);
            RandomFill(def, randomcount, con);
            // Cells are repainted during the scan, so a neighbour painted ahead of the scan
            // position can expand again in the same pass, and growth leans in the scan direction.
            // The direction switches on every pass.
            bool updatenext = true;
            for (int i = 0; i < expandcount; i++)
            {
                if (updatenext)
                {
                    for (int y = 0; y < GridMgr.Inst.GridCount; y++)
                    {
                        TerrainMakeData data = MGDM.GetGridData(y);
                        // A cell of def expands into all its allowed neighbours at once, with
                        // roughly an expandLv percent chance; 30 means about three in ten cells of
                        // def spread per pass.
                        if (data.terrain == def && World.RandomRange(0, 100) <= expandLv)
                        {
                            List<int> keys = GridMgr.Inst.GetNeighbor(y);
                            for (int j = 0; j < keys.Count; j++)
                            {
                                TerrainMakeData data1 = MGDM.GetGridData(keys[j]);
                                if (econ != null && !econ(data1))
                                {
                                    continue;
                                }
                                data1.terrain = def;
                            }
                        }
                    }
                    updatenext = false;
                }
                else
                {
                    for (int y = GridMgr.Inst.GridCount - 1; y >= 0; y--)
                    {
                        TerrainMakeData data = MGDM.GetGridData(y);
                        if (data.terrain == def && World.RandomRange(0, 100) <= expandLv)
                        {
                            List<int> keys = GridMgr.Inst.GetNeighbor(y);
                            for (int j = 0; j < keys.Count; j++)
                            {
                                TerrainMakeData data1 = MGDM.GetGridData(keys[j]);
                                if (econ != null && !econ(data1))
                                {
                                    continue;
                                }
                                data1.terrain = def;
                            }
                        }
                    }
                    updatenext = true;
                }
            }
            // optimisedLv becomes the lower and optimisedcount the upper neighbour bound for a
            // single Optimize pass. optimisedLv 0 skips it.
            if (optimisedLv > 0)
                Optimize(def, optimisedLv, optimisedcount, 1, econ);

        }

        /// <summary>
        /// 进行优化
        /// </summary>
        /// <param name="def">地表类型</param>
        /// <param name="optimisedmin">周围同类数量下限</param>
        /// <param name="optimisedmax">周围同类数量上限</param>
        /// <param name="maxcount">迭代次数</param>
        /// <param name="con">更新条件</param>
        private void Optimize(TerrainDef def, int optimisedmin = 3, int optimisedmax = 9, int maxcount = 1, Func<TerrainMakeData, bool> con = null)
        {
            // Each iteration first collects every cell whose count of def within radius 1 lies in
            // [optimisedmin, optimisedmax] and that passes con. It then paints them all, so cells
            // painted in one pass do not change the counts within that same pass.
            for (int i = 0; i < maxcount; i++)
            {
                // updatenext is reset on every iteration, and both branches scan forward in the
                // same way.
                bool updatenext = true;
                List<int> keys = new List<int>();
                if (updatenext)
                {
                    for (int y = 0; y < GridMgr.Inst.GridCount; y++)
                    {
                        TerrainMakeData data = MGDM.GetGridData(y);
                        int f = GetCount(y, 1, def);
                        if (f >= optimisedmin && f <= optimisedmax)
                        {
                            if (con == null || con(data))
                                keys.Add(y);
                        }
                    }
                    updatenext = false;
                }
                else
                {
                    for (int y = 0; y < GridMgr.Inst.GridCount; y++)
                    {
                        TerrainMakeData data = MGDM.GetGridData(y);
                        int f = GetCount(y, 1, def);
                        if (f >= optimisedmin && f <= optimisedmax)
                        {
                            if (con == null || con(data))
                                keys.Add(y);
                        }
                    }
                    updatenext = true;
                }
                for (int y = 0; y < keys.Count; y++)
                {
                    MGDM.GetGridData(keys[y]).terrain = def;
                }
            }
        }


        /// <summary>
        /// Paints line onto the cells that DoAroundKey reports within w of every cell of def. The
        /// sources are collected before any painting, so cells painted in this call do not act as
        /// sources, even when line equals def. Key 0 is never a source.
        /// </summary>
        private void OutLine(TerrainDef def, TerrainDef line, int w = 1, int lv = 100, int maxcount = 0, Func<TerrainMakeData, bool> con = null)
        {
            List<int> keys = new List<int>();
            for (int y = GridMgr.Inst.GridCount - 1; y > 0; y--)
            {
                TerrainMakeData data = MGDM.GetGridData(y);
                if (data.terrain == def)
                {
                    keys.Add(y);
                }
            }
            for (int i = 0; i < keys.Count; i++)
            {
                GridMgr.Inst.DoAroundKey(keys[i], w, (int index, int node) =>
                {

                    // Each reported cell is skipped when the 0 to 100 draw exceeds lv. With lv 100
                    // no cell is skipped.
                    if (World.RandomRange(0, 100) > lv)
                    {
                        return true;
                    }
                    TerrainMakeData data1 = MGDM.GetGridData(node);
                    if (con == null || con(data1))
                    {
                        data1.terrain = line;
                        // maxcount is shared across all sources. Starting from 0, the first paint
                        // takes it to -1 and it never returns to 0, so 0 means no limit. A
                        // positive start returns false to DoAroundKey once it reaches 0.
                        maxcount -= 1;
                        if (maxcount == 0)
                        {
                            return false;
                        }
                    }
                    return true;
                });
            }
        }
        private int GetCount(TerrainMakeData data, int r, TerrainDef def = null, Func<TerrainMakeData, bool> con = null)
        {
            return GetCount(data.key, r, def, con);
        }
        /// <summary>
        /// Counts the cells from GetAroundGrid(key, r, false) that hold def, or all of them when
        /// def is null, and that pass con if one is given.
        /// </summary>
        private int GetCount(int key, int r, TerrainDef def = null, Func<TerrainMakeData, bool> con = null)
        {
            int i = 0;
            List<int> keys = GridMgr.Inst.GetAroundGrid(key, r, false);
            for (int j = 0; j < keys.Count; j++)
            {
                int q = keys[j];
                TerrainMakeData data = MGDM.GetGridData(q);
                if (def == null || data.terrain == def)
                {
                    if (con == null || con(data))
                    {
                        i += 1;
                    }
                }
            }
            return i;
        }
    }
}
