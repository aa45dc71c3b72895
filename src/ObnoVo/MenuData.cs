using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A story button of a thing: a Lua script, or a simple action whose end triggers a story.
	/// </summary>
	public class MenuData
	{
		[XmlAttribute]
		public string Name;
		public string Desc;
		[XmlAttribute]
		public string Icon;
		[XmlAttribute]
		public string Ani;
		[XmlAttribute]
		public float Cost;
		[XmlAttribute]
		public int Appoint;
		[XmlAttribute]
		public string Story;
		[XmlAttribute]
		public string Place;
		public string Script;
	}
}
