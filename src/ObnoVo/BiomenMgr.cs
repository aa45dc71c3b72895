using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// The biomes, read from Settings/Biome on first use.
	/// </summary>
	public class BiomenMgr
	{
		[XmlRoot("Biomes")]
		public class BiomeDefs
		{
			[XmlArray("List")]
			[XmlArrayItem("Biome")]
			public List<BiomeDef> Biomes = new List<BiomeDef>();
		}

		private static BiomenMgr s_Instance;

		public static BiomenMgr Instance
		{
			get
			{
				if (s_Instance == null)
				{
					s_Instance = new BiomenMgr();
					s_Instance.Load();
				}
				return s_Instance;
			}
		}

		private Dictionary<string, BiomeDef> m_mapBiomes = new Dictionary<string, BiomeDef>();

		private void Load()
		{
			ModsMgr.Instance.LoadXmlDefs<BiomeDefs>("Settings/Biome", delegate(BiomeDefs defs, int flag)
			{
				foreach (BiomeDef def in defs.Biomes)
				{
					m_mapBiomes[def.Name] = def;
				}
			}, "*.xml");
		}

		public BiomeDef GetBiomenDef(string name)
		{
			GException.G_Assert(m_mapBiomes.ContainsKey(name), null);
			return m_mapBiomes[name];
		}

		/// <summary>
		/// The plants of the group that can be sown in a zone of the given kind.
		/// </summary>
		public List<string> GetPlantFromGroup(List<string> group, string areaname)
		{
			List<string> list = new List<string>();
			if (group == null)
			{
				return list;
			}
			foreach (string name in group)
			{
				ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Plant, name);
				if (def != null && def.Plant != null)
				{
					list.Add(name);
				}
			}
			return list;
		}
	}
}
