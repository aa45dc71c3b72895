/*
 * Keeps all zones in one list, with IDs counted up from a saved counter, plus a grid-to-zones
 * index that is built lazily and dropped by SetDirty whenever the list or a zone's grids change.
 * Zone defs come from XML on first use, and CreateArea builds each zone as the class its def
 * names. Step calls UpdateRooms every two seconds. UpdateRooms rebuilds every room only when the
 * wall and door layout changes, and otherwise just refreshes the rooms it has. Rooms are never
 * saved, so LoadSaveData must run before AfterLoad, which restores each zone's def and finds the
 * rooms again.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
	/// <summary>
	/// Keeps every zone, finds the one at a grid, and finds the rooms closed in by walls.
	/// </summary>
	public class AreaMgr
	{
		/// <summary>
		/// One zone kind read from XML, keyed by Name; ClassName is looked up as a type in the
		/// ObnoVo namespace, so it must name an AreaBase subclass, and a def with IsStorage above 0
		/// is cast to AreaStorage by carry code.
		/// </summary>
		public class AreaDef
		{
			[XmlAttribute]
			public string Name;
			public string DisplayName;
			public string ClassName;
			public int AreaType;
			public int IsStorage;
			/// <summary>
			/// Space thing def laid on each grid of the zone, if any.
			/// </summary>
			public string SpaceDef;
		}

		[XmlRoot("Areas")]
		public class AreaDefs
		{
			[XmlArray("List")]
			[XmlArrayItem("Area")]
			public List<AreaDef> Areas = new List<AreaDef>();
		}

		private static AreaMgr s_Instance;

		public static AreaMgr Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new AreaMgr();
				}
				return s_Instance;
			}
		}

		public string Showing;

		/// <summary>
		/// Last ID handed out; CreateArea pre-increments it, so the first zone gets 1, and it is
		/// saved so IDs keep rising after a load.
		/// </summary>
		private int m_nAreaID;
		private List<AreaBase> m_lisAreas = new List<AreaBase>();
		private Dictionary<string, AreaDef> m_mapDefs;
		private float m_fRoomTime;
		private int m_nWallSign;
		/// <summary>
		/// Grid key to the zones covering it; null means stale and is rebuilt by AreasAt.
		/// </summary>
		private Dictionary<int, List<AreaBase>> m_mapIndex;

		/// <summary>
		/// The grid index is built again on the next lookup.
		/// </summary>
		public void SetDirty()
		{
			m_mapIndex = null;
		}

		/// <summary>
		/// Rebuilds the index after SetDirty by walking every grid of every zone; a grid in two
		/// zones lists both in list order, and a grid in no zone gives null, which callers check.
		/// </summary>
		private List<AreaBase> AreasAt(int key)
		{
			if (m_mapIndex == null)
			{
				m_mapIndex = new Dictionary<int, List<AreaBase>>();
				foreach (AreaBase a in m_lisAreas)
				{
					foreach (int k in a.m_lisGrids)
					{
						List<AreaBase> list;
						if (!m_mapIndex.TryGetValue(k, out list))
						{
							list = new List<AreaBase>();
							m_mapIndex[k] = list;
						}
						list.Add(a);
					}
				}
			}
			List<AreaBase> ret;
			m_mapIndex.TryGetValue(key, out ret);
			return ret;
		}

		private Dictionary<string, AreaDef> Defs
		{
			get
			{
				if (m_mapDefs == null)
				{
					m_mapDefs = new Dictionary<string, AreaDef>();
					// Defs are filled once; a later def with the same Name overwrites an earlier
					// one.
					ModsMgr.Instance.LoadXmlDefs<AreaDefs>("Settings/Area", delegate(AreaDefs defs, int flag)
					{
						foreach (AreaDef def in defs.Areas)
						{
							m_mapDefs[def.Name] = def;
						}
					}, "*.xml");
				}
				return m_mapDefs;
			}
		}

		public AreaDef GetDef(string name)
		{
			AreaDef def;
			Defs.TryGetValue(name, out def);
			return def;
		}

		/// <summary>
		/// Returns the live list itself, so callers see rooms vanish and reappear on each rebuild.
		/// </summary>
		public List<AreaBase> GetAllArea()
		{
			return m_lisAreas;
		}

		public AreaBase CreateArea(string name, int key, Map map)
		{
			AreaDef def = GetDef(name);
			if (def == null || !map.KeyVaild(key))
			{
				return null;
			}
			// The key is only checked for validity, not added: callers put the grids in
			// themselves.
			AreaBase area = (AreaBase)Activator.CreateInstance(Type.GetType("ObnoVo." + def.ClassName));
			area.ID = ++m_nAreaID;
			area.DefName = name;
			area.def = def;
			m_lisAreas.Add(area);
			SetDirty();
			return area;
		}

		public void RemoveArea(AreaBase area)
		{
			m_lisAreas.Remove(area);
			SetDirty();
		}

		public AreaBase FindAreaByID(int id)
		{
			return m_lisAreas.Find(a => a.ID == id);
		}

		/// <summary>
		/// The zone of the named kind (any kind when null) holding key.
		/// </summary>
		public AreaBase CheckArea(int key, string name)
		{
			// Returns the first match in index order when a grid lies in more than one zone.
			List<AreaBase> list = AreasAt(key);
			if (list != null)
			{
				foreach (AreaBase a in list)
				{
					if (name == null || a.def.Name == name)
					{
						return a;
					}
				}
			}
			return null;
		}

		public bool CheckArea(Func<AreaBase, bool> con)
		{
			return m_lisAreas.Exists(a => con(a));
		}

		public int GetAreaCount(Func<AreaBase, bool> con)
		{
			return m_lisAreas.FindAll(a => con(a)).Count;
		}

		/// <summary>
		/// Whether key already lies in a zone of this type.
		/// </summary>
		public bool CheckType(int key, int type)
		{
			List<AreaBase> list = AreasAt(key);
			return list != null && list.Exists(a => a.def.AreaType == type);
		}

		public void ShowAllArea(string name = null)
		{
			Showing = name;
			foreach (AreaBase a in m_lisAreas)
			{
				a.Show(name != null && a.def.Name == name, false);
			}
		}

		/// <summary>
		/// A free walkable grid in a zone of the named kind that the npc may use, 0 if none.
		/// </summary>
		public int RandomAreaSpace(string name, Npc npc)
		{
			List<int> keys = new List<int>();
			foreach (AreaBase a in m_lisAreas)
			{
				if (a.def.Name != name)
				{
					continue;
				}
				AreaRoom room = a as AreaRoom;
				// A room with owners is kept for them; a room with no owners is open to any npc.
				if (room != null && room.m_lisOwner.Count > 0 && !room.m_lisOwner.Contains(npc))
				{
					continue;
				}
				foreach (int k in a.m_lisGrids)
				{
					if (npc.map.CheckGridWalkAble(k))
					{
						keys.Add(k);
					}
				}
			}
			if (keys.Count == 0)
			{
				return 0;
			}
			return keys[World.RandomRange(0, keys.Count)];
		}

		/// <summary>
		/// Rooms are found again every few seconds: a region of open grids closed in by built walls (buildings
		/// that make rooms) and not reaching the map edge, at most 400 grids.
		/// </summary>
		public void Step(float dt)
		{
			m_fRoomTime += dt;
			if (m_fRoomTime >= 2f)
			{
				// Reset to 0, not reduced by 2, so time past the threshold is dropped.
				m_fRoomTime = 0;
				UpdateRooms(World.Instance.map);
			}
		}

		public void UpdateRooms(Map map)
		{
			HashSet<int> walls = new HashSet<int>();
			HashSet<int> doors = new HashSet<int>();
			// Only working, non-virtual buildings on this map with CanMakeRoom above 0 bound
			// rooms; doors are kept apart from walls so rooms can tell them.
			foreach (Thing t in ThingMgr.Instance.GetThingList(g_emThingType.Building))
			{
				BuildingThing b = t as BuildingThing;
				if (b == null || b.map != map || b.IsVirtualBuilding || b.def.Building.CanMakeRoom <= 0 || b.BuildingState != g_emBuildingState.Working)
				{
					continue;
				}
				(b.def.Building.IsDoor > 0 ? doors : walls).Add(b.Key);
			}
			// Signature of the layout: for 2 walls and 1 door it starts at 2*7919+1 = 15839, then
			// folds in each key; int overflow wraps.
			int sign = walls.Count * 7919 + doors.Count;
			foreach (int w in walls)
			{
				sign = sign * 31 + w;
			}
			foreach (int d in doors)
			{
				sign = sign * 17 + d;
			}
			// Same signature skips the rebuild, but only if rooms exist exactly when walls do, so
			// the first call after loading, with no rooms yet, still rebuilds.
			if (sign == m_nWallSign && m_lisAreas.Exists(a => a is AreaRoom) == (walls.Count > 0))
			{
				foreach (AreaBase a in m_lisAreas)
				{
					if (a is AreaRoom)
					{
						((AreaRoom)a).UpdateRoom();
					}
				}
				return;
			}
			m_nWallSign = sign;
			// Rebuilt rooms get fresh IDs from the counter, so room IDs change at every rebuild.
			m_lisAreas.RemoveAll(a => a is AreaRoom);
			SetDirty();
			HashSet<int> seen = new HashSet<int>();
			int size = GridMgr.Inst.Size;
			// Flood fill from each grid not yet seen; nothing runs when there are no walls.
			for (int k = 0; k < GridMgr.Inst.GridCount && walls.Count > 0; k++)
			{
				if (seen.Contains(k) || walls.Contains(k) || doors.Contains(k))
				{
					continue;
				}
				List<int> region = new List<int>();
				HashSet<int> edge = new HashSet<int>();
				bool open = false;
				Queue<int> q = new Queue<int>();
				q.Enqueue(k);
				seen.Add(k);
				while (q.Count > 0)
				{
					int c = q.Dequeue();
					region.Add(c);
					// Grid keys are row-major: with size 100, key 205 gives x 5, y 2.
					int x = c % size, y = c / size;
					if (x == 0 || y == 0 || x == size - 1 || y == size - 1)
					{
						open = true;
					}
					foreach (int n in GridMgr.Inst.GetNeighbor(c))
					{
						// Walls and doors stop the fill and become the room's edge; they are never
						// marked seen.
						if (walls.Contains(n) || doors.Contains(n))
						{
							edge.Add(n);
							continue;
						}
						if (seen.Add(n))
						{
							q.Enqueue(n);
						}
					}
				}
				// Regions touching the map border or over 400 grids are not rooms, but their grids
				// stay seen so they are not filled again.
				if (open || region.Count > 400)
				{
					continue;
				}
				AreaRoom room = (AreaRoom)CreateArea("Room", k, map);
				if (room == null)
				{
					// Without a Room def the whole rebuild stops here.
					return;
				}
				room.m_lisGrids.AddRange(region);
				SetDirty();
				room.m_lisWalls.AddRange(edge);
				// A room with any door in its edge is connected; more than one door counts as a
				// leak.
				room.IsConnected = room.m_lisWalls.Exists(w => doors.Contains(w));
				room.FengshuiOut = room.m_lisWalls.FindAll(w => doors.Contains(w)).Count > 1;
				room.UpdateRoom();
			}
		}

		public SL_AREAS GetSaveData()
		{
			SL_AREAS data = new SL_AREAS();
			data.AreaID = m_nAreaID;
			// Rooms are left out; they are found again from walls after loading.
			data.areas = m_lisAreas.FindAll(a => !(a is AreaRoom));
			return data;
		}

		public void LoadSaveData(SL_AREAS data)
		{
			m_lisAreas.Clear();
			// The list is cleared before the null check, so null data leaves no zones.
			SetDirty();
			if (data == null)
			{
				return;
			}
			m_nAreaID = data.AreaID;
			m_lisAreas.AddRange(data.areas);
			SetDirty();
		}

		public void AfterLoad()
		{
			foreach (AreaBase a in m_lisAreas)
			{
				// def is not serialized, so it is looked up again by DefName before anything reads
				// it.
				a.def = GetDef(a.DefName);
				a.AfterLoad();
			}
			UpdateRooms(World.Instance.map);
		}
	}
}
