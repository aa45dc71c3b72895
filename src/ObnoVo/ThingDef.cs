/*
 * Describes one thing type as a tree of plain data classes that XmlSerializer fills from a def
 * file; only the block that matches the thing's Type is expected to be present. Lists marked with
 * XmlArrayItem("li") are written as repeated <li> elements. Fields with initializers keep those
 * defaults when the XML leaves them out, because the serializer only sets the elements it finds.
 * Members marked XmlIgnore are built in code from text fields: colors come from ParseColor, and
 * collider offsets are parsed and rotated on request by GetGridsData. TagData is not read from the
 * XML and stays empty until ThingMgr builds it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The def of an item, building, plant, storage space or npc body, read from
	/// Settings/ThingDef/*.xml. Only the sub-data of its Type is filled.
	/// </summary>
	public class ThingDef
	{
		public class ItemData
		{
			public g_emItemLable Lable;
			public g_emItemKind Kind;
			public int IsArt;
			public string FabaoSuffix;
			public g_emSeason Season;
			[XmlArrayItem("li")]
			public List<string> PhysicalLables;
			public FoodData Food;
			public ElixirData Elixir;
			public RotData Rot;
			public EquipData Equip;
			public MaterialData BeMaterial;
			public MadeData BeMade;
		}

		public class ElixirData
		{
			public float Ling;
			public float ZhuJi;
			public float TreeExp;
			public int BodyType;
			public float Reborn;
			public string Script;
			public string Modifier;
			public float Fesistance;
			public int Lingering;
			public int DiscipleOnly;
			public float RecoveryDuration;
			public float RecoveryValue;
			[XmlArrayItem("li")]
			public List<g_emDamageLable> RecoveryLable;
		}

		public class RotData
		{
			public float RotSpeed;
			public float TempMin;
			public float LingMax;
			public float DaysToRotStart;
			public string DestroyThing;
		}

		public class EquipData
		{
			public g_emWeaponKind WeaponKind;
			public string ModPath;
			public int ModelID;
			public string AttackSkill;
			public float AttackSpeed;
			public float AttackRange;
			public float Damage;
			[XmlArrayItem("li")]
			public List<string> AtkDamage;
			public float ArmorLingShield;
			public float TemperatureMaxAdd;
			public float TemperatureMinAdd;
			/// <summary>
			/// Defaults to 1 when the element is absent, so equipment keeps its stats unscaled
			/// unless the def sets a value.
			/// </summary>
			public float PropertyScaleFromStuff = 1;
			public string Modifier;
			public string ToolModifier;
			[XmlArrayItem("li")]
			public List<ItemEquptData> EquptData;
		}

		public class MaterialData
		{
			public string NamePrefix;
			[XmlElement("ColorWhenBeMain")]
			public string ColorWhenBeMainTxt;
			[XmlElement("ColorWhenBeFloor")]
			public string ColorWhenBeFloorTxt;
			[XmlElement("ColorWhenBeRoof")]
			public string ColorWhenBeRoofTxt;
			public int ClothesColorID;
			public int BuildingTileIDWhenBeMain;
			public float AttackSpeedWhenBeMain;
			public float LingShieldWhenBeMain;
			public float TemperatureMaxAddWhenBeMain;
			public float TemperatureMinAddWhenBeMain;
			/// <summary>
			/// These four rates all default to 1, which leaves work, ling and cost unchanged for
			/// stuff that does not set them.
			/// </summary>
			public float WorkSpeedCoefficientWhenBeMain = 1;
			public float WorktoBuildRate = 1;
			public float LingNumberRate = 1;
			public float CostRate = 1;

			/// <summary>
			/// None of the three colors is cached, so each read parses the text again. If no text
			/// is set at all, ParseColor returns white.
			/// </summary>
			[XmlIgnore]
			public Color ColorWhenBeMain { get { return ParseColor(ColorWhenBeMainTxt); } }
			[XmlIgnore]
			public Color ColorWhenBeFloor { get { return ParseColor(ColorWhenBeFloorTxt ?? ColorWhenBeMainTxt); } }
			[XmlIgnore]
			public Color ColorWhenBeRoof { get { return ParseColor(ColorWhenBeRoofTxt ?? ColorWhenBeMainTxt); } }

			/// <summary>
			/// How many of this stuff a make that asks for count takes.
			/// </summary>
			public int GetCostCount(int count)
			{
				// Rounds up and never goes below one. For example, count 3 with CostRate 1.5 gives
				// 4.5 and so 5, while CostRate 0 gives 0, which is raised to 1.
				return Mathf.Max(1, Mathf.CeilToInt(count * CostRate));
			}
		}

		public class MadeData
		{
			public int CostStuffCount;
			public float WorkToMake;
			public int InheritStuffTileID;
			[XmlArrayItem("li")]
			public List<StuffData> StuffCategories;
			[XmlArrayItem("li")]
			public List<ObnoVo.SaveLoad.ItemCostData> CostItems;
		}

		public class BuildingData
		{
			public g_emSelectMode BuildMode;
			public g_emProduceKind ProduceKind;
			public int ProducePriority;
			[XmlArrayItem("li")]
			public List<BuildingProduceMenuData> Produces;
			public int IsFloor;
			public int IsRoof;
			public int IsDoor;
			public int IsBed;
			public int IsVirtualBuilding;
			public int CanMakeRoom;
			public int NoColour;
			public int NoFengshui;
			public int OwnerCount;
			public int BePackage;
			public int ShowFree;
			/// <summary>
			/// Defaults to 9999 when the def gives no limit.
			/// </summary>
			public int MaxCount = 9999;
			public string FloorDefName;
			public string FillTarrain;
			public string WorkAnimation;
			public string Helper;
			public float PracticeEffectiveness;
			public g_emTerrainType TerrainAffordanceNeeded;
			/// <summary>
			/// Starts as an empty MadeData, so this field is non-null even for a def with no BeMade
			/// element.
			/// </summary>
			public MadeData BeMade = new MadeData();
		}

		public class PlantData
		{
			public g_emPlantKind Kind;
			public g_emTerrainType SowPlaceKind;
			public string SowPlaceTag;
			public int SowWork;
			public float FertilityMin;
			/// <summary>
			/// Both times default to 1 when they are not set.
			/// </summary>
			public float GrowTime = 1;
			public float HarvestTime = 1;
			public string GlowTexPath;
			public int WildClusterRadius;
			public int WildClusterSizeRangemin;
			public int WildClusterSizeRangemax;
		}

		public class HarvestData
		{
			[XmlArrayItem("li")]
			public List<g_emHarvestTag> Tags;
			public int DropWork;
			public int HarvestWork;
			public float HarvestValueMin;
			[XmlArrayItem("li")]
			public List<ItemGroup> HarvestItems;
			[XmlArrayItem("li")]
			public List<ItemGroup> DropItems;

			public bool CheckHarvestTag(g_emHarvestTag tag)
			{
				// A def without a Tags list matches no tag, so no null check is needed at the call
				// site.
				return Tags != null && Tags.Contains(tag);
			}
		}

		/// <summary>
		/// Footprint of a building facing Down: obstacle grids and work spaces as "x,y" offsets
		/// joined by ';'. Other facings rotate them.
		/// </summary>
		public class ColliderData
		{
			/// <summary>
			/// The default is a single obstacle on the building's own grid.
			/// </summary>
			public string Grids = "0,0";
			public string Workspaces;
			public float OffsetX;
			public float OffsetY;

			[XmlIgnore]
			public Vector3 Offset { get { return new Vector3(OffsetX, OffsetY, 0); } }

			public List<Vector2Int>[] GetGridsData(g_emThingDir dir)
			{
				// Index 0 holds the obstacle grids and index 1 the work spaces. A def with no
				// Workspaces gives an empty second list.
				return new List<Vector2Int>[] { Parse(Grids, dir), Parse(Workspaces, dir) };
			}

			private static List<Vector2Int> Parse(string s, g_emThingDir dir)
			{
				var rs = new List<Vector2Int>();
				if (string.IsNullOrEmpty(s))
				{
					return rs;
				}
				// Each entry is "x,y", and only its first two numbers are read. The offsets are
				// rotated from the Down facing. For the entry "1,0", Up gives (-1,0), Left gives
				// (0,1) and Right gives (0,-1); Down and any other facing keep (1,0).
				foreach (var p in s.Split(';'))
				{
					var xy = p.Split(',');
					int x = int.Parse(xy[0]);
					int y = int.Parse(xy[1]);
					switch (dir)
					{
						case g_emThingDir.Up: rs.Add(new Vector2Int(-x, -y)); break;
						case g_emThingDir.Left: rs.Add(new Vector2Int(-y, x)); break;
						case g_emThingDir.Right: rs.Add(new Vector2Int(y, -x)); break;
						default: rs.Add(new Vector2Int(x, y)); break;
					}
				}
				return rs;
			}
		}

		public class ElementData
		{
			public g_emElementKind Kind;
			public int Radius;
			public float Value;
		}

		public class FlammabilityData
		{
			public float Value;
			public string FlameSpawnThingDef;
			public float FlameSpawnChance;
		}

		[XmlAttribute]
		public string Name;
		/// <summary>
		/// Parent names another def whose fields ThingMgr.Resolve lays under this one.
		/// </summary>
		[XmlAttribute]
		public string Parent;
		[XmlAttribute]
		public g_emThingType Type;
		public string ThingName;
		public string Desc;
		public string TexPath;
		public float TexScale = 1;
		public int TileID;
		[XmlElement("Color")]
		public string ColorTxt;
		public int Rate;
		public float MaxHp;
		/// <summary>
		/// A stack holds 100 by default, and things are selectable unless the def sets 0.
		/// </summary>
		public int MaxStack = 100;
		public float LingMax;
		public int Beauty;
		public float Accommodate;
		public int IsStorage;
		public int SelectAble = 1;
		public string BindModifier;
		public g_emElementKind ElementKind;
		public g_emColliderKind ColliderKind;
		public ElementData Element;
		public ColliderData Collider = new ColliderData();
		public FlammabilityData Flammability;
		public ItemData Item;
		public BuildingData Building;
		public PlantData Plant;
		public HarvestData Harvest;
		[XmlArrayItem("li")]
		public List<MenuData> StoryBnts;
		[XmlArrayItem("li")]
		public List<TagDef> Tags;

		/// <summary>
		/// Left null by the serializer; ThingMgr.Resolve builds it from Tags after inheritance.
		/// </summary>
		[XmlIgnore]
		public TagData TagData;

		[XmlIgnore]
		public Color Color { get { return ParseColor(ColorTxt); } }

		/// <summary>
		/// TexPath may list several pictures joined by ','; index -1 picks one at random.
		/// </summary>
		public string GetTexPath(int index = 0)
		{
			if (string.IsNullOrEmpty(TexPath))
			{
				// A null or empty path is returned unchanged, without splitting.
				return TexPath;
			}
			var l = TexPath.Split(',');
			if (index < 0)
			{
				// Any negative index picks at random, not only -1.
				index = World.RandomRange(0, l.Length);
			}
			// An index past the end falls back to the last picture. For example, "a,b" with index
			// 5 gives "b".
			return l[Mathf.Min(index, l.Length - 1)];
		}

		/// <summary>
		/// "r,g,b[,a]" in 0..1; empty is white.
		/// </summary>
		public static Color ParseColor(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return Color.white;
			}
			var v = s.Split(',');
			// Invariant culture makes "0.5" parse the same in every locale. Alpha is 1 unless a
			// fourth part exists, so "1,0.5,0" gives (1, 0.5, 0, 1).
			float a = v.Length > 3 ? float.Parse(v[3], System.Globalization.CultureInfo.InvariantCulture) : 1f;
			return new Color(float.Parse(v[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(v[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(v[2], System.Globalization.CultureInfo.InvariantCulture), a);
		}
	}
}
