using System.Xml.Serialization;

namespace ObnoVo
{
	public class BiomePlantData
	{
		[XmlAttribute]
		public string PlantName;
		[XmlAttribute]
		public g_emBiomePlaceType Type;
		/// <summary>
		/// Random: chance per thousand grids; Cluster: number of clusters.
		/// </summary>
		[XmlAttribute]
		public float Param;
		[XmlAttribute]
		public int LoveLing;
	}
}
