using System.Xml;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// The texts of one def: Name picks the def, every other attribute sets its field of that name.
	/// </summary>
	public class XmlText
	{
		[XmlAttribute] public string Name;
		[XmlAnyAttribute] public XmlAttribute[] Values;
	}
}
