/*
 * Holds a world map place as read by XmlSerializer, with nested types for its position, event tags
 * and produced items. Numeric fields start at MinValue so that an absent element can be told apart
 * from a real zero, and _Base gives each of them a concrete value, such as Level 1 and Scale 1.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObnoVo
{
	/// <summary>
	/// A place on the world map (Settings/World/Places); MinValue marks a field left to the Parent or _Base.
	/// </summary>
	public class PlaceDef
	{
		public class PlaceLocation
		{
			[XmlAttribute]
			public float X;
			[XmlAttribute]
			public float Y;
		}

		public class PlaceEventTag
		{
			[XmlAttribute]
			public g_emExploreKind Name;
			/// <summary>
			/// Rate stays 1 when the attribute is absent.
			/// </summary>
			[XmlAttribute]
			public float Rate = 1;
		}

		public class ProduceData
		{
			[XmlAttribute]
			public string ThingDef;
			/// <summary>
			/// Count stays 1 unless the attribute gives another number.
			/// </summary>
			[XmlAttribute]
			public int Count = 1;
		}

		[XmlAttribute]
		public string Name;
		[XmlAttribute]
		public string Parent;
		/// <summary>
		/// XmlIgnore keeps this out of the file; only _Base sets it true here.
		/// </summary>
		[XmlIgnore]
		public bool _Init;
		public string DisplayName;
		public string Desc;
		public string Icon;
		public PlaceLocation Location;
		public int Level = int.MinValue;
		public float Scale = float.MinValue;
		public int Flipping = int.MinValue;
		public int Bang = int.MinValue;
		public int UnLocked = int.MinValue;
		public int ExploreNum = int.MinValue;
		public int School = int.MinValue;
		/// <summary>
		/// The list elements take their field names, and each entry is an li item.
		/// </summary>
		[XmlArrayItem("li")]
		public List<string> Children;
		[XmlArrayItem("li")]
		public List<string> Links;
		[XmlArrayItem("li")]
		public List<PlaceEventTag> Events;
		[XmlArrayItem("li")]
		public List<ProduceData> Produce;
		[XmlArrayItem("li")]
		public List<ProduceData> HighProduce;

		public static PlaceDef _Base = new PlaceDef()
		{
			_Init = true,
			Level = 1,
			Scale = 1,
			Flipping = 0,
			Bang = 0,
			UnLocked = 0,
			ExploreNum = 0,
			School = 0,
		};
	}
}
