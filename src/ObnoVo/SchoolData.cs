using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A sect of the world (Settings/School/Schools.xml).
	/// </summary>
	public class SchoolData
	{
		[XmlAttribute]
		public int ID;
		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public g_emPrestigeRank Rank;
	}
}
