using System.Collections.Generic;
using System.Xml.Serialization;
using XLua;

namespace ObnoVo
{
	/// <summary>
	/// Ground definition from Settings/TerrainDef/*.xml; MinValue marks a field left to the Parent or _Base.
	/// </summary>
	[LuaCallCSharp(GenFlag.No)]
	public class TerrainDef
	{
		[XmlAttribute()]
		public string Parent;
		[XmlIgnore]
		public bool _Init;
		[XmlAttribute()]
		public string Name;
		public string DisplayName;
		public string Desc;
		/// <summary>
		/// Story texts for the ground, '|' between the choices.
		/// </summary>
		public string StoryDesc;
		public g_emTerrainType TerrainType;
		public int TiledID = int.MinValue;
		public float Fertility = float.MinValue;
		public int PathCost = int.MinValue;
		public int DustPower = int.MinValue;
		public int IsFloor = int.MinValue;
		public int Water = int.MinValue;
		public float PracticeEffectiveness = float.MinValue;
		public float Beauty = float.MinValue;
		[XmlArrayItem("li")]
		public List<TagDef> Tags;
		[XmlIgnore]
		public TagData TagData;
		[XmlIgnore]
		public virtual bool Abstract
		{
			get { return false; }
		}

		[XmlIgnore]
		public bool IsWater
		{
			get { return Water > 0; }
		}

		/// <summary>
		/// Whether this ground offers the kind a plant or building asks for.
		/// </summary>
		public bool CheckVaild(g_emTerrainType kind)
		{
			return !Abstract && TerrainType == kind;
		}

		public static TerrainDef _Base = new TerrainDef()
		{
			_Init = true,
			TiledID = 0,
			Fertility = 0,
			PathCost = 1,
			DustPower = 0,
			IsFloor = 0,
			Water = 0,
			PracticeEffectiveness = 1,
			Beauty = 0,
		};
	}
}
