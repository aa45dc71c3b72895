/*
 * XML tag entry with Name and Level as attributes; Level is 1 when the attribute is missing.
 */
using System.Xml.Serialization;

namespace ObnoVo
{
	public class TagDef
	{
		[XmlAttribute()]
		public string Name;
		[XmlAttribute()]
		public int Level = 1;
	}
}
