/*
 * Lazily built singleton that reads sect and hall-mastery definitions from the *.xml files under
 * Settings/School through ModsMgr, indexing sects by ID and masteries by Name. Lookups return
 * null, None or 0 when nothing matches.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// The sects of the world and the hall masteries, read once from Settings/School.
	/// </summary>
	public class SchoolGlobleMgr
	{
		/// <summary>
		/// XML shape: a School root whose Schools and Masteries lists hold li elements.
		/// </summary>
		[XmlRoot("School")]
		public class SchoolDefs
		{
			[XmlArray("Schools")]
			[XmlArrayItem("li")]
			public List<SchoolData> Schools = new List<SchoolData>();
			[XmlArray("Masteries")]
			[XmlArrayItem("li")]
			public List<TangMasteryDef> Masteries = new List<TangMasteryDef>();
		}

		private static SchoolGlobleMgr s_Instance;

		public static SchoolGlobleMgr Instance
		{
			get
			{
				// The first access builds the instance and loads the maps; later accesses reuse
				// the same instance.
				if (s_Instance == null)
				{
					s_Instance = new SchoolGlobleMgr();
					s_Instance.Load();
				}
				return s_Instance;
			}
		}

		private Dictionary<int, SchoolData> m_mapSchools = new Dictionary<int, SchoolData>();
		private Dictionary<string, TangMasteryDef> m_mapMasteries = new Dictionary<string, TangMasteryDef>();

		private void Load()
		{
			// Each set of defs handed to the callback is merged into the maps, so a duplicate ID
			// or Name keeps the last one seen.
			ModsMgr.Instance.LoadXmlDefs<SchoolDefs>("Settings/School", delegate(SchoolDefs defs, int flag)
			{
				foreach (SchoolData s in defs.Schools)
				{
					m_mapSchools[s.ID] = s;
				}
				foreach (TangMasteryDef m in defs.Masteries)
				{
					m_mapMasteries[m.Name] = m;
				}
			}, "*.xml");
		}

		public SchoolData GetSchoolData(int id)
		{
			SchoolData data;
			m_mapSchools.TryGetValue(id, out data);
			return data;
		}

		public g_emPrestigeRank GetSchoolPrestigeRank(int id)
		{
			SchoolData data = GetSchoolData(id);
			// An unknown sect id yields g_emPrestigeRank.None.
			return data == null ? g_emPrestigeRank.None : data.Rank;
		}

		public int RandomSchool()
		{
			List<int> ids = new List<int>(m_mapSchools.Keys);
			// Returns 0 when no sect is loaded; otherwise World.RandomRange(0, Count) picks an
			// index into a copy of the sect ids.
			return ids.Count == 0 ? 0 : ids[World.RandomRange(0, ids.Count)];
		}

		public TangMasteryDef GetTangMasteryDef(string name)
		{
			TangMasteryDef def = null;
			// A null name returns null before reaching TryGetValue, which throws on a null key.
			if (name != null)
			{
				m_mapMasteries.TryGetValue(name, out def);
			}
			return def;
		}

		public List<string> GetTangMasteryName()
		{
			// Returns a fresh copy, so callers can change the list without touching the map.
			return new List<string>(m_mapMasteries.Keys);
		}
	}
}
