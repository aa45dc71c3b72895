using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A count of one item def.
	/// </summary>
	public class ItemGroup
	{
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public int Count;
	}
}
