using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A pill formula: the item it makes, how many a run gives, its base success rate, and the
	/// pill-making level it needs.
	/// </summary>
	public class DanFormulaDef
	{
		[XmlAttribute]
		public string Name;
		public string ItemName;
		public int Count = 1;
		public float SuccessRate;
		public int Normal;
		public int Level;
	}
}
