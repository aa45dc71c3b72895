using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// One property an equipped item adds: a value and a percentage.
	/// </summary>
	public class ItemEquptData
	{
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public float addv;
		[XmlAttribute]
		public float addp;
	}
}
