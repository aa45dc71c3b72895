/*
 * Keeps a per-map cache of the things standing on grids, rebuilt lazily from ThingMgr's lists by
 * Check, which every query calls first. A rebuild fills a grid-to-things table, sets of blocking
 * and slowing grids, and separate lists of npcs, items and buildings, and queries then read only
 * these caches. The finders sort candidates by squared grid distance from an origin and filter
 * them by tag, state and, optionally, whether the npc can walk there. RemoveNpc and SetDirty make
 * the next query rebuild.
 */
using System;
using System.Collections.Generic;

namespace ObnoVo
{
	/// <summary>
	/// Index of the things lying on a map by grid, rebuilt from ThingMgr once a frame or when marked dirty.
	/// </summary>
	public class MapThings
	{
		/// <summary>
		/// The map whose things are indexed; things on other maps are skipped during a rebuild, and
		/// it also answers path, darkness and BornCenter lookups.
		/// </summary>
		private Map map;
		/// <summary>
		/// Grid key to every thing occupying it; a building is filed under each of its obstacle
		/// keys.
		/// </summary>
		private Dictionary<int, List<Thing>> m_mapGrid = new Dictionary<int, List<Thing>>();
		/// <summary>
		/// Grids held by non-npc NoPass things other than doors and plants in the HarvestedDie
		/// state.
		/// </summary>
		private HashSet<int> m_setBlock = new HashSet<int>();
		private HashSet<int> m_setSlow = new HashSet<int>();
		private List<Npc> m_lisNpcs = new List<Npc>();
		private List<ItemThing> m_lisItems = new List<ItemThing>();
		private List<BuildingThing> m_lisBuildings = new List<BuildingThing>();
		/// <summary>
		/// Npcs passed to RemoveNpc; each later rebuild skips them, so they leave both the grid
		/// table and the npc list.
		/// </summary>
		private HashSet<Npc> m_setRemoved = new HashSet<Npc>();
		/// <summary>
		/// Frame of the last rebuild; together with m_bDirty starting true, the first query always
		/// rebuilds.
		/// </summary>
		private int m_nFrame = -1;
		private bool m_bDirty = true;

		/// <summary>
		/// The ThingMgr lists scanned on rebuild; plants and spaces go into the grid table but into
		/// none of the typed lists.
		/// </summary>
		private static readonly g_emThingType[] Types = { g_emThingType.Npc, g_emThingType.Item, g_emThingType.Plant, g_emThingType.Building, g_emThingType.Space };

		public MapThings(Map m)
		{
			map = m;
		}

		public void SetDirty()
		{
			m_bDirty = true;
		}

		/// <summary>
		/// Rebuilds only when marked dirty or when World's frame count has moved on, so every query
		/// in one frame shares one scan. Without a World the frame is taken as 0, and the cache
		/// then changes only through SetDirty or RemoveNpc.
		/// </summary>
		private void Check()
		{
			int frame = World.Instance != null ? World.Instance.FrameCount : 0;
			if (!m_bDirty && frame == m_nFrame)
			{
				return;
			}
			m_bDirty = false;
			m_nFrame = frame;
			// The caches are cleared before ThingMgr is checked, so with no ThingMgr every query
			// sees an empty map.
			m_mapGrid.Clear();
			m_setBlock.Clear();
			m_setSlow.Clear();
			m_lisNpcs.Clear();
			m_lisItems.Clear();
			m_lisBuildings.Clear();
			if (ThingMgr.Instance == null)
			{
				return;
			}
			foreach (g_emThingType type in Types)
			{
				List<Thing> list = ThingMgr.Instance.GetThingList(type);
				if (list == null)
				{
					continue;
				}
				foreach (Thing t in list)
				{
					// Only things of this map that are valid and have AtG set are indexed.
					if (t == null || t.map != map || !t.AtG || !t.IsValid)
					{
						continue;
					}
					Npc npc = t as Npc;
					if (npc != null)
					{
						if (m_setRemoved.Contains(npc))
						{
							continue;
						}
						m_lisNpcs.Add(npc);
					}
					else if (t is ItemThing)
					{
						m_lisItems.Add((ItemThing)t);
					}
					else if (t is BuildingThing)
					{
						m_lisBuildings.Add((BuildingThing)t);
					}
					// A building with obstacle keys is filed under each of them; any other thing,
					// or a building whose list is null or empty, only under its own Key.
					List<int> keys = null;
					BuildingThing b = t as BuildingThing;
					if (b != null)
					{
						keys = b.GetObstacleKeys();
					}
					if (keys == null || keys.Count == 0)
					{
						keys = new List<int> { t.Key };
					}
					foreach (int k in keys)
					{
						List<Thing> at;
						if (!m_mapGrid.TryGetValue(k, out at))
						{
							at = new List<Thing>();
							m_mapGrid[k] = at;
						}
						at.Add(t);
						// Npcs never block or slow a grid.
						if (npc == null && t.def != null)
						{
							// A NoPass door or a NoPass plant in the HarvestedDie state blocks
							// nothing, and since its kind is not Slow it does not slow the grid
							// either.
							if (t.def.ColliderKind == g_emColliderKind.NoPass && !(b != null && b.def.Building != null && b.def.Building.IsDoor > 0) && !(t is PlantThing && ((PlantThing)t).PlantState == g_emPlantState.HarvestedDie))
							{
								m_setBlock.Add(k);
							}
							else if (t.def.ColliderKind == g_emColliderKind.Slow)
							{
								m_setSlow.Add(k);
							}
						}
					}
				}
			}
		}

		public bool IsBlock(int key)
		{
			Check();
			return m_setBlock.Contains(key);
		}

		public bool IsSlow(int key)
		{
			Check();
			return m_setSlow.Contains(key);
		}

		/// <summary>
		/// Returns a copy, so callers may change the list without touching the cache; an unknown
		/// key gives an empty list, never null.
		/// </summary>
		public List<Thing> GetThingsAtGrid(int key)
		{
			Check();
			List<Thing> list;
			if (m_mapGrid.TryGetValue(key, out list))
			{
				return new List<Thing>(list);
			}
			return new List<Thing>();
		}

		/// <summary>
		/// The first thing of the given type on the grid, in the order things were added, or null.
		/// </summary>
		public Thing GetThingAtGrid(int key, g_emThingType type)
		{
			Check();
			List<Thing> list;
			if (m_mapGrid.TryGetValue(key, out list))
			{
				foreach (Thing t in list)
				{
					if (t.ThingType == type)
					{
						return t;
					}
				}
			}
			return null;
		}

		public ItemThing GetItemAtGrid(int key)
		{
			return GetThingAtGrid(key, g_emThingType.Item) as ItemThing;
		}

		/// <summary>
		/// Goes through GetThingsAtGrid, which runs Check, so it sees current data.
		/// </summary>
		public List<Npc> GetNpcByKey(int key)
		{
			List<Npc> ret = new List<Npc>();
			foreach (Thing t in GetThingsAtGrid(key))
			{
				if (t is Npc)
				{
					ret.Add((Npc)t);
				}
			}
			return ret;
		}

		public List<BuildingThing> GetVirtualBuildings(int key)
		{
			List<BuildingThing> ret = new List<BuildingThing>();
			foreach (Thing t in GetThingsAtGrid(key))
			{
				BuildingThing b = t as BuildingThing;
				if (b != null && b.IsVirtualBuilding)
				{
					ret.Add(b);
				}
			}
			return ret;
		}

		/// <summary>
		/// Dead npcs are filtered out on every call; GetPlayerActiveNpcs further keeps only player
		/// npcs that are not visitors.
		/// </summary>
		public List<Npc> GetActiveNpcs()
		{
			Check();
			return m_lisNpcs.FindAll(n => !n.IsDeath);
		}

		public List<Npc> GetPlayerActiveNpcs()
		{
			Check();
			return m_lisNpcs.FindAll(n => !n.IsDeath && n.IsPlayerThing && !n.IsVistor);
		}

		/// <summary>
		/// Takes effect at the next query through the dirty flag.
		/// </summary>
		public void RemoveNpc(Npc npc)
		{
			m_setRemoved.Add(npc);
			m_bDirty = true;
		}

		/// <summary>
		/// con filters the active, non-dead npcs; null comes back when none pass.
		/// </summary>
		public Npc RandomNpc(Func<Npc, bool> con = null)
		{
			List<Npc> list = GetActiveNpcs();
			if (con != null)
			{
				list = list.FindAll(n => con(n));
			}
			if (list.Count == 0)
			{
				return null;
			}
			return list[World.RandomRange(0, list.Count)];
		}

		/// <summary>
		/// Candidates are items whose TagData reports the tag with a result above 0; null when
		/// there are none.
		/// </summary>
		public ItemThing RandomItemFromTag(string tag)
		{
			Check();
			List<ItemThing> list = m_lisItems.FindAll(t => t.TagData.CheckTag(tag) > 0);
			if (list.Count == 0)
			{
				return null;
			}
			return list[World.RandomRange(0, list.Count)];
		}

		/// <summary>
		/// The search origin: a positive key wins, otherwise the npc's grid, otherwise the map's
		/// BornCenter, so key 0 means no key was given.
		/// </summary>
		private int Origin(Npc npc, int key)
		{
			if (key > 0)
			{
				return key;
			}
			return npc != null ? npc.Key : map.BornCenter;
		}

		/// <summary>
		/// A null npc, or one already on the target grid, counts as reaching it without a path
		/// search; otherwise CheckPath with Touch end mode must return non-zero.
		/// </summary>
		private bool CanReach(Npc npc, int key)
		{
			return npc == null || npc.Key == key || map.CheckPath(npc, key, g_emPathEndMode.Touch, false, npc.IsPlayerThing) != 0;
		}

		/// <summary>
		/// The nearest building within range of key (or the npc) carrying tag at a level in [minlevel,
		/// maxlevel] (or named name), passing con; with reach the npc must be able to walk to it, with free it
		/// must not be locked, with working it must be finished and in use.
		/// </summary>
		public BuildingThing FindBuilding(Npc npc, int range, string tag, int key = 0, bool reach = false, bool free = false, int minlevel = 0, int maxlevel = 9999, Func<BuildingThing, bool> con = null, string name = null, bool working = false)
		{
			Check();
			int o = Origin(npc, key);
			List<BuildingThing> list = new List<BuildingThing>(m_lisBuildings);
			// Sorting nearest first lets the loop stop at the first building past range, since all
			// later ones are farther. Example: range 5 compares against 25, so a building at
			// squared distance 26 ends the search.
			list.Sort((a, b) => GridMgr.Inst.sqrDistance(a.Key, o).CompareTo(GridMgr.Inst.sqrDistance(b.Key, o)));
			foreach (BuildingThing b in list)
			{
				if (GridMgr.Inst.sqrDistance(b.Key, o) > range * range)
				{
					break;
				}
				if (b.IsVirtualBuilding)
				{
					continue;
				}
				if (tag != null && b.TagData.CheckTag(tag, minlevel, maxlevel) <= 0)
				{
					continue;
				}
				// name matches either the def's Name or a tag of that name.
				if (name != null && b.def.Name != name && b.TagData.CheckTag(name) <= 0)
				{
					continue;
				}
				if (working && b.BuildingState != g_emBuildingState.Working)
				{
					continue;
				}
				if (free && b.Lock.LockCount > 0)
				{
					continue;
				}
				if (con != null && !con(b))
				{
					continue;
				}
				// The path check runs only on buildings that passed every other filter.
				if (reach && !CanReach(npc, b.Key))
				{
					continue;
				}
				return b;
			}
			return null;
		}

		public T FindBuilding<T>(Npc npc, int range, string tag, int key = 0, bool reach = false, bool free = false, int minlevel = 0, int maxlevel = 9999, Func<BuildingThing, bool> con = null, string name = null, bool working = false) where T : BuildingThing
		{
			// Wraps con with a type test, so the nearest building of type T that also passes the
			// caller's con is returned.
			return FindBuilding(npc, range, tag, key, reach, free, minlevel, maxlevel, b => b is T && (con == null || con(b)), name, working) as T;
		}

		/// <summary>
		/// Items within range named name (or any), carrying tag at a level in [minlevel, maxlevel], with
		/// free count; nearest first.
		/// </summary>
		private List<ItemThing> Items(Npc npc, int range, string name, int key, bool reach, string tag, int minlevel, int maxlevel, Func<ItemThing, bool> con)
		{
			Check();
			int o = Origin(npc, key);
			// Only items with FreeCount above 0 qualify.
			List<ItemThing> list = m_lisItems.FindAll(t =>
				GridMgr.Inst.sqrDistance(t.Key, o) <= range * range
				&& (name == null || t.def.Name == name)
				&& (tag == null || t.TagData.CheckTag(tag, minlevel, maxlevel) > 0)
				&& t.FreeCount > 0
				&& (con == null || con(t)));
			list.Sort((a, b) => GridMgr.Inst.sqrDistance(a.Key, o).CompareTo(GridMgr.Inst.sqrDistance(b.Key, o)));
			if (reach)
			{
				list = list.FindAll(t => CanReach(npc, t.Key));
			}
			return list;
		}

		public ItemThing FindItem(Npc npc, int range, string name, int key = 0, bool reach = false, string tag = null, int minlevel = 0, int maxlevel = 9999, Func<ItemThing, bool> con = null, bool nofog = true)
		{
			// Items is asked without reach so that fog filtering comes first and CanReach runs
			// only until the first acceptable item, not over the whole list.
			foreach (ItemThing t in Items(npc, range, name, key, false, tag, minlevel, maxlevel, con))
			{
				// For a player npc with nofog set, items on grids where map.IsInDark holds are
				// passed over.
				if (nofog && npc != null && npc.IsPlayerThing && map.IsInDark(t.Key))
				{
					continue;
				}
				if (!reach || CanReach(npc, t.Key))
				{
					return t;
				}
			}
			return null;
		}

		/// <summary>
		/// Enough items to make up count, or null when the map does not hold that many.
		/// </summary>
		public List<ItemThing> FindItems(Npc npc, int range, int count, string name, int key = 0, string tag = null, int minlevel = 0, int maxlevel = 9999, Func<ItemThing, bool> con = null)
		{
			// Adds the nearest items until their FreeCount sum reaches count. Example: count 5
			// with items of FreeCount 3, 4 and 2 returns the first two (sum 7); if all found items
			// sum to less than 5 the result is null, not a partial list.
			List<ItemThing> ret = new List<ItemThing>();
			int have = 0;
			foreach (ItemThing t in Items(npc, range, name, key, false, tag, minlevel, maxlevel, con))
			{
				ret.Add(t);
				have += t.FreeCount;
				if (have >= count)
				{
					return ret;
				}
			}
			return null;
		}

		/// <summary>
		/// Sums m_nBeauty of every thing filed under the grid, including each building covering it
		/// through its obstacle keys.
		/// </summary>
		public float GetBeauty(int key)
		{
			float v = 0;
			foreach (Thing t in GetThingsAtGrid(key))
			{
				v += t.m_nBeauty;
			}
			return v;
		}

		/// <summary>
		/// Adds the element of the things within 3 grids, weighted by their spirit; buildings count once built.
		/// </summary>
		public void AddElement(int key, float[] array, Thing except = null)
		{
			// Scans the grids GridMgr.GetAroundGrid returns for a radius of 3 around key.
			foreach (int k in GridMgr.Inst.GetAroundGrid(key, 3))
			{
				foreach (Thing t in GetThingsAtGrid(k))
				{
					int e = (int)t.ElementKind;
					BuildingThing b = t as BuildingThing;
					// Element 0 and values at or past the array's end are ignored, except leaves
					// one thing out, and a building adds only in Working state. Each match adds 1
					// plus its LingV; for example LingV 0.5 adds 1.5 to array[e].
					if (e > 0 && e < array.Length && t != except && (b == null || b.BuildingState == g_emBuildingState.Working))
					{
						array[e] += 1 + t.LingV;
					}
				}
			}
		}
	}
}
