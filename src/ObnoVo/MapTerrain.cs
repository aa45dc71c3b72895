using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// The ground of each grid, with the ground under a laid floor kept apart; saved by name.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class MapTerrain
	{
		[JsonProperty]
		public string[] Names;
		[JsonProperty]
		public Dictionary<int, string> UnderNames = new Dictionary<int, string>();

		private TerrainDef[] m_arrTerrain;
		private Map map;

		public void Bind(Map m)
		{
			map = m;
			int count = GridMgr.Inst.GridCount;
			m_arrTerrain = new TerrainDef[count];
			if (Names == null || Names.Length != count)
			{
				Names = new string[count];
			}
			for (int i = 0; i < count; i++)
			{
				m_arrTerrain[i] = string.IsNullOrEmpty(Names[i]) ? TerrainMgr.Sand : TerrainMgr.Instance.GetTerraniDef(Names[i]);
				Names[i] = m_arrTerrain[i].Name;
			}
		}

		public TerrainDef GetTerrain(int key)
		{
			if (key < 0 || key >= m_arrTerrain.Length)
			{
				return TerrainMgr.Sand;
			}
			return m_arrTerrain[key];
		}

		/// <summary>
		/// Lays def on key; a floor (keepunder) keeps the old ground beneath it.
		/// </summary>
		public void SetTerrain(int key, TerrainDef def, bool keepunder = true)
		{
			if (key < 0 || key >= m_arrTerrain.Length)
			{
				return;
			}
			if (keepunder && !UnderNames.ContainsKey(key))
			{
				UnderNames[key] = m_arrTerrain[key].Name;
			}
			else if (!keepunder)
			{
				UnderNames.Remove(key);
			}
			m_arrTerrain[key] = def;
			Names[key] = def.Name;
			map.Things.SetDirty();
		}

		/// <summary>
		/// The ground beneath any floor.
		/// </summary>
		public TerrainDef GetTerrainUnder(int key)
		{
			string name;
			if (UnderNames.TryGetValue(key, out name))
			{
				return TerrainMgr.Instance.GetTerraniDef(name);
			}
			return GetTerrain(key);
		}

		public TerrainDef GetTerrainUnder2Top(int key)
		{
			return GetTerrainUnder(key);
		}

		public string GetTerrainName(int key, bool under = false)
		{
			TerrainDef def = under ? GetTerrainUnder(key) : GetTerrain(key);
			return string.IsNullOrEmpty(def.DisplayName) ? def.Name : def.DisplayName;
		}

		/// <summary>
		/// Whether a floor def made of stuff may be laid on key: not on the same floor already, not on water.
		/// </summary>
		public bool CheckTerrain(int key, string defname, string stuffname)
		{
			TerrainDef def = GetTerrain(key);
			if (def.IsWater)
			{
				return false;
			}
			return def.Name != defname && def.Name != stuffname;
		}

		/// <summary>
		/// A random grid between rmin and rmax from key, of the named ground if given, walkable if asked;
		/// key itself when none is found.
		/// </summary>
		public int RandomTerrain(int key, string name = null, bool walkable = false, int rmin = 0, int rmax = 5)
		{
			List<int> keys = GridMgr.Inst.GetAroundGrid(key, rmax);
			List<int> ok = new List<int>();
			foreach (int k in keys)
			{
				if (GridMgr.Inst.sqrDistance(k, key) < rmin * rmin)
				{
					continue;
				}
				if (name != null && GetTerrain(k).Name != name)
				{
					continue;
				}
				if (walkable && !map.CheckGridWalkAble(k))
				{
					continue;
				}
				ok.Add(k);
			}
			if (ok.Count == 0)
			{
				return key;
			}
			return ok[World.RandomRange(0, ok.Count)];
		}
	}
}
