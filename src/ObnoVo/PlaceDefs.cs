/*
 * Root of the places file: each Place element under List becomes one PlaceDef.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	[XmlRoot("Places")]
	public class PlaceDefs
	{
		[XmlArray("List")]
		[XmlArrayItem("Place")]
		public List<PlaceDef> Places = new List<PlaceDef>();
	}
}
