/*
 * Loads esoterica templates from a tab table and preset esoterica definitions from XML, generates
 * random esoterica instances from those templates, and applies an instance's effects to an NPC
 * when it is learned. Init must run first: it publishes the singleton and fills the template and
 * preset maps that every lookup and generator relies on. Instances, whether generated or preset,
 * live in one map keyed by ID; each instance points back to its definition through TID. The ID
 * counter MID and the instance map are written out in Save and restored in Load, so generated IDs
 * keep increasing across sessions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
	/// <summary>
	/// 秘籍管理器（一层单例）
	/// </summary>
	[XLua.LuaCallCSharp(XLua.GenFlag.No)]
	public class EsotericaMgr : IManagerModule
	{
		public static EsotericaMgr Instance { get; private set; }

		/// <summary>
		/// Name-part tables, each opened on first use by RandomName or RandomEsoterica and then
		/// reused.
		/// </summary>
		private KTabObject ElementPrefix;
		private KTabObject GongPrefix;
		private KTabObject StoryPrefix;
		private KTabObject Suffix;
		private KTabObject SkillSuffix;
		private KTabObject SkillMid;
		// 模板缓存 <名称,模板定义>
		private Dictionary<string, EsotericaTemplateData> m_mapTemplates = new Dictionary<string, EsotericaTemplateData>();

		// 系统预设秘籍
		private Dictionary<string, EsoteriacDef> m_mapSysEsoterica = new Dictionary<string, EsoteriacDef>();

		// 根据类型存储 1级:模板类型 2级:名称集合
		private Dictionary<g_emEsotericaType, List<string>> m_mapTemplateTypeLink = new Dictionary<g_emEsotericaType, List<string>>();

		// 最终秘籍 <ID,秘籍数据>
		private Dictionary<string, EsotericaData> m_mapEsoterica = new Dictionary<string, EsotericaData>();

		/// <summary> 临时ID自增长种子 </summary>
		private int MID = 100000;

		public EsotericaMgr () { }


		/// <summary>
		/// Templates are loaded before the XML presets; both maps are filled before any lookup.
		/// </summary>
		public override void Init()
		{
			Instance = this;
			InitTemplates();

			InitSystemEsoteriac();
		}
		/// <summary>
		/// Preset definitions take priority; only when no preset matches is the ID looked up as a
		/// template key, which carries a leading underscore.
		/// </summary>
		public EsoteriacDef GetEsotericaTemplate(string ID)
		{
			EsoteriacDef def = GetEsotericaDef(ID);
			if (def == null)
			{
				def = m_mapTemplates[ID];
			}
			return def;
		}
		/// <summary>
		/// 载入模板                                                                  
		/// </summary>
		private void InitTemplates()
		{
			string path = GFileUtil.LocateFile("Settings/Esoterica/EsotericaLables.txt");
			string value = GFileUtil.ReadTXT(path.Replace("\\", "/"), true);
			KTabObject table = KTabReader.OpenString(value, System.Text.Encoding.UTF8);
			// Reading starts at row 3. A row that throws is logged with its row number and
			// skipped, so one bad row does not stop the load.
			for (int row = 3; row <= table.Row; row++)
			{
				try
				{
					EsotericaTemplateData data = new EsotericaTemplateData();
					data.Name = table.GetValue<string>(row, "ID");

					if (string.IsNullOrEmpty(data.Name)) continue;

					// Template keys get a "_" prefix; the language pass below adds the same prefix
					// so its rows match these keys.
					data.Name = "_" + data.Name;
					data.Type = table.GetValue<g_emEsotericaType>(row, "Type");
					data.Kind = table.GetValue<g_emEsotericaUnitKind>(row, "Kind");
					data.PName = table.GetValue<string>(row, "Name");
					data.IsAddv = table.GetValue<int>(row, "IsAddV") > 0;
					data.Desc = table.GetValue<string>(row, "Desc");
					// MidName holds comma-separated name fragments that RandomName picks from.
					data.MidNames = table.GetValue<string>(row, "MidName").Split(',');
					data.GLevel = table.GetValue<g_emGongStageLevel>(row, "GLevel");
					data._Init = true;

					// value列读取方式
					var valueStr = table.GetValue<string>(row, "Value");
					// Value is a '|'-separated list of floats, e.g. "1|2.5|4" gives [1, 2.5, 4];
					// an empty cell leaves Values unset.
					if (!string.IsNullOrEmpty(valueStr))
					{
						data.Values = new List<float>();
						string[] values = valueStr.Split('|');
						foreach (var item in values)
						{
							data.Values.Add(float.Parse(item));
						}

					}

					m_mapTemplates[data.Name] = data;
					// Keeps a per-type list of template keys so RandomTemplate can draw from a
					// single type.
					if (!m_mapTemplateTypeLink.ContainsKey(data.Type))
					{
						m_mapTemplateTypeLink[data.Type] = new List<string>();
					}
					m_mapTemplateTypeLink[data.Type].Add(data.Name);

				}
				catch (Exception ex)
				{
					KLog.Err(path + "\nROW:" + row + "\n" + ex.ToString());
				}
			}

			//lang
			{
				// The optional language table overrides Desc (falling back to the current text)
				// and replaces MidNames, but only for IDs already loaded above.
				KTabObject mTable = ModsMgr.Instance.OpenTableLanguage("Settings/Esoterica/EsotericaLables.txt", System.Text.Encoding.UTF8);
				if (mTable != null)
				{
					for (int row = 3; row <= mTable.Row; row++)
					{
						try
						{
							string name = mTable.GetValue<string>(row, "ID");
							if (string.IsNullOrEmpty(name)) continue;

							name = "_" + name;
							EsotericaTemplateData data = null;
							if (m_mapTemplates.TryGetValue(name, out data))
							{
								data.Desc = mTable.GetValue<string>(row, "Desc", data.Desc);
								var middesc = mTable.GetValue<string>(row, "MidName");
								data.MidNames = middesc.Split(',');
							}
						}
						catch (Exception ex)
						{
							KLog.Err(path + "\nROW:" + row + "\n" + ex.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// 初始化系统预设秘籍 xml描述
		/// </summary>
		private void InitSystemEsoteriac()
		{
			KLog.Log(KLogLevel.Debug, "Load EsoteriacDef");

			Instance = this;
			m_mapSysEsoterica.Clear();

			// A definition loaded later with the same Name replaces the earlier one.
			ModsMgr.Instance.LoadXmlDefs<EsoteriacDefs>("Settings/Esoterica", (biomes, flag) =>
			{
				foreach (EsoteriacDef def in biomes.datas)
				{
					if (!m_mapSysEsoterica.ContainsKey(def.Name))
						m_mapSysEsoterica.Add(def.Name, def);
					else m_mapSysEsoterica[def.Name] = def;
				}
			}, "*.xml");
			// Language overrides are applied only after all XML files are in the map.
			ModsMgr.Instance.DoXmlDefsLanguage<EsoteriacDef>("Settings/Esoterica", m_mapSysEsoterica);
			KLog.Log(KLogLevel.Debug, "Load EsoteriacDef Count:" + m_mapSysEsoterica.Count);
		}

		/// <summary>
		/// Inheritance is resolved lazily: the first read of an unresolved def merges it with its
		/// Parent (resolved recursively the same way) or with EsoteriacDef._Base, then marks it
		/// _Init so later reads skip the merge.
		/// </summary>
		public EsoteriacDef GetEsotericaDef(string name)
		{
			EsoteriacDef def = null;
			m_mapSysEsoterica.TryGetValue(name, out def);
			if (def != null && !def._Init)
			{
				EsoteriacDef inheritDef = EsoteriacDef._Base;
				if (!string.IsNullOrEmpty(def.Parent))
				{
					inheritDef = GetEsotericaDef(def.Parent);
				}

				def = GameUlt.InheritClass(def, inheritDef);
				def._Init = true;
			}

			return def;

		}

		// 习得秘籍 通用方法
		public void EsotericaFinish(Npc npc, string id, bool msg = true, bool check = true)
		{
			if (npc.PropertyMgr.Practice != null)
			{
				if (check && npc.PropertyMgr.Practice.EsotericaList != null && npc.PropertyMgr.Practice.EsotericaList.Contains(id))
					return;
			}


			// The instance's TID selects the definition: a preset def for system esoterica, an
			// underscore-keyed template otherwise.
			var esoterica = GetEsoterica(id);
			var trueTmp = GetEsotericaTemplate(esoterica.TID);

			// 是否新发现的秘籍 给予文心
			if (!trueTmp.IsSysEsoteriac)
			{
				if (!esoterica.Learned) SchoolMgr.Instance.AddSchoolData(g_emSchoolData.FoundEsoterica, 1);
				esoterica.Learned = true;
				if (esoterica.NpcExp != null) esoterica.NpcExp.Clear();
			}

			// 五行相生

			float rate = 1;
			// The five-element multiplier applies only to elements above PHYSICS and only when the
			// NPC has a Practice: 2 when the esoterica's element generates the NPC's gong element,
			// 0.5 when it counters it, and 1 otherwise.
			if (esoterica.Element > g_emElementKind.PHYSICS && npc.PropertyMgr.Practice != null)        // 为了过滤战技和丹方
			{
				var relation = GameDefine.CheckElementRelation(esoterica.Element, npc.PropertyMgr.Practice.Gong.ElementKind);
				if (relation == g_emElementRelation.Born)
				{
					rate = 2;
				}
				else if (relation == g_emElementRelation.Contrary)
				{
					rate = 0.5f;
				}
				else if (relation == g_emElementRelation.Same)
				{
					rate = 1;
				}
			}


			if (!trueTmp.IsSysEsoteriac)
			{
				// Any non-system definition returned by the lookup is treated as a template, and
				// its Kind decides the effect.
				var tmp = trueTmp as EsotericaTemplateData;

				switch (tmp.Kind)
				{
					case g_emEsotericaUnitKind.Property:
						// With a Value of 10 and a generating element, IsAddv adds 20 through the
						// first amount argument; otherwise the 20 goes through the second
						// argument.
						if (tmp.IsAddv) npc.PropertyMgr.ModifierProperty(tmp.PName, esoterica.Value * rate, 0, 0, 0);
						else npc.PropertyMgr.ModifierProperty(tmp.PName, 0, esoterica.Value * rate, 0, 0);
						break;
					case g_emEsotericaUnitKind.SkillExp:
						// PName has to match an enum member name exactly, or Enum.Parse throws.
						g_emNpcSkillType skillType = (g_emNpcSkillType)Enum.Parse(typeof(g_emNpcSkillType), tmp.PName);
						npc.PropertyMgr.SkillData.AddSkillExp(skillType, esoterica.Value * rate);
						break;
					case g_emEsotericaUnitKind.Flag:
						g_emNpcSpecailFlag flag = (g_emNpcSpecailFlag)Enum.Parse(typeof(g_emNpcSpecailFlag), tmp.PName);
						npc.AddSpecialFlag(flag, 1);

						break;
					case g_emEsotericaUnitKind.FiveBase:
						g_emNpcBasePropertyType type = (g_emNpcBasePropertyType)Enum.Parse(typeof(g_emNpcBasePropertyType), tmp.PName);
						npc.PropertyMgr.BaseData.AddAddion(type, esoterica.Value * rate, 0);


						break;
					// A generated fight-skill esoterica stores its skill definition name in
					// SValue.
					case g_emEsotericaUnitKind.FightSkill:
						// 名称
						npc.FightBody.AddSkill(esoterica.SValue);          // 使用的战技名称
						break;
					case g_emEsotericaUnitKind.Dan:
						if (npc.PropertyMgr.Practice != null) npc.PropertyMgr.Practice.LearnDanFormulas(esoterica.Name);
						break;
					case g_emEsotericaUnitKind.Spell:
						if (npc.PropertyMgr.Practice != null) npc.PropertyMgr.Practice.LearnSpell(esoterica.Name);
						break;

				}
			}

			else
			{
				// For a male player NPC on the map (AtG) with an intact Genitals part, a preset
				// with MyTreasure > 0 drops a renamed item whose Rate is between 3 and 10, and
				// only when msg is set.
				if (msg && npc.IsPlayerThing && trueTmp.MyTreasure > 0 && npc != null && npc.AtG && npc.Sex == g_emNpcSex.Male && npc.PropertyMgr != null && npc.PropertyMgr.BodyData != null && npc.PropertyMgr.BodyData.GetPart("Genitals") != null && npc.PropertyMgr.BodyData.GetPart("Genitals").Integrity > 0)
				{
					ItemThing item = ItemRandomMachine.RandomItem("Item_Baobeier");
					if (item != null)
					{
						item.SetName(npc.GetName() + TFMgr.Get("的宝贝"));
						item.Rate = World.RandomRange(3, 10);
						npc.map.DropItem(item, npc.Key, true, true, false);
					}
				}
				// 战技
				if (trueTmp.Skills != null)
				{
					foreach (var item in trueTmp.Skills)
					{
						npc.FightBody.AddSkill(item);
					}
				}
				// 丹方
				if (trueTmp.Dans != null && npc.PropertyMgr.Practice != null)
				{
					foreach (var item in trueTmp.Dans)
					{
						npc.PropertyMgr.Practice.LearnDanFormulas(item);
					}
				}
				// 解锁地区
				if (trueTmp.Places != null)
				{
					foreach (var item in trueTmp.Places)
					{
						PlacesMgr.Instance.UnLockPlace(item);
					}
				}
				// 剧情指派
				if (trueTmp.Secrets != null)
				{
					foreach (int item in trueTmp.Secrets)
					{
						MapStoryMgr.Instance.AddSecret(item);

					}
				}
				// 获取FLAG
				if (trueTmp.Flags != null)
				{
					foreach (var item in trueTmp.Flags)
					{
						npc.AddSpecialFlag(item, 1);
					}
				}
				//地煞七十二功法（是属性方法长出的技）
				if (trueTmp.Magics != null && npc.PropertyMgr.Practice != null)
				{
					foreach (var item in trueTmp.Magics)
					{
						npc.PropertyMgr.Practice.AddMagic(item);
					}
				}
				//训兽秘术（天赋技）
				if (trueTmp.Spells != null && npc.PropertyMgr.Practice != null)
				{
					foreach (var item in trueTmp.Spells)
					{
						npc.PropertyMgr.Practice.LearnSpell(item);
					}
				}
				//打开建筑按钮
				if (trueTmp.Buildings != null)
				{
					foreach (var item in trueTmp.Buildings)
					{
						SchoolMgr.Instance.UnLockBuilding(item);
					}
				}
				if (!string.IsNullOrEmpty(trueTmp.Modifier))
				{
					npc.AddModifier(trueTmp.Modifier, 1, true, 1);
				}
			}
			// 获得
			if (npc.IsPlayerThing)
			{
				if (msg) Wnd_Message.Show(string.Format(TFMgr.Get("{0}习得[{1}]\n[color=#D06508]{2}[/color]"), npc.GetName(), esoterica.DisplayName, trueTmp.GetEffectDesc(esoterica)), 1, null, true, TFMgr.Get("秘籍"));

			}



			// Raised on every path that gets past the early return at the top.
			EventMgr.Instance.EventTrigger(g_emEvent.EsotericaChanged, npc);
		}

		//获取秘技专用
		public bool CanLearnEsoterica(string id, Npc npc)
		{
			// An unknown ID returns false; a known one needs the NPC's Practice to be non-null and
			// its gong level to reach the instance's GLevel.
			var esoterica = GetEsoterica(id);
			if (esoterica == null) return false;
			if (npc.PropertyMgr.Practice.GongStateLevel < esoterica.GLevel) return false;
			return true;
		}

		public EsotericaData GetEsoterica(string id)
		{
			EsotericaData i = null;
			m_mapEsoterica.TryGetValue(id, out i);

			return i;
		}

		/// <summary>
		/// Only instances that were never learned are removed. For a fight-skill template, the
		/// skill definition generated for it is removed as well. The ID has to exist, because data
		/// is dereferenced without a check.
		/// </summary>
		public void RemoveEsoterica(string id)
		{
			var data = GetEsoterica(id);
			if (!data.Learned)
			{
				m_mapEsoterica.Remove(id);
				if ((GetEsotericaTemplate(data.TID) as EsotericaTemplateData).Kind == g_emEsotericaUnitKind.FightSkill)
				{
					FightMgr.Instance.SkillTemplate.RemoveDef(data.SValue);
				}
			}
			

		}

		#region Save Load
		/// <summary>
		/// Samples are redrawn until the rounded-up value lands in [min, max]; mu 3, sigma 2 can
		/// give 7, but never 13 when max is 12.
		/// </summary>
		private int RandomNumberInNormalDistribution(float mu, float sigma, float min, float max)
		{
			var numner = Mathf.CeilToInt(World.RandomNumberInNormalDistribution(mu, sigma));
			while (numner < min || numner > max)
			{
				numner = Mathf.CeilToInt(World.RandomNumberInNormalDistribution(mu, sigma));
			}
			return numner;
		}
		public override void Save(ObnoVo.SaveLoad.SL_GAME data)
		{
			// Every instance is saved, presets included, together with the current MID so new IDs
			// do not reuse old ones.
			data.Esoterica = new SaveLoad.SL_ESOTERICAL();
			foreach (var item in m_mapEsoterica)
			{
				data.Esoterica.Data.Add(item.Value);
			}
			data.Esoterica.ID = MID;
		}

		public override IEnumerator Load(ObnoVo.SaveLoad.SL_GAME data)
		{
			// Add throws on a repeated Name, so Load expects an empty map and distinct saved
			// names.
			if (data.Esoterica != null && data.Esoterica.Data != null)
			{
				foreach (var item in data.Esoterica.Data)
				{
					m_mapEsoterica.Add(item.Name, item);
				}
				MID = data.Esoterica.ID;
			}
			return base.Load(data);
		}

		public override void AfterLoad(ObnoVo.SaveLoad.SL_GAME data)
		{
		}
		#endregion

		#region 自动生成秘籍逻辑
		/// <summary>
		/// 根据模板随机一个秘籍
		/// </summary>
		private EsotericaTemplateData RandomTemplate(g_emEsotericaType t = g_emEsotericaType.None)
		{
			// With type None, any template can come back: the key enumerator is advanced rand
			// times and Current is the pick. Otherwise the pick is drawn from that type's key
			// list.
			if (t == g_emEsotericaType.None)
			{
				var enu = m_mapTemplates.Keys.GetEnumerator();
				var rand = World.RandomRange(1, m_mapTemplates.Keys.Count + 1);
				for (int i = 0; i < rand; i++)
				{
					enu.MoveNext();
				}

				return m_mapTemplates[enu.Current];
			}
			else
			{
				var list = m_mapTemplateTypeLink[t];
				return m_mapTemplates[list[World.RandomRange(0, list.Count)]];
			}
		}

		/// <param name="glevel">物品大境界</param>
		private string RandomName(g_emElementKind element, int glevel, g_emEsotericaType type, string[] midnames, g_emEsotericaUnitKind eskind)
		{
			string prefixmidsuffix = string.Empty;

			// Prefixes are used only from great level 4 upward.
			if (glevel >= 4)
			{
				// With element NONE the draw starts at 2, so element prefixes are skipped.
				int num = World.RandomRange(element == g_emElementKind.NONE ? 2 : 1, 4);      // 基础材料 不获得五行前缀
				switch (num)
				{
					case 1:
						if (ElementPrefix == null) ElementPrefix = ModsMgr.Instance.OpenTableLanguageOveride("Settings/Display/EsotericaName/ElementPrefix.txt", System.Text.Encoding.UTF8);
						string[] prefixs = this.ElementPrefix.GetValue<string>((int)element, 1).Split(',');
						// Indexing starts at 1, so the first comma field of a row is never picked
						// as a prefix.
						prefixmidsuffix = prefixs[World.RandomRange(1, prefixs.Length)];

						break;
					case 2:
						if (GongPrefix == null) GongPrefix = ModsMgr.Instance.OpenTableLanguageOveride("Settings/Display/EsotericaName/GongPrefix.txt", System.Text.Encoding.UTF8);
						// Maps level to a GongPrefix row: glevel 4 gives (int)(4.5/3) = 1, 7 gives
						// 2, and 12 gives 4, clamped to rows 1 to 4.
						var _c = Mathf.Clamp((int)((glevel + 0.5f) / 3), 1, 4);
						prefixs = GongPrefix.GetValue<string>(_c, 1).Split(',');
						prefixmidsuffix = prefixs[World.RandomRange(1, prefixs.Length)];
						break;
					case 3:
						// 材料根据性别给予姓名前后缀 随机修补剧情前缀名
						if (StoryPrefix == null) StoryPrefix = ModsMgr.Instance.OpenTableLanguageOveride("Settings/Display/EsotericaName/StoryPrefix.txt", System.Text.Encoding.UTF8);
						prefixs = StoryPrefix.GetValue<string>(1, 1).Split(',');
						prefixmidsuffix = prefixs[World.RandomRange(1, prefixs.Length)];
						var sex =(g_emNpcSex)World.RandomRange(1, 3);
						var firstName = NpcMgr.Instance.GetRandomPrefixName("Human", sex);
						var lastName = NpcMgr.Instance.GetRandomSuffixName("Human", sex);
						// The story prefix can hold [FNAME], [LNAME] and [NAME] placeholders,
						// filled with a random human name of a random sex.
						prefixmidsuffix = prefixmidsuffix.Replace("[FNAME]", firstName);
						prefixmidsuffix = prefixmidsuffix.Replace("[LNAME]", lastName);
						prefixmidsuffix = prefixmidsuffix.Replace("[NAME]",firstName+ lastName);
						break;
				}
			}
			string mid = string.Empty;
			// Unlike prefixes and suffixes, the mid fragment is drawn from index 0.
			if (midnames != null)
				mid = midnames[World.RandomRange(0, midnames.Length)];

			var suffix = string.Empty;
			// 80% chance of a suffix. Fight skills use SkillSuffix; other kinds use the Suffix row
			// (int)type + 1, and 30% of the time the row for type None is used instead.
			if (World.RandomRate(0.8f))
			{
				if (eskind == g_emEsotericaUnitKind.FightSkill)
				{
					if (SkillSuffix == null) SkillSuffix = ModsMgr.Instance.OpenTableLanguageOveride("Settings/Display/EsotericaName/SkillSuffix.txt", System.Text.Encoding.UTF8);
					string[] suffixs = this.SkillSuffix.GetValue<string>(1, 1).Split(',');
					suffix = suffixs[World.RandomRange(1, suffixs.Length)];
				}
				else
				{
					if (Suffix == null) Suffix = ModsMgr.Instance.OpenTableLanguageOveride("Settings/Display/EsotericaName/Suffix.txt", System.Text.Encoding.UTF8);
					if (World.RandomRate(0.3f)) type = g_emEsotericaType.None;      // 随机概率没有类型后缀
					string[] suffixs = this.Suffix.GetValue<string>((int)type + 1, 1).Split(',');
					suffix = suffixs[World.RandomRange(1, suffixs.Length)];
				}
			}

			return prefixmidsuffix + mid + suffix;
		}

		/// <summary>
		/// 获得系统预置秘籍
		/// </summary>
		public EsotericaData GetSysEsoterica(string name)
		{
			// Each preset instance is created once, cached under its own name with TID set to that
			// name, and marked Learned so RemoveEsoterica keeps it.
			var s = GetEsoterica(name);
			if (s != null) return s;

			var def = GetEsotericaDef(name);
			if (def == null)
			{
				// An unknown preset name raises an assertion, then returns null.
				GException.G_Assert(false, name);
				return null;
			}

			s = new EsotericaData();
			s.Name = name;
			s.IsSys = true;
			s.Element = def.Element;
			s.Exp = def.Exp;
			s.Difficulty = def.Difficulty;
			s.LvL = def.Level;
			s.GLevel = def.GLevel;
			s.Learned = true;
			s.TID = name;
			s.DisplayName = def.DisplayName;


			m_mapEsoterica[s.Name] = s;
			return s;
		}
		/// <summary>
		/// 随机生成秘籍
		/// </summary>
		/// <param name="glevel">大境界等级，根据大境界等级决定秘籍的时机</param>
		/// <param name="type">理论类型</param>
		/// <returns></returns>
		public EsotericaData RandomEsoterica(int glevel, g_emEsotericaType type = g_emEsotericaType.None)
		{
			// 获得一个随机秘籍 通过等级随时机
			EsotericaData data = new EsotericaData();

			// MID is pre-incremented, so with a fresh counter the first generated ID is "100001".
			// The same string is used as the map key below.
			data.Name = (++this.MID).ToString();
			// 随机模板
			EsotericaTemplateData tmp = RandomTemplate(type);
			// A random element from 1 to EARTH; fight skills replace it with their skill's
			// element.
			data.Element = (g_emElementKind)World.RandomRange(1, (int)g_emElementKind.EARTH + 1);


			#region 属性

			int gLevel;
			// 根据大境界品阶生成章/阶/级等级
			if (tmp.GLevel != g_emGongStageLevel.None)
			{
				data.GLevel = tmp.GLevel;
				gLevel = GameDefine.RandomGLevelFromGongLevel(data.GLevel);
			}
			else
			{
				gLevel = RandomNumberInNormalDistribution(glevel, 2, 1, 12);
				data.GLevel = GameDefine.GetGongStageLevel(gLevel);
			}



			// 战技独立处理
			if (tmp.Kind == g_emEsotericaUnitKind.FightSkill)
			{
				// A fight skill gets a new skill definition at gLevel. Its kind and shape or
				// radius choose a SkillMid row from 1 to 10, for example a Damage Missile gives 1
				// and an area Sheild gives 10; a kind not listed gives 0.
				var skillDef = FightMgr.Instance.SkillTemplate.RandomNewDef(gLevel);
				data.SValue = skillDef.Name;
				data.DisplayName = skillDef.DisplayName;
				data.Element = skillDef.Element;
				int typeNumber = 0;
				if (skillDef.Kind == g_emFightSkillKind.Damage)
				{
					if (skillDef.Shape == g_emSkillShape.Missile) typeNumber = 1;
					else typeNumber = 2;
				}
				else if (skillDef.Kind == g_emFightSkillKind.Fabao)
				{
					if (skillDef.Radius == 0) typeNumber = 3;
					else typeNumber = 4;
				}
				else if (skillDef.Kind == g_emFightSkillKind.Skill)
				{
					if (skillDef.Radius == 0) typeNumber = 5;
					else typeNumber = 6;
				}
				else if (skillDef.Kind == g_emFightSkillKind.Health)
				{
					if (skillDef.Radius == 0) typeNumber = 7;
					else typeNumber = 8;
				}
				else if (skillDef.Kind == g_emFightSkillKind.Sheild)
				{
					if (skillDef.Radius == 0) typeNumber = 9;
					else typeNumber = 10;
				}

				if (SkillMid == null) SkillMid = ModsMgr.Instance.OpenTableLanguageOveride("Settings/Display/EsotericaName/SkillMid.txt", System.Text.Encoding.UTF8);
				var mids = SkillMid.GetValue<string>(typeNumber, 1).Split(',');
				// Copying field 1 over field 0 stops the first comma field from being used as the
				// mid name, since RandomName draws mids from index 0.
				mids[0] = mids[1];
				data.DisplayName = RandomName(data.Element, gLevel, tmp.Type, mids, tmp.Kind);


				// The generated name is written back to the skill definition so the skill and the
				// esoterica show the same name.
				skillDef.DisplayName = data.DisplayName;
			}



			// 随机小境界
			// 根据品阶区分难度 需平滑处理

			data.Exp = 500 * World.RandomRange((gLevel + 3), 5 * gLevel + 10);

			// Difficulty is ceil(gLevel / 3), capped at 1 to 3: gLevel 4 gives 2, and gLevel 10
			// gives 4, capped to 3.
			data.Difficulty = Mathf.Clamp(Mathf.CeilToInt(gLevel / 3f), 1, 3);
			data.TID = tmp.Name;

			// 战技名称&五行属性
			if (tmp.Kind != g_emEsotericaUnitKind.FightSkill)
			{
				data.DisplayName = RandomName(data.Element, gLevel, tmp.Type, tmp.MidNames, tmp.Kind);
			}




			if (tmp.Kind == g_emEsotericaUnitKind.Property ||
				tmp.Kind == g_emEsotericaUnitKind.SkillExp || 
				tmp.Kind == g_emEsotericaUnitKind.FiveBase)
			{
				// The range of the random index depends on gLevel: 9 and up allows up to 16, 5 to
				// 8 up to 15, 1 to 4 up to 12, otherwise 7. EsotericaRandomLevel maps the index to
				// a level, and the template value at that level is scaled by a factor between 0.7
				// and 1.3.
				int maxlevel = 7;
				if (gLevel >= 9) maxlevel = 16;
				else if (gLevel >= 5) maxlevel = 15;
				else if (gLevel >= 1) maxlevel = 12;
				int level = GameDefine.GetValueByMap<int>(GameDefine.EsotericaRandomLevel, World.RandomRange(0, maxlevel + 1));		// 难度和高阶最终加成比例
				data.Value = tmp.GetValue(level) * (World.RandomRange(1 - 0.3f,1 + 0.3f));
				data.LvL = level;
			}
			else if (tmp.Kind == g_emEsotericaUnitKind.FightSkill)
			{
				data.Value = 0;
			}
			else
			{
				data.Value = 1;
			}
			#endregion

			m_mapEsoterica[this.MID.ToString()] = data;
			return data;
		}


		#endregion

		/// <summary>
		/// Clears the singleton so no code reaches this manager after teardown.
		/// </summary>
		public override void Destroy()
		{
			Instance = null;
		}
	}
}
