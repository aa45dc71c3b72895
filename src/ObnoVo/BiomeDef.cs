/*
 * Holds one biome as read by XmlSerializer. Name is an attribute, the nested classes map child
 * elements, and each list field reads its entries from li items.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A biome from Settings/Biome/*.xml: seasons, climate, needs, and what grows and lives there.
	/// </summary>
	public class BiomeDef
	{
		public class SeasonsData
		{
			public BiomeSeasonData Spring;
			public BiomeSeasonData Summer;
			public BiomeSeasonData Autumn;
			public BiomeSeasonData Winter;
		}

		public class WeatherData
		{
			public float TempTopMin;
			public float TempTopMax;
			public int ProtectYear;
			public float ProtectTempMinAdd;
			public float ProtectTempMaxAdd;
			public float SunMin;
			public float SunMax;
		}

		public class NeedsData
		{
			public BiomeNeedData Food;
			public BiomeNeedData Rest;
			public BiomeNeedData Fun;
			public BiomeNeedData Water;
		}

		/// <summary>
		/// One animal entry: every field except Terrains is an attribute, and Terrains lists
		/// terrain names as li items.
		/// </summary>
		public class BiomeAnimalData
		{
			[XmlAttribute]
			public string AnimalName;
			[XmlAttribute]
			public int Count;
			[XmlAttribute]
			public int ClusterRadius;
			[XmlAttribute]
			public int ClusterCount;
			[XmlArrayItem("li")]
			public List<string> Terrains;
		}

		[XmlAttribute]
		public string Name;
		public string DisplayName;
		public SeasonsData Seasons;
		public WeatherData Weather;
		public NeedsData Needs;
		[XmlArrayItem("li")]
		public List<string> BGM;
		/// <summary>
		/// BiomenMgr.GetPlantFromGroup keeps only the names here that resolve to a plant def, so
		/// unknown names are dropped.
		/// </summary>
		[XmlArrayItem("li")]
		public List<string> PlantGroup;
		[XmlArrayItem("li")]
		public List<BiomePlantData> Plants;
		[XmlArrayItem("li")]
		public List<BiomeSpecialData> Specials;
		[XmlArrayItem("li")]
		public List<BiomeAnimalData> Animals;
	}
}
