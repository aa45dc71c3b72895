using System.Collections.Generic;
using System.Xml.Serialization;
using ObnoVo.Fight;

namespace ObnoVo
{
	/// <summary>
	/// One file of Settings/ThingDef: thing defs, and the tables that go with items (art pieces,
	/// physical labels of treasure materials, special names).
	/// </summary>
	public class ThingDefs
	{
		public class PhysicalEffect
		{
			[XmlAttribute]
			public g_emFaBaoP Kind;
			[XmlAttribute]
			public float Addp;
			[XmlAttribute]
			public float Addv;
		}

		public class PhysicalLableDef
		{
			[XmlAttribute]
			public string Name;
			[XmlArrayItem("li")]
			public List<PhysicalEffect> Effects;
		}

		public class SpecialNameDef
		{
			[XmlAttribute]
			public string Item;
			[XmlAttribute]
			public string Stuff;
			[XmlAttribute]
			public string Name;
			public string Desc;
		}

		[XmlArray("List")]
		[XmlArrayItem("Thing")]
		public List<ThingDef> Things;
		[XmlArrayItem("ArtItem")]
		public List<ArtItemDef> ArtItems;
		[XmlArrayItem("PhysicalLable")]
		public List<PhysicalLableDef> PhysicalLables;
		[XmlArrayItem("SpecialName")]
		public List<SpecialNameDef> SpecialNames;
	}
}
