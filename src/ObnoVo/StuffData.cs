using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A stuff category an item can be made of.
	/// </summary>
	public class StuffData
	{
		[XmlAttribute]
		public g_emItemLable name;
	}
}
