/*
 * XML root <Stories> holding story defs as <Story> items inside <List>.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	[XmlRoot("Stories")]
	public class MapStoryDefs
	{
		[XmlArray("List")]
		[XmlArrayItem("Story")]
		public List<MapStoryDef> Stories = new List<MapStoryDef>();
	}
}
