/*
 * XML root Terrains whose List element holds Terrain entries, read into TerrainDef objects.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	[XmlRoot("Terrains")]
	public class TerrainDefs
	{
		[XmlArray("List")]
		[XmlArrayItem("Terrain")]
		public List<TerrainDef> Terrains = new List<TerrainDef>();
	}
}
