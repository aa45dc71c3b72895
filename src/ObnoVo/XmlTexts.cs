using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A language file: the translated texts of defs, one Text per def Name.
	/// </summary>
	[XmlRoot("Texts")]
	public class XmlTexts
	{
		[XmlElement("Text")] public List<XmlText> texts = new List<XmlText>();
	}
}
