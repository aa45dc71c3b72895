/*
 * Provides a GM debug menu and a debug overlay. InitMenu builds Roots, a tree of GM_MenuData whose
 * leaves run actions such as dropping items, firing events, starting weather, testing stories or
 * skipping a day, and Init hands that same list to Wnd_GM. ShowMenu draws the roots and the open
 * branch, and ShowChild tracks which branch is open. GameStart spawns test buildings, plants and
 * items on a fresh test map, while OnGUI prints details of the grid under the mouse when ShowDebug
 * is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using ObnoVo.Fight;
namespace ObnoVo
{
	public class TestManager : IManagerModule
	{
		private ItemThing item;
		private PlantThing grass;
		private AreaBase area;
		private BuildingThing building;
		private Npc npc;
		private Npc npc2;
		private Npc npc3;
		private Npc npc4;
		private Thing atktarget;
		/// <summary>
		/// Each entry is an item def name, optionally followed by a colon and a count.
		/// </summary>
		private string[] BeginItems = new string[]
		{
			"Item_RoughWoodBlock",
			"Item_IronBlock:20",
			"Item_Water:40",
			"Item_Cake:40",
			"Item_GrayRock:20",
			"Item_Healroot:10"
		};
		/// <summary>
		/// Both lists are empty, so GameStart's building and plant loops place nothing until names
		/// are added.
		/// </summary>
		private string[] TestBuilding = new string[0];
		private string[] TestPlant = new string[0];
		public List<GM_MenuData> Roots = new List<GM_MenuData>();
		private GM_MenuData CurMenuData;
		private int CurMenuDataIndex;
		private bool showdebug;
		private Vector2 Scroll;
		private NpcBodyData.NpcDamage d1;
		private NpcBodyData.NpcDamage d2;
		private string lastplace;
		private string laststory;
		/// <summary>
		/// Clicking the open entry again closes it and resets the index to 0; any other entry
		/// becomes the open one. obj must be a boxed int, or the cast throws.
		/// </summary>
		private void ShowChild(GM_MenuData md, object obj)
		{
			if (this.CurMenuData == md)
			{
				this.CurMenuData = null;
				this.CurMenuDataIndex = 0;
				return;
			}
			this.CurMenuData = md;
			this.CurMenuDataIndex = (int)obj;
		}
		public override void Init()
		{
			this.InitMenu();
			// Wnd_GM gets the same list object that InitMenu has just filled.
			Wnd_GM.Instance.Roots = this.Roots;
			GM_MenuData gM_MenuData = new GM_MenuData("刷道具", null);
		}
		public void GameStart()
		{
			WorldMgr instance = WorldMgr.Instance;
			// Spawning only happens for a game that was not loaded and that uses the test map, so
			// loading a save adds nothing.
			if (!GameMain.Instance.LoadGame && GameMain.Instance.TestMap && !GameMain.Instance.LoadGame)
			{
				string[] testBuilding = this.TestBuilding;
				for (int i = 0; i < testBuilding.Length; i++)
				{
					string def = testBuilding[i];
					BuildingThing item = ThingMgr.Instance.AddBuildingThing(instance.curWorld.map.RandomBronGrid(), def, instance.curWorld.map, null, g_emThingDir.Down, g_emFightCamp.None, null, false);
					// BuildFinish is called on each new building so that it starts out finished.
					item.BuildFinish(false);
				}
				string[] testPlant = this.TestPlant;
				for (int i = 0; i < testPlant.Length; i++)
				{
					string def2 = testPlant[i];
					PlantThing plantThing = ThingMgr.Instance.AddPlantThing(instance.curWorld.map.RandomBronGrid(), def2, instance.curWorld.map);
					plantThing.GrowProgress = 100f;
					plantThing.HarvestProgress = 99f;
					plantThing.Draw();
				}
				if (GameMain.Instance.TestItem)
				{
					Dictionary<string, ThingDef> dictionary = ThingMgr.Instance.m_mapThingDefs[2];
					foreach (KeyValuePair<string, ThingDef> current in dictionary)
					{
						ThingDef value = current.Value;
						// Defs whose names end in Base are skipped. Every other item is dropped as
						// one stack of its MaxStack on a random spawn grid.
						if (!value.Name.EndsWith("Base"))
						{
							ThingDef def3 = ThingMgr.Instance.GetDef(g_emThingType.Item, value.Name, false);
							WorldMgr.Instance.curWorld.map.DropItems(value.Name, null, def3.MaxStack, WorldMgr.Instance.curWorld.map.RandomBronGrid(), true, true, 0f, -1f, false);
						}
					}
				}
			}
		}
		public override void Destroy()
		{
		}
		private void ShowMenu()
		{
			// Root buttons sit in a column at x 200, 25 pixels apart: root 0 at y 0, root 3 at y
			// 75, each 80 by 20.
			float num = 200f;
			float num2 = 0f;
			for (int i = 0; i < this.Roots.Count; i++)
			{
				GM_MenuData gM_MenuData = this.Roots[i];
				if (GUI.Button(new Rect(num, num2 + (float)i * 25f, 80f, 20f), gM_MenuData.name))
				{
					if (gM_MenuData.Action != null)
					{
						gM_MenuData.Action(gM_MenuData);
					}
					else
					{
						// A root with no Action opens or closes its child list; the index passed
						// is its position among the roots.
						this.ShowChild(gM_MenuData, i);
					}
				}
			}
			// Only one branch shows at a time. Clicking a child that has no Action makes that
			// child the open entry, so its list replaces its parent's list.
			if (this.CurMenuData != null && this.CurMenuData.Childs != null)
			{
				this.Scroll = GUILayout.BeginScrollView(this.Scroll, new GUILayoutOption[0]);
				for (int i = 0; i < this.CurMenuData.Childs.Count; i++)
				{
					GM_MenuData gM_MenuData2 = this.CurMenuData.Childs[i];
					if (GUILayout.Button(gM_MenuData2.name, new GUILayoutOption[0]))
					{
						if (gM_MenuData2.Action != null)
						{
							gM_MenuData2.Action(gM_MenuData2);
						}
						else
						{
							this.ShowChild(gM_MenuData2, i);
						}
					}
				}
				GUILayout.EndScrollView();
			}
		}
		public void OnGUI()
		{
			// Nothing is drawn unless ShowDebug is on. The day, hour and frame line always shows,
			// but the grid lines need the mouse over a valid grid key.
			if (GameMain.Instance.ShowDebug)
			{
				int mouseGridKey = UI_WorldLayer.Instance.MouseGridKey;
				Map map = WorldMgr.Instance.curWorld.map;
				GUILayout.BeginArea(new Rect(200f, 0f, 500f, 500f));
				GUILayout.Label("Days:" + WorldMgr.Instance.curWorld.DayCount + " Hour:" + WorldMgr.Instance.curWorld.DayHour + "Frame:" + WorldMgr.Instance.curWorld.FrameCount, new GUILayoutOption[0]);
				if (map.KeyVaild(mouseGridKey))
				{
					GUILayout.Label(GameMain.Instance.GetFPS() + " LockScore:" + SchoolMgr.Instance.UnLockScore + " Food:" + World.Instance.Warehouse.FoodCount, new GUILayoutOption[0]);
					GUILayout.Label(mouseGridKey + " W:" + map.CheckGridWalkAble(mouseGridKey, false, false) + " FW:" + map.CheckGridWalkAble(mouseGridKey, true, false) + " Cost:" + map.GetNodeWalkCost(mouseGridKey, false) + " FCost:" + map.GetNodeWalkCost(mouseGridKey, true) + " Lock:" + map.Effect.GetEffect(mouseGridKey, g_emMapEffectKind.MoveLock, 0f, false), new GUILayoutOption[0]);
					GUILayout.Label(string.Concat(new object[]
					{
						"PathFlag:",
						map.pathTouchFog.GetFlagNodeKey(mouseGridKey),
						map.CheckDatakeyWalkAbleFog(mouseGridKey),
						",",
						map.pathTouch.GetFlagNodeKey(mouseGridKey),
						map.CheckDatakeyWalkAble(mouseGridKey)
					}), new GUILayoutOption[0]);
					GUILayout.Label(GridMgr.Inst.Key2P(mouseGridKey)[0] + "," + GridMgr.Inst.Key2P(mouseGridKey)[1], new GUILayoutOption[0]);
					string format = "季节:{0} 温度:{1:N2} 光照:{2}%";
					g_emSeason data = map.World.Weather.GetSeason();
					GUILayout.Label(string.Format(format, data.ToString(), map.GetTemperature(mouseGridKey), map.GetLight(mouseGridKey)), new GUILayoutOption[0]);
					GUILayout.Label(string.Format("美观:{0:N2} 平美:{1:N2} 雪:{2} HOT:{3}", new object[]
					{
						map.GetBaseBeauty(mouseGridKey),
						map.GetBeauty(mouseGridKey, true),
						map.Snow.GetSnow(mouseGridKey),
						map.IsHotPoint(mouseGridKey)
					}), new GUILayoutOption[0]);
					byte fogValue = MapRender.Instance.Fog.GetFogValue(UI_WorldLayer.Instance.MousePostion);
					GUILayout.Label(fogValue.ToString(), new GUILayoutOption[0]);
					string text = string.Empty;
					// GetElement fills seven slots by ref. The loop reads slots None through Tu by
					// enum value, so those values must stay below 7.
					float[] array = new float[7];
					map.GetElement(mouseGridKey, ref array);
					float[] elementProportion = map.GetElementProportion(mouseGridKey);
					for (g_emElementKind kind = g_emElementKind.None; kind <= g_emElementKind.Tu; kind++)
					{
						float elementPower = map.GetElementPower(mouseGridKey, kind);
						// Proportion and power print as percentages; a proportion of 0.25 shows as
						// 25.00%.
						text += string.Format("{0}:{1:N2}% {2:N2}% {3}|", new object[]
						{
							kind,
							elementProportion[(int)kind] * 100f,
							elementPower * 100f,
							array[(int)kind]
						});
					}
					// The placeholders are out of argument order: the terrain name ({3}) prints
					// first, then fertility, ling, LA and the element text.
					GUILayout.Label(string.Format("地表:{3}\n肥沃:{0} 灵气:{1} LA:{4}\n五行:{2}", new object[]
					{
						map.GetFertility(mouseGridKey),
						map.GetLing(mouseGridKey),
						text,
						map.Terrain.GetTerrain(mouseGridKey).Name,
						map.Effect.GetEffect(mouseGridKey, g_emMapEffectKind.LingAddion, 0f, false)
					}), new GUILayoutOption[0]);
					// The room line appears only when the grid lies in a Room area.
					AreaRoom areaRoom = AreaMgr.Instance.CheckArea(mouseGridKey, "Room") as AreaRoom;
					if (areaRoom != null)
					{
						GUILayout.Label(string.Format("房间: ID:{0} 大小:{1} 墙:{2} 门:{3} 美观:{4} 室温:{5}", new object[]
						{
							areaRoom.ID,
							areaRoom.m_lisGrids.Count,
							areaRoom.m_lisWalls.Count,
							areaRoom.IsConnected,
							areaRoom.BeautyValue,
							areaRoom.Temperature
						}), new GUILayoutOption[0]);
					}
					GUILayout.Label(World.Instance.Warehouse.GetGroundDEBUG(), new GUILayoutOption[0]);
				}
				GUILayout.EndArea();
			}
		}
		public override void Step(float dt)
		{
			base.Step(dt);
		}
		/// <summary>
		/// GM menu: drop an item, fire an event, begin a weather, run a map story, skip a day, debug overlay.
		/// </summary>
		private void InitMenu()
		{
			// Clearing first stops a repeated call from adding each root twice.
			this.Roots.Clear();
			GM_MenuData items = new GM_MenuData("刷道具", null) { Childs = new List<GM_MenuData>() };
			foreach (ThingDef def in ThingMgr.Instance.m_mapThingDefs[(int)g_emThingType.Item].Values)
			{
				if (!def.Name.EndsWith("Base"))
				{
					// Each lambda captures its own def, because a foreach variable is fresh for
					// each iteration in C# 5 and later.
					items.Childs.Add(new GM_MenuData(def.Name, delegate(GM_MenuData md)
					{
						Map map = World.Instance.map;
						// A manual is written by the random machine, as the data's drops write it.
						if (def.Item.Lable == g_emItemLable.Esoterica)
						{
							map.DropItem(ItemRandomMachine.RandomItem(g_emItemLable.Esoterica), map.RandomBronGrid());
						}
						else
						{
							// Any other item drops one of the def named by the menu entry, on a
							// random spawn grid.
							map.DropItems(md.name, null, 1, map.RandomBronGrid(), true, true, 0f, -1f, false);
						}
					}));
				}
			}
			this.Roots.Add(items);
			GM_MenuData events = new GM_MenuData("事件", null) { Childs = new List<GM_MenuData>() };
			ModsMgr.Instance.LoadTable("Settings/World/Events/", delegate(KTabObject tab, int index, string filepath)
			{
				// Data rows start at row 3. Rows with ID 0 are skipped, and the ID text becomes
				// the entry name, which is parsed back on click.
				for (int i = 3; i <= tab.Row; i++)
				{
					int id = tab.GetValue<int>(i, "ID", 0);
					if (id != 0)
					{
						events.Childs.Add(new GM_MenuData(id.ToString(), delegate(GM_MenuData md)
						{
							GameEventMgr.Instance.TriggerEvent(int.Parse(md.name));
						}));
					}
				}
			}, "*.txt");
			this.Roots.Add(events);
			GM_MenuData weathers = new GM_MenuData("天气", null) { Childs = new List<GM_MenuData>() };
			// The first weather entry clears all weather instead of starting one.
			weathers.Childs.Add(new GM_MenuData("晴", delegate(GM_MenuData md)
			{
				World.Instance.Weather.ClearAllWeather();
			}));
			ModsMgr.Instance.LoadXmlDefs("Settings/Weather", delegate(WeatherDefs defs, int flag)
			{
				foreach (WeatherDef def in defs.Weathers)
				{
					weathers.Childs.Add(new GM_MenuData(def.Name, delegate(GM_MenuData md)
					{
						// Each of the other entries starts the weather named by its def.
						World.Instance.Weather.BeginWeather(md.name, true, 0, true);
					}));
				}
			}, "*.xml");
			this.Roots.Add(weathers);
			GM_MenuData stories = new GM_MenuData("剧情", null) { Childs = new List<GM_MenuData>() };
			foreach (string name in MapStoryMgr.Instance.StoryNames)
			{
				stories.Childs.Add(new GM_MenuData(name, delegate(GM_MenuData md)
				{
					this.laststory = md.name;
					List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
					// The story runs on the first active player NPC, or on null when there is
					// none, together with the last stored place.
					MapStoryMgr.Instance.TestStory(this.laststory, npcs.Count > 0 ? npcs[0] : null, this.lastplace);
				}));
			}
			this.Roots.Add(stories);
			this.Roots.Add(new GM_MenuData("跳过一天", delegate(GM_MenuData md)
			{
				// Adds one day's worth of seconds to the world's total time.
				World.Instance.TolSecond += World.DaySecond;
			}));
			this.Roots.Add(new GM_MenuData("调试信息", delegate(GM_MenuData md)
			{
				// Toggles the flag that OnGUI checks before it draws the overlay.
				GameMain.Instance.ShowDebug = !GameMain.Instance.ShowDebug;
			}));
		}
	}
}
