/*
 * An XML entry for a biome special; every field is read from an attribute.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
	public class BiomeSpecialData
	{
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public string Source;
		[XmlAttribute]
		public g_emBiomePlaceType Type;
		[XmlAttribute]
		public int Param;
	}
}
