using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ObnoVo
{
	/// <summary>
	/// A command name: the Command class that serves it, its map icon, and a mode parameter the
	/// jobs read.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CommandTypeDef
	{
		[XmlAttribute]
		[JsonProperty]
		public string Name;
		[XmlAttribute]
		[JsonProperty]
		public string Class;
		[XmlAttribute]
		[JsonProperty]
		public string Icon;
		[XmlAttribute]
		[JsonProperty]
		public float IconScale = 1;
		[XmlAttribute]
		[JsonProperty]
		public int Param;
	}
}
