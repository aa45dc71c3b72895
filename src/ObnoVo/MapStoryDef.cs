/*
 * XML shape of a map story, exposed to Lua: a named definition with a Parent name, display text, a
 * list of selectable options, and cached damage and item lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using XLua;

namespace ObnoVo
{
	[LuaCallCSharp(GenFlag.No)]
	public class MapStoryDef
	{
		public class MapStorySelection
		{
			public string Display;

			public string Tip;

			public string Condition;

			public string DisplayCondition;

			public string OKResult;

			public string NOResult;
		}

		/// <summary>
		/// Empty default instance; _Init is excluded from XML reading and writing.
		/// </summary>
		public static MapStoryDef _Base = new MapStoryDef();

		[XmlIgnore]
		public bool _Init;

		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public string Parent;

		public g_emExploreKind Kind;

		public string DisplayName;

		public string Desc;

		public string GlobleOKResult;

		public string GlobleNOResult;

		/// <summary>
		/// Each list is read from &lt;li&gt; child elements.
		/// </summary>
		[XmlArrayItem("li")]
		public List<MapStorySelection> Selections;

		[XmlArrayItem("li")]
		public List<NpcDamagePackUnit> DamageCache;

		[XmlArrayItem("li")]
		public List<DropItemData> ItemCache;

		[XmlArrayItem("li")]
		public List<DropItemData> ItemCache2;

		[XmlArrayItem("li")]
		public List<DropItemData> ItemCache3;

		[XmlArrayItem("li")]
		public List<DropItemData> ItemCache4;

		[XmlArrayItem("li")]
		public List<DropItemData> ItemCache5;
	}
}
