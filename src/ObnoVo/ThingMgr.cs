/*
 * Loads every thing def from the mod XML files, merges each def over its Parent chain, and files
 * the results by thing type and name. It then owns every live thing of the world. Each thing is
 * held twice: once in an ID dictionary and once in a per-type list. Register, RemoveThing and
 * LoadSaveData keep the two in step. IDs come from one counter, which is saved with the things so
 * that loaded games keep counting from where they stopped. World drives Step and Render. Loading a
 * game needs LoadSaveData first and AfterLoad once World.Instance.map exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.Fight;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Holds the thing defs (Settings/ThingDef/*.xml) and every thing of the world: creates,
	/// finds, steps, removes and saves them. World.Step steps the things.
	/// </summary>
	public class ThingMgr : IManagerModule
	{
		/// <summary>
		/// Set by Init, and cleared by Destroy only while it still points at this manager.
		/// </summary>
		public static ThingMgr Instance { get; private set; }
		/// <summary>
		/// Filled at the end of Init. It is null, with an error logged, when no def named
		/// Item_RoughWoodBlock exists.
		/// </summary>
		public static ThingDef WoodDef;

		/// <summary>
		/// Defs by (int)g_emThingType, then by name.
		/// </summary>
		public Dictionary<string, ThingDef>[] m_mapThingDefs;
		private Dictionary<string, ArtItemDef> m_mapArtItems = new Dictionary<string, ArtItemDef>();
		private Dictionary<string, ThingDefs.PhysicalLableDef> m_mapPhysicalLables = new Dictionary<string, ThingDefs.PhysicalLableDef>();
		private List<ThingDefs.SpecialNameDef> m_lisSpecialNames = new List<ThingDefs.SpecialNameDef>();
		/// <summary>
		/// Holds the same things as m_lisThings, keyed by ID for FindThingByID.
		/// </summary>
		private Dictionary<int, Thing> m_mapThings = new Dictionary<int, Thing>();
		private List<Thing>[] m_lisThings;
		/// <summary>
		/// The last ID handed out. It is pre-incremented, so the first thing gets 1.
		/// </summary>
		private int m_nThingID;
		/// <summary>
		/// The index of the npc that last got a job search. It wraps around the npc list.
		/// </summary>
		private int m_nJobTurn;
		public const int JobSearchPerStep = 5;

		public override void Init()
		{
			Instance = this;
			// Both arrays get one slot for each type value from 0 to CMD, and every def and thing
			// is indexed by its Type.
			m_mapThingDefs = new Dictionary<string, ThingDef>[(int)g_emThingType.CMD + 1];
			m_lisThings = new List<Thing>[(int)g_emThingType.CMD + 1];
			for (int i = 0; i < m_mapThingDefs.Length; i++)
			{
				m_mapThingDefs[i] = new Dictionary<string, ThingDef>();
				m_lisThings[i] = new List<Thing>();
			}
			var all = new Dictionary<string, ThingDef>();
			// The callback runs once for each def file. A def name seen again overwrites the
			// earlier def, whereas special names are appended, so repeated entries all stay in the
			// list.
			ModsMgr.Instance.LoadXmlDefs<ThingDefs>("Settings/ThingDef", (defs, flag) =>
			{
				if (defs.Things != null)
				{
					foreach (var d in defs.Things)
					{
						all[d.Name] = d;
					}
				}
				if (defs.ArtItems != null)
				{
					foreach (var d in defs.ArtItems)
					{
						m_mapArtItems[d.Name] = d;
					}
				}
				if (defs.PhysicalLables != null)
				{
					foreach (var d in defs.PhysicalLables)
					{
						m_mapPhysicalLables[d.Name] = d;
					}
				}
				if (defs.SpecialNames != null)
				{
					m_lisSpecialNames.AddRange(defs.SpecialNames);
				}
			});
			// Texts are applied to the raw defs before any parent chain is resolved.
			ModsMgr.Instance.DoXmlDefsLanguage<ThingDef>("Settings/ThingDef", all);
			var done = new Dictionary<string, ThingDef>();
			foreach (var name in all.Keys)
			{
				// Every name, base defs included, is resolved and indexed under its resolved Type
				// and Name.
				var d = Resolve(name, all, done);
				m_mapThingDefs[(int)d.Type][d.Name] = d;
			}
			KLog.Log(KLogLevel.Default, "Load ThingDef Count:" + all.Count);
			WoodDef = GetDef(g_emThingType.Item, "Item_RoughWoodBlock");
			new CommandMgr().Init();
		}

		/// <summary>
		/// A def laid over its Parent chain, with its tags built.
		/// </summary>
		private ThingDef Resolve(string name, Dictionary<string, ThingDef> all, Dictionary<string, ThingDef> done)
		{
			ThingDef d;
			// A def reached earlier, either directly or as someone's parent, is returned as
			// already merged, so a shared parent is merged only once.
			if (done.TryGetValue(name, out d))
			{
				return d;
			}
			d = all[name];
			// The parent is resolved first, so a chain A→B→C merges B over C and then A over that
			// result. A Parent name that has no def is ignored, and the def is used as it is.
			if (!string.IsNullOrEmpty(d.Parent) && all.ContainsKey(d.Parent))
			{
				d = GameUlt.InheritClass<ThingDef>(d, Resolve(d.Parent, all, done), null);
			}
			// Tags are rebuilt from the merged Tags list, each one with its own level.
			d.TagData = new TagData(null);
			if (d.Tags != null)
			{
				foreach (var t in d.Tags)
				{
					d.TagData.SetTag(t.Name, t.Level);
				}
			}
			done[name] = d;
			return d;
		}

		public override void Destroy()
		{
			foreach (var t in new List<Thing>(m_mapThings.Values))
			{
				t.ClearDraw();
			}
			m_mapThings.Clear();
			// Clearing only our own reference keeps a newer manager's Instance in place.
			if (Instance == this)
			{
				Instance = null;
			}
		}

		#region defs

		/// <summary>
		/// The def, or null; a missing name is logged unless check is false.
		/// </summary>
		public ThingDef GetDef(g_emThingType type, string name, bool check = true)
		{
			// A missing name or a negative type returns null without logging.
			if (string.IsNullOrEmpty(name) || (int)type < 0)
			{
				return null;
			}
			ThingDef def;
			// Passing check as false lets callers probe for a name without an error being logged.
			if (!m_mapThingDefs[(int)type].TryGetValue(name, out def) && check)
			{
				KLog.Err(string.Format("No {0} def:{1}", type, name));
			}
			return def;
		}

		private string RandomDefname(Func<ThingDef, bool> con)
		{
			var l = new List<string>();
			foreach (var d in m_mapThingDefs[(int)g_emThingType.Item].Values)
			{
				// Defs without Item data and names ending in "Base" are skipped. Because of that,
				// con runs only where d.Item is non-null.
				if (d.Item != null && !d.Name.EndsWith("Base") && con(d))
				{
					l.Add(d.Name);
				}
			}
			// Returns null when no def matches.
			return l.Count == 0 ? null : l[World.RandomRange(0, l.Count)];
		}

		public string RandomItemDefname(g_emItemLable lable, int minrate = 0, int maxrate = 12)
		{
			// The rate bounds are inclusive at both ends.
			return RandomDefname(d => d.Item.Lable == lable && d.Rate >= minrate && d.Rate <= maxrate);
		}

		public string RandomStuffItemDefname(g_emItemLable lable, int minrate = 0, int maxrate = 12)
		{
			return RandomDefname(d => d.Item.Lable == lable && d.Item.BeMaterial != null && d.Rate >= minrate && d.Rate <= maxrate);
		}

		public string RandomClothDefname(g_emItemLable lable, g_emSeason season)
		{
			// Clothes with Season None fit any season.
			return RandomDefname(d => d.Item.Lable == lable && (d.Item.Season == g_emSeason.None || d.Item.Season == season));
		}

		public ArtItemDef.ArtItemData RandomArtData(string defname)
		{
			ArtItemDef art;
			// Returns null when the name has no art def or the def lists no data.
			if (!m_mapArtItems.TryGetValue(defname, out art) || art.Datas == null || art.Datas.Count == 0)
			{
				return null;
			}
			return art.Datas[World.RandomRange(0, art.Datas.Count)];
		}

		public ThingDefs.PhysicalLableDef GetPhysicalLable(string name)
		{
			ThingDefs.PhysicalLableDef d;
			// Returns null for an unknown name.
			m_mapPhysicalLables.TryGetValue(name, out d);
			return d;
		}

		/// <summary>
		/// The special name an item made of that stuff gets, or null.
		/// </summary>
		public string GetSpecialRandomName(ThingDef def, ThingDef stuff)
		{
			// An entry with an empty Stuff matches items made of any stuff.
			var l = m_lisSpecialNames.FindAll(s => s.Item == def.Name && (string.IsNullOrEmpty(s.Stuff) || s.Stuff == stuff.Name));
			return l.Count == 0 ? null : l[World.RandomRange(0, l.Count)].Name;
		}

		public string GetSpecialNameDesc(string name)
		{
			var s = m_lisSpecialNames.Find(n => n.Name == name);
			return s == null ? null : s.Desc;
		}

		/// <summary>
		/// A treasure name: the source item's name and one of its def's suffixes.
		/// </summary>
		public string RandomFabaoName(ItemThing oitem, g_emPrestigeRank? rank = null)
		{
			string suffix = oitem.def.Item.FabaoSuffix;
			if (string.IsNullOrEmpty(suffix))
			{
				return oitem.GetName();
			}
			var l = suffix.Split(',');
			// A rank limits the pick to the first rank+1 suffixes, clamped between 1 and the
			// count. For suffixes "a,b,c" and a rank whose value is 1, max is 2, so "a" or "b" is
			// picked. With no rank, all suffixes can be picked.
			int max = rank == null ? l.Length : Mathf.Clamp((int)rank.Value + 1, 1, l.Length);
			return oitem.GetName() + l[World.RandomRange(0, max)];
		}

		/// <summary>
		/// Model index of a clothes model for the sex; drawing only.
		/// </summary>
		public int GetClothesModIndex(int modelid, g_emNpcSex sex)
		{
			return modelid;
		}

		public Color[] GetClothesColor(int colorid, g_emNpcSex sex, int index)
		{
			return new Color[] { Color.white, Color.white };
		}

		#endregion

		#region things

		public Thing FindThingByID(int id)
		{
			Thing t;
			m_mapThings.TryGetValue(id, out t);
			return t;
		}

		public List<Thing> GetThingList(g_emThingType type)
		{
			// Returns the live list, not a copy.
			return m_lisThings[(int)type];
		}

		public List<Npc> NpcList
		{
			// Builds a new list on each read.
			get { return m_lisThings[(int)g_emThingType.Npc].ConvertAll(t => (Npc)t); }
		}

		private void Register(Thing t)
		{
			m_mapThings[t.ID] = t;
			m_lisThings[(int)t.ThingType].Add(t);
			if (t.map != null)
			{
				t.map.Things.SetDirty();
			}
		}

		private T NewThing<T>(T t, ThingDef def) where T : Thing
		{
			// Init runs before Register, so ID and ThingType are set when Register files the
			// thing.
			t.Init(++m_nThingID, def);
			Register(t);
			return t;
		}

		public ItemThing AddItemThing(int key, string defname, Map map, int count = 1, bool found = true)
		{
			var def = GetDef(g_emThingType.Item, defname);
			if (def == null)
			{
				return null;
			}
			// A count below 1 is raised to 1.
			var item = NewThing(new ItemThing(map, Mathf.Max(1, count)), def);
			if (found)
			{
				item.FoundMe();
			}
			// A key of 0 or less leaves the item unplaced; AddFaBao and GetNormalWeapon both pass
			// 0.
			if (key > 0)
			{
				item.SetPostion(key);
			}
			return item;
		}

		public ItemThing AddSysEsotericaItem(int key, string name, Map map)
		{
			var e = EsotericaMgr.Instance.GetSysEsoterica(name);
			if (e == null)
			{
				return null;
			}
			var item = AddItemThing(key, "Item_Esoterica", map);
			if (item != null)
			{
				item.InitEsoterica(e);
			}
			return item;
		}

		public ItemThing AddEsotericaItem(int key, int glevel, Map map)
		{
			var e = EsotericaMgr.Instance.RandomEsoterica(glevel);
			if (e == null)
			{
				return null;
			}
			var item = AddItemThing(key, "Item_Esoterica", map);
			if (item != null)
			{
				item.InitEsoterica(e);
			}
			return item;
		}

		/// <summary>
		/// A new treasure refined from mat.
		/// </summary>
		public ItemThing AddFaBao(ItemThing mat, g_emItemLable lable, float ling, float quality, float godrate)
		{
			var fabao = AddItemThing(0, lable == g_emItemLable.FightFabao ? "FightFaBao" : "TreasureFabao", mat.map);
			if (fabao != null)
			{
				fabao.InitFabao(mat, lable, ling, quality, godrate);
			}
			return fabao;
		}

		/// <summary>
		/// The bare-hand weapon of a race: an item that is never on the map.
		/// </summary>
		public ItemThing GetNormalWeapon(string name)
		{
			var w = AddItemThing(0, name, World.Instance.map, 1, false);
			if (w != null)
			{
				w.IsNormalWeapon = true;
			}
			return w;
		}

		public PlantThing AddPlantThing(int key, string defname, Map map)
		{
			var def = GetDef(g_emThingType.Plant, defname);
			if (def == null)
			{
				return null;
			}
			var plant = NewThing(new PlantThing(map), def);
			// Rocks and objects do not grow: they stand whole from the start.
			if (plant.GrowDisable)
			{
				plant.GrowProgress = 100;
			}
			if (key > 0)
			{
				plant.SetPostion(key);
			}
			return plant;
		}

		public BuildingThing AddBuildingThing(int key, string defname, Map map, string stuffname, g_emThingDir dir, g_emFightCamp camp, BuildingThing movefrom = null, bool build = false)
		{
			var def = GetDef(g_emThingType.Building, defname);
			if (def == null)
			{
				return null;
			}
			var b = new BuildingThing(map, dir);
			// The stuff is set before NewThing, so it is in place when Init runs.
			b.StuffDef = GetDef(g_emThingType.Item, stuffname);
			NewThing(b, def);
			b.SetCamp(camp);
			b.SetPostion(key);
			// There are three start states. A moved building waits to be moved here, a building is
			// finished at once when build or QuickBuild is set, and otherwise it waits for
			// materials.
			if (movefrom != null)
			{
				b.ChangeState(g_emBuildingState.WaitMoveHere);
			}
			else if (build || GameMain.Instance.QuickBuild)
			{
				b.BuildFinish(false);
			}
			else
			{
				b.AddMatNeed();
			}
			return b;
		}

		public SpaceThing AddSpaceThing(int key, string defname, Map map, AreaBase area)
		{
			var def = GetDef(g_emThingType.Space, defname);
			var s = NewThing(new SpaceThing(map, area), def);
			s.SetPostion(key);
			return s;
		}

		/// <summary>
		/// A bare thing marking a grid, owner of a grid command.
		/// </summary>
		public Thing AddMarkThing(int key, Map map)
		{
			var t = new Thing(g_emThingType.None, map, g_emThingDir.Down);
			// Mark things have no def and skip Init, but they take their ID from the same counter.
			t.ID = ++m_nThingID;
			Register(t);
			t.SetPostion(key);
			return t;
		}

		/// <summary>
		/// Dust on a floor: a thing with a CleanFloor command that goes when swept.
		/// </summary>
		public void AddDust(int key)
		{
			var map = World.Instance.map;
			// A grid keeps at most one dust, recognised by its def name.
			foreach (var t in map.Things.GetThingsAtGrid(key))
			{
				if (t.def != null && t.def.Name == "Dust")
				{
					return;
				}
			}
			var dust = AddPlantThing(key, "Dust", map);
			if (dust != null)
			{
				LinkDust(dust, dust.AddCommand("CleanFloor"));
			}
		}

		public void LinkDust(Thing dust, Command cmd)
		{
			if (cmd != null)
			{
				cmd.EventOnFinished += del =>
				{
					// When the clean command finishes with del false, the dust goes with no
					// material returned and no effect.
					if (!del)
					{
						RemoveThing(dust, false, false);
					}
				};
			}
		}

		public Npc AddEmptyNpcThing(string defname)
		{
			var def = GetDef(g_emThingType.Npc, defname);
			// With no world yet, the npc has no map and Register skips marking a map dirty.
			var npc = new Npc(World.Instance == null ? null : World.Instance.map);
			npc.Init(++m_nThingID, def);
			Register(npc);
			return npc;
		}

		public void AddNpcThing(Npc npc, int key, Map map)
		{
			// An npc made by AddEmptyNpcThing is placed later, first by setting its map and then
			// its position.
			npc.map = map;
			npc.SetPostion(key);
		}

		/// <summary>
		/// A random npc of the race put down at key.
		/// </summary>
		public Npc AddNpc(string race, int key, Map map, g_emFightCamp camp)
		{
			var npc = NpcRandomMechine.RandomNpc(race);
			if (npc == null)
			{
				return null;
			}
			return NpcMgr.Instance.AddNpc(npc, key, map, camp);
		}

		/// <summary>
		/// Frees whatever the npc had locked on other things.
		/// </summary>
		public void CleanNpcMask(Npc npc)
		{
			foreach (var t in m_mapThings.Values)
			{
				// Visits every thing, so the cost grows with the number of things.
				if (t != npc)
				{
					t.Lock.UnLockAllByOwner(npc);
					t.CMDLock.UnLockAllByOwner(npc);
				}
			}
		}

		public void RemoveThing(Thing t, bool returnmat = true, bool effect = true)
		{
			if (t == null || !t.IsValid)
			{
				return;
			}
			// The bag is emptied onto the ground only when material is returned and AtG holds.
			if (returnmat && t.Bag != null && t.AtG)
			{
				t.Bag.DropAll();
			}
			var item = t as ItemThing;
			// InWhoseBag holds the owner's ID; any value above 0 means the item sits in that
			// owner's bag.
			if (item != null && item.InWhoseBag > 0)
			{
				var owner = FindThingByID(item.InWhoseBag);
				if (owner != null && owner.Bag != null)
				{
					owner.Bag.RemoveItem(item);
				}
			}
			// The map is captured before Destroy and used after it.
			var map = t.map;
			t.Destroy();
			m_mapThings.Remove(t.ID);
			m_lisThings[(int)t.ThingType].Remove(t);
			if (map != null)
			{
				map.Things.SetDirty();
			}
		}

		/// <summary>
		/// Called from World.Step: every thing steps once, then idle npcs look for jobs, at most
		/// JobSearchPerStep of them a step, taking turns.
		/// </summary>
		public new void Step(float dt)
		{
			foreach (var list in m_lisThings)
			{
				// Looping over a copy lets a Step add or remove things without breaking the loop.
				// Things added during the loop wait for the next step. Each failure is logged, and
				// the other things still step.
				foreach (var t in list.ToArray())
				{
					try
					{
						t.Step(dt);
					}
					catch (Exception e)
					{
						KLog.Err(e.ToString());
					}
				}
			}
			var npcs = m_lisThings[(int)g_emThingType.Npc].ToArray();
			int searched = 0;
			// Stops after JobSearchPerStep searches that return true, or after each npc has been
			// visited once. With 12 npcs and turn 10, the visits run 11, 0, 1 and onwards. The
			// modulo keeps the turn in range if the list has shrunk.
			for (int i = 0; i < npcs.Length && searched < JobSearchPerStep; i++)
			{
				m_nJobTurn = (m_nJobTurn + 1) % npcs.Length;
				var npc = (Npc)npcs[m_nJobTurn];
				try
				{
					if (npc.IsValid && npc.JobStep(dt))
					{
						searched++;
					}
				}
				catch (Exception e)
				{
					KLog.Err(e.ToString());
				}
			}
		}

		/// <summary>
		/// Called from World.Render each frame: every thing renders at the grid it stands on.
		/// </summary>
		public void Render(float dt)
		{
			foreach (var list in m_lisThings)
			{
				foreach (var t in list)
				{
					// The key is recorded before Render, for every thing in the live lists.
					t.LastRenderKey = t.Key;
					t.Render(dt);
				}
			}
		}

		#endregion

		#region save

		public SL_THINGS GetSaveData()
		{
			var data = new SL_THINGS();
			// The ID counter is saved, so that IDs given out after loading do not collide with
			// saved ones.
			data.ThingID = m_nThingID;
			foreach (var t in m_mapThings.Values)
			{
				if (t.IsValid)
				{
					data.things.Add(t);
				}
			}
			return data;
		}

		public void LoadSaveData(SL_THINGS data)
		{
			// Both collections are emptied before refilling, and null entries in the save are
			// skipped.
			m_mapThings.Clear();
			foreach (var l in m_lisThings)
			{
				l.Clear();
			}
			m_nThingID = data.ThingID;
			foreach (var t in data.things)
			{
				if (t != null)
				{
					m_mapThings[t.ID] = t;
					m_lisThings[(int)t.ThingType].Add(t);
				}
			}
		}

		/// <summary>
		/// The world is back: things get their map and defs, then relink among themselves.
		/// </summary>
		public void AfterLoad()
		{
			var map = World.Instance.map;
			var all = new List<Thing>(m_mapThings.Values);
			foreach (var t in all)
			{
				// Every thing gets its map and def before any AfterLoad runs, so relinking finds
				// all things initialised. AfterLoad failures are logged one by one.
				t.LoadInit(map);
			}
			foreach (var t in all)
			{
				try
				{
					t.AfterLoad();
				}
				catch (Exception e)
				{
					KLog.Err(e.ToString());
				}
			}
			map.Things.SetDirty();
		}

		#endregion
	}
}
