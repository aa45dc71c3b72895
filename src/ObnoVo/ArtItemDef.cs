using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// The art pieces an item def can turn out as: a name, text, model, or a new item def.
	/// </summary>
	public class ArtItemDef
	{
		public class ArtItemData
		{
			[XmlAttribute]
			public string Name;
			public string Desc;
			[XmlAttribute]
			public string Mod;
			[XmlAttribute]
			public string NewItem;
		}

		[XmlAttribute]
		public string Name;
		[XmlArrayItem("li")]
		public List<ArtItemData> Datas;
	}
}
