/*
 * Holds the game's static tables and small helpers that turn values into names, colours, ranks,
 * levels and chances. Most tables are dictionaries or arrays keyed by an enum or a level. The
 * SortedList thresholds are read through GetValueByMap, which walks the keys in ascending order.
 * Name lookups pass their text through TFMgr and fall back to the enum's name when a key is
 * missing. A few helpers reach into the world: RandomDamage hurts an npc through its body data,
 * and CanSee traces a grid line over the map.
 */
using System;
using System.Collections.Generic;
using ObnoVo.SaveLoad;
using UnityEngine;

namespace ObnoVo
{
	/// <summary>
	/// The game's fixed tables and the small rules built on them. A "map" is a list of thresholds:
	/// GetValueByMap gives the value of the highest threshold not above the input.
	/// </summary>
	public static class GameDefine
	{
		public class GameConst
		{
		}

		public class RoomKindData
		{
			public string Name;
		}

		public static Dictionary<g_emRoomKind, RoomKindData> m_RoomKindData = new Dictionary<g_emRoomKind, RoomKindData>();

		/// <summary>
		/// The result starts as the lowest key's value, so an input below every key still gets the
		/// first entry. After that, each value is taken while its key is not above v. With
		/// Ling2FabaoRate, v = 1500 passes 200 and 1000, stops at 3000, and gives 2. An empty map
		/// throws on Values[0].
		/// </summary>
		public static T GetValueByMap<T>(SortedList<float, T> map, float v)
		{
			T ret = map.Values[0];
			foreach (KeyValuePair<float, T> kv in map)
			{
				if (kv.Key > v)
					break;
				ret = kv.Value;
			}
			return ret;
		}

		/// <summary>
		/// Maps each work kind to the npc skill it trains or uses. Work kinds not listed, such as
		/// Carry or Clean, have no skill here.
		/// </summary>
		public static Dictionary<g_emBehaviourWorkKind, g_emNpcSkillType> BehaviourLinkSkill = new Dictionary<g_emBehaviourWorkKind, g_emNpcSkillType>()
		{
			{ g_emBehaviourWorkKind.Treat, g_emNpcSkillType.Medicine },
			{ g_emBehaviourWorkKind.Care, g_emNpcSkillType.Medicine },
			{ g_emBehaviourWorkKind.Cooking, g_emNpcSkillType.Cooking },
			{ g_emBehaviourWorkKind.Smithing, g_emNpcSkillType.Manual },
			{ g_emBehaviourWorkKind.Sew, g_emNpcSkillType.Manual },
			{ g_emBehaviourWorkKind.Handwork, g_emNpcSkillType.Manual },
			{ g_emBehaviourWorkKind.Plant, g_emNpcSkillType.Farming },
			{ g_emBehaviourWorkKind.Hunting, g_emNpcSkillType.Fight },
			{ g_emBehaviourWorkKind.Mine, g_emNpcSkillType.Mining },
			{ g_emBehaviourWorkKind.Cutoff, g_emNpcSkillType.Farming },
			{ g_emBehaviourWorkKind.Build, g_emNpcSkillType.Building },
		};

		/// <summary>
		/// Maps each produce kind to the work kind that does it. Several crafts share Handwork, and
		/// dan refining counts as Xiulian work.
		/// </summary>
		public static Dictionary<g_emProduceKind, g_emBehaviourWorkKind> ProdeceLinkWork = new Dictionary<g_emProduceKind, g_emBehaviourWorkKind>()
		{
			{ g_emProduceKind.None, g_emBehaviourWorkKind.None },
			{ g_emProduceKind.Cooking, g_emBehaviourWorkKind.Cooking },
			{ g_emProduceKind.CutWood, g_emBehaviourWorkKind.Handwork },
			{ g_emProduceKind.StoneWork, g_emBehaviourWorkKind.Handwork },
			{ g_emProduceKind.Smithing, g_emBehaviourWorkKind.Smithing },
			{ g_emProduceKind.Sew, g_emBehaviourWorkKind.Sew },
			{ g_emProduceKind.Handwork, g_emBehaviourWorkKind.Handwork },
			{ g_emProduceKind.DrugProduct, g_emBehaviourWorkKind.Treat },
			{ g_emProduceKind.RefiningDan, g_emBehaviourWorkKind.Xiulian },
			{ g_emProduceKind.Sacrifice, g_emBehaviourWorkKind.Handwork },
		};

		/// <summary>
		/// Work names in source text, translated by GetWorkName.
		/// </summary>
		private static Dictionary<g_emBehaviourWorkKind, string> WorkNames = new Dictionary<g_emBehaviourWorkKind, string>()
		{
			{ g_emBehaviourWorkKind.None, "无" },
			{ g_emBehaviourWorkKind.OutFire, "灭火" },
			{ g_emBehaviourWorkKind.Treat, "医疗" },
			{ g_emBehaviourWorkKind.Care, "看护" },
			{ g_emBehaviourWorkKind.Cooking, "烹饪" },
			{ g_emBehaviourWorkKind.Smithing, "锻造" },
			{ g_emBehaviourWorkKind.Sew, "缝纫" },
			{ g_emBehaviourWorkKind.Handwork, "手工" },
			{ g_emBehaviourWorkKind.Plant, "种植" },
			{ g_emBehaviourWorkKind.Hunting, "狩猎" },
			{ g_emBehaviourWorkKind.Mine, "采矿" },
			{ g_emBehaviourWorkKind.Cutoff, "伐木" },
			{ g_emBehaviourWorkKind.Build, "建造" },
			{ g_emBehaviourWorkKind.Carry, "搬运" },
			{ g_emBehaviourWorkKind.Clean, "清洁" },
			{ g_emBehaviourWorkKind.Rest, "休息" },
			{ g_emBehaviourWorkKind.Xiulian, "修炼" },
		};

		public static Dictionary<g_emBehaviourWorkKind, string> workBehaviourDesc = new Dictionary<g_emBehaviourWorkKind, string>()
		{
			{ g_emBehaviourWorkKind.OutFire, "扑灭地图上的火焰。" },
			{ g_emBehaviourWorkKind.Treat, "为受伤的人治疗伤势。" },
			{ g_emBehaviourWorkKind.Care, "照料卧床的病人。" },
			{ g_emBehaviourWorkKind.Cooking, "在灶台烹饪食物。" },
			{ g_emBehaviourWorkKind.Smithing, "在锻造台打造器物。" },
			{ g_emBehaviourWorkKind.Sew, "缝制衣物。" },
			{ g_emBehaviourWorkKind.Handwork, "加工木石等材料。" },
			{ g_emBehaviourWorkKind.Plant, "在种植区播种和收获。" },
			{ g_emBehaviourWorkKind.Hunting, "狩猎被标记的动物。" },
			{ g_emBehaviourWorkKind.Mine, "开采被标记的矿石。" },
			{ g_emBehaviourWorkKind.Cutoff, "砍伐被标记的树木。" },
			{ g_emBehaviourWorkKind.Build, "建造和修理建筑。" },
			{ g_emBehaviourWorkKind.Carry, "把物品搬到仓库或需要的地方。" },
			{ g_emBehaviourWorkKind.Clean, "清扫地面。" },
			{ g_emBehaviourWorkKind.Rest, "休息。" },
			{ g_emBehaviourWorkKind.Xiulian, "修炼。" },
		};

		/// <summary>
		/// The name of a work kind; the long form adds "工作".
		/// </summary>
		public static string GetWorkName(g_emBehaviourWorkKind kind, bool shortName = true)
		{
			string name;
			// Kinds without an entry use the enum name, which then goes through TFMgr like any
			// other name.
			if (!WorkNames.TryGetValue(kind, out name))
				name = kind.ToString();
			name = TFMgr.Get(name);
			// The long form appends the translated suffix to the already translated name.
			return shortName ? name : name + TFMgr.Get("工作");
		}

		/// <summary>
		/// Names for ordinary npcs. GetSkillName lets disciples override a few of them through
		/// DiscipleSkillNames.
		/// </summary>
		private static Dictionary<g_emNpcSkillType, string> SkillNames = new Dictionary<g_emNpcSkillType, string>()
		{
			{ g_emNpcSkillType.Fight, "格斗" },
			{ g_emNpcSkillType.Qi, "气功" },
			{ g_emNpcSkillType.DouFa, "斗法" },
			{ g_emNpcSkillType.DanQi, "丹器" },
			{ g_emNpcSkillType.Mining, "采矿" },
			{ g_emNpcSkillType.Farming, "种植" },
			{ g_emNpcSkillType.Building, "建造" },
			{ g_emNpcSkillType.Manual, "手工" },
			{ g_emNpcSkillType.SocialContact, "处世" },
			{ g_emNpcSkillType.Art, "艺术" },
			{ g_emNpcSkillType.Cooking, "烹饪" },
			{ g_emNpcSkillType.Medicine, "医术" },
			{ g_emNpcSkillType.Entertain, "娱乐" },
			{ g_emNpcSkillType.Fabao, "御器" },
			{ g_emNpcSkillType.FightSkill, "术法" },
			{ g_emNpcSkillType.Barrier, "护体" },
		};

		/// <summary>
		/// Inner disciples practise medicine and handwork as alchemy and artifact refining.
		/// </summary>
		private static Dictionary<g_emNpcSkillType, string> DiscipleSkillNames = new Dictionary<g_emNpcSkillType, string>()
		{
			{ g_emNpcSkillType.Medicine, "炼丹" },
			{ g_emNpcSkillType.Manual, "炼器" },
		};

		/// <summary>
		/// Disciple-only icons. Any other case builds the icon path from the skill's enum name.
		/// </summary>
		private static Dictionary<g_emNpcSkillType, string> DiscipleSkillIcons = new Dictionary<g_emNpcSkillType, string>()
		{
			{ g_emNpcSkillType.Fabao, "res/Sprs/ui/icon_jichuyujian" },
			{ g_emNpcSkillType.FightSkill, "res/Sprs/ui/icon_jichushufa" },
			{ g_emNpcSkillType.Barrier, "res/Sprs/ui/icon_jichuhuti" },
			{ g_emNpcSkillType.Medicine, "res/Sprs/ui/icon_jichuliandan" },
			{ g_emNpcSkillType.Manual, "res/Sprs/ui/icon_jichulianqi" },
		};

		private static Dictionary<g_emNpcSkillType, string> SkillDescs = new Dictionary<g_emNpcSkillType, string>()
		{
			{ g_emNpcSkillType.Fight, "近身搏斗的本领，影响狩猎与战斗。" },
			{ g_emNpcSkillType.Qi, "吐纳运气的本领。" },
			{ g_emNpcSkillType.DouFa, "与人斗法的本领。" },
			{ g_emNpcSkillType.DanQi, "炼制丹药与法器的本领。" },
			{ g_emNpcSkillType.Mining, "开采矿石的效率。" },
			{ g_emNpcSkillType.Farming, "种植与伐木的效率。" },
			{ g_emNpcSkillType.Building, "建造的速度与质量。" },
			{ g_emNpcSkillType.Manual, "锻造、缝纫与手工的速度与质量。" },
			{ g_emNpcSkillType.SocialContact, "与人相处的本领。" },
			{ g_emNpcSkillType.Art, "艺术的修养。" },
			{ g_emNpcSkillType.Cooking, "烹饪的速度与质量。" },
			{ g_emNpcSkillType.Medicine, "治疗伤病的本领。" },
			{ g_emNpcSkillType.Entertain, "娱乐的本领。" },
			{ g_emNpcSkillType.Fabao, "驾驭法宝的本领。" },
			{ g_emNpcSkillType.FightSkill, "施展术法的本领。" },
			{ g_emNpcSkillType.Barrier, "护体防御的本领。" },
		};

		public static string GetSkillName(g_emNpcSkillType type, bool disciple)
		{
			string name;
			// For a disciple the disciple name wins. When that is missing, or disciple is false,
			// the ordinary name is tried, then the enum name.
			if (!(disciple && DiscipleSkillNames.TryGetValue(type, out name)) && !SkillNames.TryGetValue(type, out name))
				name = type.ToString();
			return TFMgr.Get(name);
		}

		public static string GetSkillIcon(g_emNpcSkillType type, bool disciple)
		{
			string icon;
			if (disciple && DiscipleSkillIcons.TryGetValue(type, out icon))
				return icon;
			// Non-disciples, and disciple skills without an entry, get a path ending in the
			// lowercased enum name, such as icon_skill_mining for Mining.
			return "res/Sprs/ui/icon_skill_" + type.ToString().ToLower();
		}

		/// <summary>
		/// What the skill does, with the npc's level and liking.
		/// </summary>
		public static string GetSkillDesc(g_emNpcSkillType type, Npc npc)
		{
			string desc;
			// A skill without a description leaves desc null, which the next line turns into empty
			// text.
			SkillDescs.TryGetValue(type, out desc);
			// Disciple names are used in the header only when an npc is given and it is a
			// disciple.
			desc = string.Format("{0}\n{1}", GetSkillName(type, npc != null && npc.IsDisciple), TFMgr.Get(desc ?? string.Empty));
			if (npc != null)
			{
				desc += string.Format(TFMgr.Get("\n等级:{0}"), npc.PropertyMgr.SkillData.GetSkillLevel(type));
				// A love of 1 adds 喜欢, and 2 or more adds 非常喜欢. Zero or less adds nothing.
				int love = npc.PropertyMgr.SkillData.GetSkillLove(type);
				if (love > 0)
					desc += love >= 2 ? TFMgr.Get("\n非常喜欢") : TFMgr.Get("\n喜欢");
			}
			return desc;
		}

		private static Dictionary<g_emNpcBasePropertyType, string> BasePropertyNames = new Dictionary<g_emNpcBasePropertyType, string>()
		{
			{ g_emNpcBasePropertyType.Perception, "悟性" },
			{ g_emNpcBasePropertyType.Physique, "体质" },
			{ g_emNpcBasePropertyType.Charisma, "魅力" },
			{ g_emNpcBasePropertyType.Intelligence, "根骨" },
			{ g_emNpcBasePropertyType.Luck, "气运" },
			{ g_emNpcBasePropertyType.Consciousness, "意识" },
			{ g_emNpcBasePropertyType.Movement, "移动" },
			{ g_emNpcBasePropertyType.Operation, "操作" },
			{ g_emNpcBasePropertyType.Feeling, "感知" },
			{ g_emNpcBasePropertyType.Meridian, "经脉" },
			{ g_emNpcBasePropertyType.Pain, "疼痛" },
		};

		/// <summary>
		/// The five attributes of the chart, then potential.
		/// </summary>
		public static string[] BasePDesc = new string[]
		{
			"影响修炼与参悟的速度。",
			"影响生命、负重与抵抗伤病的能力。",
			"影响与人交往的成败。",
			"影响修炼的资质。",
			"影响机缘与炼制的成败。",
			"决定修炼所能达到的高度。",
		};

		public static string GetBasePropertyName(g_emNpcBasePropertyType type)
		{
			string name;
			// Unlisted properties show their enum name, translated like the others.
			return TFMgr.Get(BasePropertyNames.TryGetValue(type, out name) ? name : type.ToString());
		}

		/// <summary>
		/// The attributes and skills a backstory changes, one per line.
		/// </summary>
		public static string GetBackStoryLogicDesc(NpcBackstoryData data)
		{
			string desc = string.Empty;
			// Index i is cast to the property enum, so BaseProperty must follow the enum's order.
			// Each change line starts with a newline, so a non-empty result begins with one.
			for (int i = 0; i < data.BaseProperty.Length; i++)
			{
				if (data.BaseProperty[i] != 0)
					desc += string.Format("\n{0} {1}", GetBasePropertyName((g_emNpcBasePropertyType)i), GameUlt.GetPlusFlagString(data.BaseProperty[i]));
			}
			// SkillLove is read with SkillLevel's length, so it must be at least as long. A skill
			// can add both a change line and a liking line.
			for (int i = 0; i < data.SkillLevel.Length; i++)
			{
				if (data.SkillLevel[i] != 0)
					desc += string.Format("\n{0} {1}", GetSkillName((g_emNpcSkillType)i, false), GameUlt.GetPlusFlagString(data.SkillLevel[i]));
				if (data.SkillLove[i] > 0)
					desc += string.Format(TFMgr.Get("\n喜欢{0}"), GetSkillName((g_emNpcSkillType)i, false));
			}
			return desc;
		}

		/// <summary>
		/// Text with its story tags filled in for npc, other and ex; failtxt, or the raw text, when
		/// a tag cannot be filled.
		/// </summary>
		public static string GetFixedStory(Npc npc, string txt, Npc other = null, string ex = null, string failtxt = null)
		{
			if (string.IsNullOrEmpty(txt))
				return txt;
			// The text is translated before parsing, so when there is no failtxt, a failed parse
			// returns the untranslated txt.
			string ret = GMyUBB.inst.ParseStory(TFMgr.Get(txt), npc, other, ex);
			return ret ?? failtxt ?? txt;
		}

		/// <summary>
		/// Game seconds as days and hours; elapsed marks time already spent.
		/// </summary>
		public static string Time2String(float second, bool elapsed = false)
		{
			string s = GameUlt.Second2String(second);
			return elapsed ? TFMgr.Get("已") + s : s;
		}

		public static string BindUBBColor(Color c, string text)
		{
			// Wraps text in a UBB colour tag built from the colour's html form.
			return string.Format("[color=#{0}]{1}[/color]", c.Color2HtmlString(), text);
		}

		/// <summary>
		/// Rates 1-12: white, green, blue, purple, orange, red.
		/// </summary>
		public static Color GetRateColor(int rate)
		{
			// Checks run from the top rate down, so each colour covers its threshold and up: 8 is
			// purple, 4 is green, and 2 or less is white.
			if (rate >= 11) return GameUlt.HtmlString2Color("#E03C3C");
			if (rate >= 9) return GameUlt.HtmlString2Color("#F08C1E");
			if (rate >= 7) return GameUlt.HtmlString2Color("#B450E6");
			if (rate >= 5) return GameUlt.HtmlString2Color("#3C8CF0");
			if (rate >= 3) return GameUlt.HtmlString2Color("#3CC83C");
			return Color.white;
		}

		private static Dictionary<g_emItemLable, string> ItemLableNames = new Dictionary<g_emItemLable, string>()
		{
			{ g_emItemLable.Other, "其他" },
			{ g_emItemLable.Food, "食物" },
			{ g_emItemLable.Meat, "肉类" },
			{ g_emItemLable.Ingredient, "食材" },
			{ g_emItemLable.Condiment, "调料" },
			{ g_emItemLable.Plant, "植物" },
			{ g_emItemLable.PlantProduct, "农产品" },
			{ g_emItemLable.Wood, "木材" },
			{ g_emItemLable.WoodBlock, "木块" },
			{ g_emItemLable.Rock, "石料" },
			{ g_emItemLable.RockBlock, "石砖" },
			{ g_emItemLable.Metal, "矿石" },
			{ g_emItemLable.MetalBlock, "金属锭" },
			{ g_emItemLable.Leather, "皮革" },
			{ g_emItemLable.Cloth, "布料" },
			{ g_emItemLable.LeftoverMaterial, "边角料" },
			{ g_emItemLable.Garbage, "垃圾" },
			{ g_emItemLable.LingStone, "灵石" },
			{ g_emItemLable.SoulCrystal, "魂晶" },
			{ g_emItemLable.Drug, "药材" },
			{ g_emItemLable.Dan, "丹药" },
			{ g_emItemLable.SpellPaper, "符纸" },
			{ g_emItemLable.Spell, "符箓" },
			{ g_emItemLable.Esoterica, "秘籍" },
			{ g_emItemLable.Tool, "工具" },
			{ g_emItemLable.Weapon, "武器" },
			{ g_emItemLable.Clothes, "衣服" },
			{ g_emItemLable.Hat, "帽子" },
			{ g_emItemLable.Trousers, "裤子" },
			{ g_emItemLable.FightFabao, "法宝" },
			{ g_emItemLable.TreasureFabao, "宝物" },
		};

		public static string GetItemLalbeName(g_emItemLable lable)
		{
			string name;
			// Unlisted labels show their enum name, translated.
			return TFMgr.Get(ItemLableNames.TryGetValue(lable, out name) ? name : lable.ToString());
		}

		/// <summary>
		/// The item's name, or the name of its label when it names a label.
		/// </summary>
		public static string GetItemCostDataName(ItemCostData data)
		{
			// An item name wins over a tag. A name with no item def is shown as it stands.
			if (!string.IsNullOrEmpty(data.name))
			{
				ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Item, data.name);
				return def != null ? def.ThingName : data.name;
			}
			g_emItemLable lable;
			// A tag that parses as a label shows the label's name. Otherwise the raw tag is
			// returned, which is null when tag is null.
			if (!string.IsNullOrEmpty(data.tag) && Enum.TryParse(data.tag, out lable))
				return GetItemLalbeName(lable);
			return data.tag;
		}

		/// <summary>
		/// The materials a thing is made of.
		/// </summary>
		public static string GetBeMadeTip(ThingDef.MadeData made)
		{
			// A null recipe gives empty text. Stuff categories are listed only when there are some
			// and CostStuffCount is positive.
			if (made == null)
				return string.Empty;
			List<string> parts = new List<string>();
			if (made.StuffCategories != null && made.StuffCategories.Count > 0 && made.CostStuffCount > 0)
			{
				List<string> names = new List<string>();
				foreach (StuffData s in made.StuffCategories)
					names.Add(GetItemLalbeName(s.name));
				// Any of the stuff labels will do, so they are joined with 或 and share one count,
				// as in 木材或石料x5.
				parts.Add(string.Format("{0}x{1}", string.Join(TFMgr.Get("或"), names), made.CostStuffCount));
			}
			if (made.CostItems != null)
			{
				foreach (ItemCostData c in made.CostItems)
					parts.Add(string.Format("{0}x{1}", GetItemCostDataName(c), c.count));
			}
			// With no parts, only the 需要材料: prefix is returned.
			return TFMgr.Get("需要材料:") + string.Join(",", parts);
		}

		/// <summary>
		/// Both arrays are indexed by an element's int value, with 0 for None. Entry a is the
		/// element linked to a by engendering in ElementBorn, and by overcoming in ElementContrary.
		/// </summary>
		private static g_emElementKind[] ElementBorn = { g_emElementKind.None, g_emElementKind.Shui, g_emElementKind.Huo, g_emElementKind.Mu, g_emElementKind.Tu, g_emElementKind.Jin };
		/// <summary>
		/// CheckElementRelation tests both directions, so which side leads in these pairs does not
		/// change its result.
		/// </summary>
		private static g_emElementKind[] ElementContrary = { g_emElementKind.None, g_emElementKind.Mu, g_emElementKind.Tu, g_emElementKind.Huo, g_emElementKind.Jin, g_emElementKind.Shui };

		/// <summary>
		/// For each element, the one that overcomes it.
		/// </summary>
		public static int[] ReverseElementContraryMap = { 0, (int)g_emElementKind.Huo, (int)g_emElementKind.Jin, (int)g_emElementKind.Tu, (int)g_emElementKind.Shui, (int)g_emElementKind.Mu };

		/// <summary>
		/// Same, Born (one engenders the other), Contrary (one overcomes the other) or None.
		/// </summary>
		public static g_emElementRelation CheckElementRelation(g_emElementKind a, g_emElementKind b)
		{
			if (a == g_emElementKind.None || b == g_emElementKind.None)
				return g_emElementRelation.None;
			if (a == b)
				return g_emElementRelation.Same;
			// Born is tested before Contrary, and each test looks both ways, so swapping a and b
			// gives the same relation.
			if (ElementBorn[(int)a] == b || ElementBorn[(int)b] == a)
				return g_emElementRelation.Born;
			if (ElementContrary[(int)a] == b || ElementContrary[(int)b] == a)
				return g_emElementRelation.Contrary;
			return g_emElementRelation.None;
		}

		public static Color GetElementColor(g_emElementKind kind)
		{
			switch (kind)
			{
				case g_emElementKind.Jin: return GameUlt.HtmlString2Color("#FFD700");
				case g_emElementKind.Mu: return GameUlt.HtmlString2Color("#3CB43C");
				case g_emElementKind.Shui: return GameUlt.HtmlString2Color("#3C78F0");
				case g_emElementKind.Huo: return GameUlt.HtmlString2Color("#F03C28");
				case g_emElementKind.Tu: return GameUlt.HtmlString2Color("#A0783C");
			}
			// None, and any value without a case, is white.
			return Color.white;
		}

		/// <summary>
		/// Read through GetValueByMap: power 0.3 passes 0.2, stops at 0.35, and gives 1. Anything
		/// under 0.1, negatives included, gives 0.5.
		/// </summary>
		public static SortedList<float, float> ElementPower2PracticeEfficiency = new SortedList<float, float>()
		{
			{ float.MinValue, 0.5f }, { 0.1f, 0.8f }, { 0.2f, 1f }, { 0.35f, 1.2f }, { 0.5f, 1.5f },
		};

		public static Dictionary<g_emGongStageLevel, string> GongStageLevelTxt = new Dictionary<g_emGongStageLevel, string>()
		{
			{ g_emGongStageLevel.None, "炼气" },
			{ g_emGongStageLevel.ZhuJi, "筑基" },
			{ g_emGongStageLevel.Dan1, "金丹" },
			{ g_emGongStageLevel.Dan2, "元婴" },
			{ g_emGongStageLevel.God, "化神" },
			{ g_emGongStageLevel.God2, "返虚" },
		};

		/// <summary>
		/// Gong levels per stage: stage s holds levels 3s+1 to 3s+3.
		/// </summary>
		public const int GongLevelsPerStage = 3;

		public static int RandomGLevelFromGongLevel(g_emGongStageLevel stage)
		{
			// For a stage of value 2, this is 6 plus RandomRange(1, 4), landing in that stage's
			// levels.
			return (int)stage * GongLevelsPerStage + World.RandomRange(1, GongLevelsPerStage + 1);
		}

		public static g_emGongStageLevel GetGongStageLevel(int gLevel)
		{
			// The inverse: level 7 gives (7 - 1) / 3 = 2. Integer division truncates toward zero
			// and the clamp floors negatives, so levels 0 and below give stage 0. High levels are
			// capped at God2.
			return (g_emGongStageLevel)Mathf.Clamp((gLevel - 1) / GongLevelsPerStage, 0, (int)g_emGongStageLevel.God2);
		}

		/// <summary>
		/// Chance per stage that an outside disciple carries a title.
		/// </summary>
		public static float[] NpcLevel2TitleRate = { 0f, 0.05f, 0.1f, 0.2f, 0.4f, 0.6f };

		/// <summary>
		/// Gold core grades 1-9: the least value of each grade, best grade first.
		/// </summary>
		public static float[] GoldDanValue = { 9000f, 7000f, 5500f, 4000f, 3000f, 2000f, 1200f, 600f, 0f };

		/// <summary>
		/// Read through GetValueByMap: a value of 6000 passes 5500 (grade 3) and stops before 7000,
		/// so it gives grade 3. Anything under 600, negatives included, gives 9.
		/// </summary>
		public static SortedList<float, float> GoldDanLevel = MakeGoldDanLevel();

		private static SortedList<float, float> MakeGoldDanLevel()
		{
			SortedList<float, float> map = new SortedList<float, float>();
			for (int i = 0; i < GoldDanValue.Length; i++)
				map[GoldDanValue[i]] = i + 1;
			return map;
		}

		/// <summary>
		/// A value of 10 passes 8 and gives level 1. Negatives fall back to the first entry, level
		/// 0.
		/// </summary>
		public static SortedList<float, int> EsotericaRandomLevel = new SortedList<float, int>()
		{
			{ 0f, 0 }, { 8f, 1 }, { 13f, 2 }, { 16f, 3 },
		};

		/// <summary>
		/// 1500 ling gives rate 2, and 3000 or more gives 3.
		/// </summary>
		public static SortedList<float, int> Ling2FabaoRate = new SortedList<float, int>()
		{
			{ float.MinValue, 0 }, { 200f, 1 }, { 1000f, 2 }, { 3000f, 3 },
		};

		public static Dictionary<g_emPracticeResourceType, string> PracticeResourcTxts = new Dictionary<g_emPracticeResourceType, string>()
		{
			{ g_emPracticeResourceType.Ling, "灵气" },
		};

		/// <summary>
		/// Tables by mind state level 0-7.
		/// </summary>
		public static string[] MindState2Txt = { "崩溃", "低落", "烦躁", "平静", "舒畅", "愉悦", "通达", "空明" };
		/// <summary>
		/// Like MindState2Txt, each table has eight entries, so callers must keep the level within
		/// 0 to 7.
		/// </summary>
		public static float[] MindState2Demon = { 8f, 7f, 6f, 5f, 4f, 3f, 2f, 1f };
		public static float[] MindState2Refining = { -0.3f, -0.2f, -0.1f, 0f, 0.05f, 0.1f, 0.15f, 0.2f };
		public static float[] MindState2RefiningRate = { 0.5f, 0.7f, 0.85f, 1f, 1.05f, 1.1f, 1.15f, 1.2f };
		public static float[] MindState2PracticeSpeed = { 0.3f, 0.5f, 0.8f, 1f, 1.1f, 1.2f, 1.3f, 1.5f };

		/// <summary>
		/// By level, then by practice behaviour (None, Practice, Quiet, Skill); positive raises the mind state.
		/// </summary>
		public static float[][] MindStateChangeSpeeds =
		{
			new float[] { 0.02f, 0.01f, 0.06f, 0.01f },
			new float[] { 0.01f, 0f, 0.05f, 0f },
			new float[] { 0.01f, -0.01f, 0.04f, 0f },
			new float[] { 0f, -0.01f, 0.03f, -0.01f },
			new float[] { 0f, -0.02f, 0.02f, -0.01f },
			new float[] { -0.01f, -0.02f, 0.01f, -0.02f },
			new float[] { -0.01f, -0.03f, 0.01f, -0.02f },
			new float[] { -0.02f, -0.03f, 0f, -0.03f },
		};

		/// <summary>
		/// Chances out of 100 by social level -3..3: Talk, SayHello, Quarrel, Neglect, Insult, DeepTalk.
		/// </summary>
		public static Dictionary<int, float[]> SocialContactRate = new Dictionary<int, float[]>()
		{
			{ -3, new float[] { 10, 5, 25, 25, 25, 0 } },
			{ -2, new float[] { 15, 10, 20, 25, 15, 0 } },
			{ -1, new float[] { 25, 20, 15, 20, 8, 0 } },
			{ 0, new float[] { 35, 30, 8, 10, 3, 2 } },
			{ 1, new float[] { 40, 25, 5, 5, 1, 10 } },
			{ 2, new float[] { 40, 20, 3, 2, 0, 20 } },
			{ 3, new float[] { 35, 15, 2, 1, 0, 30 } },
		};

		/// <summary>
		/// For a fancy: Declaration, Amuse.
		/// </summary>
		public static Dictionary<int, float[]> LikeSocialContactRate = new Dictionary<int, float[]>()
		{
			{ -3, new float[] { 0, 5 } },
			{ -2, new float[] { 0, 10 } },
			{ -1, new float[] { 1, 15 } },
			{ 0, new float[] { 3, 20 } },
			{ 1, new float[] { 5, 25 } },
			{ 2, new float[] { 8, 30 } },
			{ 3, new float[] { 10, 30 } },
		};

		/// <summary>
		/// For a lover or spouse: Intimacy, Tenderness.
		/// </summary>
		public static Dictionary<int, float[]> LoverSocialContactRate = new Dictionary<int, float[]>()
		{
			{ -3, new float[] { 5, 5 } },
			{ -2, new float[] { 8, 8 } },
			{ -1, new float[] { 12, 12 } },
			{ 0, new float[] { 15, 15 } },
			{ 1, new float[] { 20, 20 } },
			{ 2, new float[] { 25, 25 } },
			{ 3, new float[] { 30, 30 } },
		};

		/// <summary>
		/// A bed can be shared with its owners only when they are all the npc's lovers.
		/// </summary>
		public static int CanShareThisBed(BuildingThing bed, Npc npc)
		{
			// A bed with no owner list can be shared. The result is an int flag, 1 for yes and 0
			// for no, and an empty owner list also gives 1.
			if (bed.Owners == null)
				return 1;
			foreach (Npc owner in bed.Owners)
			{
				// npc among the owners is skipped, so a bed it owns alone can be shared.
				if (owner == npc)
					continue;
				string rname;
				// The relation is read from each owner toward npc. The first owner who is not a
				// lover ends the check with 0.
				if (owner.PropertyMgr.RelationData.GetMaxRelationLevel(npc, out rname) != g_emRelationLevel.Lover)
					return 0;
			}
			return 1;
		}

		public static int[] SchoolMaxNpc = { 8, 12, 20, 30 };
		public static int[] SchoolMaxDNpc = { 2, 4, 8, 12 };

		public static int GetSchoolMaxNpc(g_emSchoolLevel level)
		{
			// Levels outside the table are clamped to its ends, so a level past the last one still
			// gets 30.
			return SchoolMaxNpc[Mathf.Clamp((int)level, 0, SchoolMaxNpc.Length - 1)];
		}

		public static int GetSchoolMaxDNpc(g_emSchoolLevel level)
		{
			// Clamped the same way, so high levels get 12.
			return SchoolMaxDNpc[Mathf.Clamp((int)level, 0, SchoolMaxDNpc.Length - 1)];
		}

		public static Dictionary<g_emSchoolLevel, string> SchoolLevelTxts = new Dictionary<g_emSchoolLevel, string>()
		{
			{ g_emSchoolLevel.None, "无" },
			{ g_emSchoolLevel.Zhai, "山寨" },
			{ g_emSchoolLevel.Pai, "门派" },
			{ g_emSchoolLevel.Dong, "洞天" },
		};

		/// <summary>
		/// Score 5000 passes 3000, stops at 10000, and gives Pai. Scores under 3000, negatives
		/// included, give Zhai.
		/// </summary>
		public static SortedList<float, int> SchoolScore2Level = new SortedList<float, int>()
		{
			{ float.MinValue, (int)g_emSchoolLevel.Zhai }, { 3000f, (int)g_emSchoolLevel.Pai }, { 10000f, (int)g_emSchoolLevel.Dong },
		};

		/// <summary>
		/// Score 2000 passes 1500, stops at 4000, and gives 2.
		/// </summary>
		public static SortedList<float, int> SchoolScore2EnemeyLevel = new SortedList<float, int>()
		{
			{ float.MinValue, 0 }, { 500f, 1 }, { 1500f, 2 }, { 4000f, 3 }, { 8000f, 4 },
		};

		public static string[] SchoolScoreLevelTxts = { "默默无闻", "小有名气", "声名鹊起", "名动一方", "威震天下" };

		/// <summary>
		/// Gives levels 0 to 5, one per entry of UnLockLevel2Event.
		/// </summary>
		public static SortedList<float, int> UnLockScore2Level = new SortedList<float, int>()
		{
			{ float.MinValue, 0 }, { 100f, 1 }, { 400f, 2 }, { 1000f, 3 }, { 2500f, 4 }, { 6000f, 5 },
		};

		/// <summary>
		/// The event told when the sect reaches each unlock level.
		/// </summary>
		public static int[] UnLockLevel2Event = { 0, 10014, 10015, 10016, 10017, 10018 };

		public static Dictionary<g_emPrestigeRank, string> PrestigeTxts = new Dictionary<g_emPrestigeRank, string>()
		{
			{ g_emPrestigeRank.None, "无名" },
			{ g_emPrestigeRank.Rank23, "魔道巨擘" },
			{ g_emPrestigeRank.Rank22, "魔道" },
			{ g_emPrestigeRank.Rank21, "旁门左道" },
			{ g_emPrestigeRank.Rank0, "亦正亦邪" },
			{ g_emPrestigeRank.Rank11, "名门" },
			{ g_emPrestigeRank.Rank12, "正道" },
			{ g_emPrestigeRank.Rank13, "正道魁首" },
		};

		/// <summary>
		/// Power 7 passes 5, stops at 10, and gives 优秀. Anything under -5 gives 极差.
		/// </summary>
		public static SortedList<float, string> TangMasterPowerDesc = new SortedList<float, string>()
		{
			{ float.MinValue, "极差" }, { -5f, "较差" }, { 0f, "一般" }, { 5f, "优秀" }, { 10f, "卓越" },
		};

		/// <summary>
		/// A key equal to the input is taken, so pressure of exactly 5 already reads as 适中.
		/// </summary>
		public static SortedList<float, string> TangMasterPressureDesc = new SortedList<float, string>()
		{
			{ float.MinValue, "轻松" }, { 5f, "适中" }, { 10f, "繁重" }, { 20f, "不堪重负" },
		};

		/// <summary>
		/// Tables by feng shui rank, Best to Worst.
		/// </summary>
		public static float[] BuildingFengshui2Q = { 0f, 0.2f, 0.1f, 0f, -0.1f, -0.2f, -0.3f };
		/// <summary>
		/// Like BuildingFengshui2Q, these tables hold seven entries each, following the rank list
		/// described above.
		/// </summary>
		public static float[] BuildingFengshui2Efficiency = { 0f, 0.3f, 0.15f, 0f, -0.1f, -0.2f, -0.3f };
		public static float[] BuildingFengshui2Success = { 0f, 0.1f, 0.05f, 0f, -0.05f, -0.1f, -0.15f };
		public static float[] FengShuiRefining = { 0f, 2f, 1f, 0f, -1f, -2f, -3f };
		/// <summary>
		/// The sect's converted ranks are averaged and passed to GetSchoollFengshui. An average of
		/// 75 gives Good, which covers 65 to below 90.
		/// </summary>
		public static int[] SchoolFengshuiConvert = { 50, 100, 75, 50, 25, 10, 0 };

		public static Dictionary<g_emFengshuiRank, string> FengshuiTxts = new Dictionary<g_emFengshuiRank, string>()
		{
			{ g_emFengshuiRank.None, "无" },
			{ g_emFengshuiRank.Best, "大吉" },
			{ g_emFengshuiRank.Good, "吉" },
			{ g_emFengshuiRank.Funny, "平" },
			{ g_emFengshuiRank.Bad, "凶" },
			{ g_emFengshuiRank.VeryBad, "大凶" },
			{ g_emFengshuiRank.Worst, "极凶" },
		};

		public static Dictionary<g_emFengshuiRank, string> SchoolFengshuiTxts = new Dictionary<g_emFengshuiRank, string>()
		{
			{ g_emFengshuiRank.None, "无" },
			{ g_emFengshuiRank.Best, "洞天福地" },
			{ g_emFengshuiRank.Good, "钟灵毓秀" },
			{ g_emFengshuiRank.Funny, "平平无奇" },
			{ g_emFengshuiRank.Bad, "穷山恶水" },
			{ g_emFengshuiRank.VeryBad, "凶煞之地" },
			{ g_emFengshuiRank.Worst, "绝地" },
		};

		/// <summary>
		/// A building's rank from the power of its element around it.
		/// </summary>
		public static g_emFengshuiRank GetBuildingFengshui(float power)
		{
			// Checks run from the top down: power 0.3 is below 0.35 but at least 0.2, so it is
			// Funny. Under 0.05, negatives included, is Worst.
			if (power >= 0.5f) return g_emFengshuiRank.Best;
			if (power >= 0.35f) return g_emFengshuiRank.Good;
			if (power >= 0.2f) return g_emFengshuiRank.Funny;
			if (power >= 0.12f) return g_emFengshuiRank.Bad;
			if (power >= 0.05f) return g_emFengshuiRank.VeryBad;
			return g_emFengshuiRank.Worst;
		}

		/// <summary>
		/// The sect's rank from the mean of its buildings' converted ranks.
		/// </summary>
		public static g_emFengshuiRank GetSchoollFengshui(float value)
		{
			// A value of 50 gives Funny, and exactly 90 already gives Best.
			if (value >= 90f) return g_emFengshuiRank.Best;
			if (value >= 65f) return g_emFengshuiRank.Good;
			if (value >= 40f) return g_emFengshuiRank.Funny;
			if (value >= 20f) return g_emFengshuiRank.Bad;
			if (value >= 5f) return g_emFengshuiRank.VeryBad;
			return g_emFengshuiRank.Worst;
		}

		/// <summary>
		/// A room's layout, the share of its grids free of feng-shui buildings: good from half free,
		/// bad when crowded or empty.
		/// </summary>
		public static SortedList<float, float> LayoutValueLevel = new SortedList<float, float>()
		{
			{ float.MinValue, -1f }, { 0.5f, 1f }, { 1f, -1f },
		};

		/// <summary>
		/// Uses the same keys as LayoutValueLevel. A share below 0.5 is 拥挤 with value -1, a share
		/// of 0.7 is 宽敞 with value 1, and a share of exactly 1 is 空旷 with value -1 again.
		/// </summary>
		public static SortedList<float, string> LayoutValueDesc = new SortedList<float, string>()
		{
			{ float.MinValue, "拥挤" }, { 0.5f, "宽敞" }, { 1f, "空旷" },
		};

		/// <summary>
		/// Impression 10 is 舒适, and anything below 0 is 压抑.
		/// </summary>
		public static SortedList<float, string> ImpressionValueDesc = new SortedList<float, string>()
		{
			{ float.MinValue, "压抑" }, { 0f, "普通" }, { 10f, "舒适" }, { 30f, "华丽" },
		};

		/// <summary>
		/// Beauty from 5 to below 15 is 美观, and negatives are 丑陋.
		/// </summary>
		public static SortedList<float, string> BeautyValueDesc = new SortedList<float, string>()
		{
			{ float.MinValue, "丑陋" }, { 0f, "普通" }, { 5f, "美观" }, { 15f, "精美" },
		};

		/// <summary>
		/// The four fixed characters of newbie mode: sex, first name, last name.
		/// </summary>
		public static string[][] NewbeeNpcs =
		{
			new string[] { "1", "张", "青山" },
			new string[] { "2", "柳", "如烟" },
			new string[] { "1", "陈", "守拙" },
			new string[] { "2", "苏", "晚晴" },
		};

		/// <summary>
		/// Camera looks: name, colour lookup texture (0 is none).
		/// </summary>
		public static string[][] CameraEffect =
		{
			new string[] { "无", null },
			new string[] { "暖色", "Lut/Warm" },
			new string[] { "冷色", "Lut/Cold" },
			new string[] { "复古", "Lut/Old" },
		};

		/// <summary>
		/// Gives npc one damage picked from names, to a random body part.
		/// </summary>
		public static void RandomDamage(Npc npc, List<string> names, float p, string from)
		{
			// Does nothing without an npc or names. Otherwise the index is drawn with
			// RandomRange(0, Count).
			if (npc == null || names == null || names.Count == 0)
				return;
			NpcBodyData.NpcDamage d = npc.PropertyMgr.BodyData.RandomDamage(p, names[World.RandomRange(0, names.Count)]);
			// From is set only when a damage comes back.
			if (d != null)
				d.From = from;
		}

		/// <summary>
		/// Each pack hits by its Rate, on a random part of its Kind, scaled by its Value.
		/// </summary>
		public static void RandomDamage(Npc npc, List<NpcDamagePackUnit> packs, float p, string from)
		{
			// An empty pack list passes this check and simply adds nothing.
			if (npc == null || packs == null)
				return;
			foreach (NpcDamagePackUnit pack in packs)
			{
				// Each pack rolls on its own, so one call may add several damages or none.
				if (!World.RandomRate(pack.Rate))
					continue;
				// Severity is p scaled by the pack's Value: p of 10 with Value 0.5 gives 5.
				NpcBodyData.NpcDamage d = npc.PropertyMgr.BodyData.RandomDamage(p * pack.Value, pack.Damage, pack.Kind);
				if (d != null)
					d.From = from;
			}
		}

		/// <summary>
		/// True when nothing blocks the straight line between the two grids.
		/// </summary>
		public static bool CanSee(int from, int to)
		{
			// Walks the grid line between the two keys with Bresenham's algorithm. When from
			// equals to, the loop never runs and the result is true.
			Map map = World.Instance.map;
			int x0, y0, x1, y1;
			GridMgr.Inst.Key2P(from, out x0, out y0);
			GridMgr.Inst.Key2P(to, out x1, out y1);
			int dx = Math.Abs(x1 - x0), dy = Math.Abs(y1 - y0);
			int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
			// err tracks drift from the true line. Each step moves x, y or both, and a diagonal
			// move happens when both tests pass.
			int err = dx - dy;
			while (x0 != x1 || y0 != y1)
			{
				int e2 = 2 * err;
				if (e2 > -dy) { err -= dy; x0 += sx; }
				if (e2 < dx) { err += dx; y0 += sy; }
				// Only cells strictly between the ends are tested. From (0,0) to (3,1) the walk
				// checks (1,0) and (2,1), so a blocked start or end cell never blocks sight.
				if ((x0 != x1 || y0 != y1) && !map.CheckGridWalkAble(GridMgr.Inst.P2Key(x0, y0)))
					return false;
			}
			return true;
		}
	}
}
