using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// An item a story may drop: def name, stuff, count range and chance.
	/// </summary>
	public class DropItemData
	{
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public string Stuff;
		[XmlAttribute]
		public int Count = 1;
		[XmlAttribute]
		public int CountMax;
		[XmlAttribute]
		public float Rate = 1;
	}
}
