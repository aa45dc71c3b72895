/*
 * Keeps the player's sect state: its name, level, prestige scores, halls, head, known techniques,
 * relations with other sects, daily schedule and feng shui total. All of this state is saved as
 * JSON and reloaded. Score setters call ScoreUpdate, which derives prestige rank and level; a
 * level change asks the player to pick a name suffix. Halls (Tang) and the sect head are coupled
 * through GetMasterPower and the pressure methods. UpdateSchoolPower strips and reapplies
 * modifiers, favours and moods on the head, the hall heads and the hall members, and Step calls it
 * once per game day. Member counts come from UpdateCount, which ends in CheckSchoolKill; that
 * resets the sect once both counts are zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ObnoVo.Fight;
using ObnoVo.Modifier;
using Object = UnityEngine.Object;


namespace ObnoVo
{
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
	[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
	public class SchoolMgr : IManagerModule
    {
        /// <summary>
        /// When true, Step queues kitchen cooking once a day ahead of the first meal hour.
        /// </summary>
        [Newtonsoft.Json.JsonProperty] public bool AutoCook = false;    //弟子寝食不周
		/// <summary>
		/// Index into FoodNames, so only 0 to 2 are valid; SendFoodCMD resets a negative value to
		/// 0.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] public int FoodIndex = 0;
		[Newtonsoft.Json.JsonProperty] public int _DiscipleCount = 0;
		[Newtonsoft.Json.JsonProperty] public bool Created;   //创建宗门
        [Newtonsoft.Json.JsonProperty] public g_emPrestigeRank PrestigeRank = g_emPrestigeRank.None;  //宗门名望 
		[Newtonsoft.Json.JsonProperty] private bool FirstOne = true;  //宗门首徒
        [Newtonsoft.Json.JsonProperty] public int MasterID;  //掌门ID
		[Newtonsoft.Json.JsonProperty] public g_emSchoolLevel Level = g_emSchoolLevel.None;   //门派级别
		[Newtonsoft.Json.JsonProperty] public string GrandMaster;  //开派祖师
		[Newtonsoft.Json.JsonProperty] public List<string> UnLockBds = new List<string>();
		[Newtonsoft.Json.JsonProperty] public List<string> GongList = new List<string>();  //功法列表
		[Newtonsoft.Json.JsonProperty] public List<string> GongListBak = new List<string>();  //功法列表
		[Newtonsoft.Json.JsonProperty] public int UnLockLevel;
		/// <summary>
		/// Counters keyed by the int value of g_emSchoolData; a missing key reads as 0 through
		/// GetSchoolData.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] public Dictionary<int, int> SchoolData = new Dictionary<int, int>(); //门派数据统计
		/// <summary>
		/// Relation value per other sect id, clamped to -1200..1200 by AddSchoolRelation; null
		/// until the first relation is added and reset to null when the sect falls.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] public Dictionary<int, float> SchoolRelation; //门派关系 
		[Newtonsoft.Json.JsonProperty] public bool TipFengshui = false; //门派风水 
		/// <summary>
		/// Halls, found by Id through GetTang; the methods that take a hall id expect it to be
		/// present here.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] public List<Tang> Tangs = new List<Tang>(); 
		/// <summary>
		/// Last hall id handed out; CreateTang pre-increments it, so ids start at 1 and removed ids
		/// are not reused.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] private int TangMID = 0; 
		/// <summary>
		/// Score parts: [0] base, [1] bad reviews, [2] good reviews, each kept at zero or above by
		/// the property setters.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] private float[] Scores = new float[3]; //口碑基础分
		/// <summary>
		/// Day stamp of the last daily UpdateSchoolPower run in Step.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] private int UpdatePower; //掌门逻辑 
		/// <summary>
		/// Feng shui contribution per unit id, not saved; FengShuiValue is the running sum of its
		/// values, and units add or remove their own entries.
		/// </summary>
		private Dictionary<int, int> map_FengshuiTol = new Dictionary<int, int>(); 
		private static string[] FoodNames = { "Item_HomeFood", "Item_DeliciousFood" , "Item_DelicacyFood" };
		/// <summary>
		/// Day on which auto-cooking last succeeded, not saved, so a reload may queue cooking again
		/// the same day.
		/// </summary>
		private int didday = 0;  //烹饪day
        #region  属性
        public static SchoolMgr Instance { get; private set; }
		/// <summary>
		/// 24 entries, one per game hour, filled with defaults by Init and changed through SetPlan.
		/// </summary>
		[Newtonsoft.Json.JsonProperty] public g_emTimePlanning[] TimePlanning { get; private set; } //学堂日程
        /// <summary>
        /// Init sets this to -1, which FengShui treats as "always Good"; NewApprenticeLevel only
        /// ever raises it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty] public int ApprenticeLevel { get; set; }
        [Newtonsoft.Json.JsonProperty] public string Prefix { get; private set; }
        [Newtonsoft.Json.JsonProperty] public string Suffix { get; private set; }
		[Newtonsoft.Json.JsonProperty] public float UnLockScore { get; private set; } //开启掌门资格
		[Newtonsoft.Json.JsonProperty] public bool Practice { get; private set; } //修炼开关
		/// <summary>
		/// Full sect name; empty or partly empty before creation and after the sect falls, since
		/// both parts are then null.
		/// </summary>
		public string Name { get { return Prefix + Suffix; } }
        //门派成员数量
        public int DiscipleCount
        {
            get
            {
                return _DiscipleCount;
            }
            set
            {
                _DiscipleCount = value;
            }
        }

		public float FengShuiValue { get; private set; }
		/// <summary>
		/// Sum of base, bad and good scores, so bad reviews also raise the total that
		/// SchoolScore2Level maps to a level.
		/// </summary>
		public float Score { get { return Scores[0] + Scores[1] + Scores[2];  } }  //总分	
		//基础分
        public float BaseScore
        {
            get { return Scores[0]; }
            // Negative results become 0, and every set reruns ScoreUpdate, so each change may
            // alter rank, level and prompt a rename.
            set { Scores[0] = UnityEngine.Mathf.Max(value, 0); ScoreUpdate(); }
        }
		//好评
		public float GoodScore
        {
            get { return Scores[2]; }
			set { Scores[2] = UnityEngine.Mathf.Max(value, 0);  ScoreUpdate(); }
        }
		//恶评
		public float BadScore
        {
            get { return Scores[1]; }
			set { Scores[1] = UnityEngine.Mathf.Max(value, 0); ScoreUpdate(); }
        }
		
#endregion

#region 门派关系
		/// <summary>
		/// Picks a related sect id starting from a random position and walking the dictionary once
		/// with wrap-around; t 0 accepts any entry, 1 only positive relations, 2 only negative
		/// ones, and 0 comes back when none match or no relations exist.
		/// </summary>
		public int RandomSchoolRelationExist(int t)
		{
			if (SchoolRelation == null || SchoolRelation.Count == 0)
				return 0;
			Dictionary<int, float>.Enumerator it = SchoolRelation.GetEnumerator();
			// Advancing the enumerator i times from before the first element lands on a random
			// entry; with three relations and i = 2 the walk starts on the second.
			int i = World.RandomRange(1, SchoolRelation.Count + 1);
			for (int j = 0; j < i;j++)
				it.MoveNext();
			// Count iterations visit each entry once; when MoveNext runs off the end, a fresh
			// enumerator is started and stepped onto the first entry.
			for (int j = 0; j < SchoolRelation.Count; j++)
			{
				if (t == 0)
					return it.Current.Key;
				if (t == 1 && it.Current.Value > 0)
					return it.Current.Key;
				if (t == 2 && it.Current.Value < 0)
					return it.Current.Key;
				if (!it.MoveNext())
				{
					it = SchoolRelation.GetEnumerator();
					it.MoveNext();
				}
			}
			return 0;
		}
#endregion

#region 堂系统接口
		//成为堂主的长老社交和境界，放开
		static int[] GRank2MasterPower = new int[] { 0, 0, 1, 3, 5, 5 };
		/// <summary>
		/// A hall: a head NPC id (0 for none), member NPC ids, a mastery def name that selects the
		/// learning modifier, an optional bound area id, and a close flag.
		/// </summary>
		public class Tang
		{
			public int Id;
			public string Name;
			public int Master;
			public List<int> Npcs = new List<int>();
			public string Mastery;
			public bool close;
			public int Area;
			public Tang()
			{
			}
			/// <summary>
			/// Mastery level of the hall head as judged by the hall's TangMasteryDef; 0 when there
			/// is no head, no mastery or the head is not an NPC thing.
			/// </summary>
			public int GetTangMasterPower()
			{
				if (this.Master != 0 && string.IsNullOrEmpty(this.Mastery) == false)
				{
					Npc npc = ThingMgr.Instance.FindThingByID(this.Master) as Npc;
					if (npc != null)
					{
						TangMasteryDef tmd = SchoolGlobleMgr.Instance.GetTangMasteryDef(this.Mastery);
						return tmd.GetLevel(npc);
					}
				}
				return 0;
			}
			//堂系统后，长老压力算该堂的弟子  5
			public int GetTangMasterPressure()
			{
				// Pressure on the hall head is 4 per member minus the sect head's power, floored
				// at 0; with 5 members and power 11 it is 20 - 11 = 9.
				if (this.Npcs == null || this.Npcs.Count==0)
					return 0;
				int p = UnityEngine.Mathf.Max(0, this.Npcs.Count * 4 - SchoolMgr.Instance.GetMasterPower());
				return p;
			}
			/// <summary>
			/// A hall counts only when open, with a head and a mastery, and only while the sect
			/// itself has a head.
			/// </summary>
			public bool IsActive()
            {
				return !close && Master != 0 && string.IsNullOrEmpty(this.Mastery) == false && SchoolMgr.Instance.MasterID > 0;
            }
		}
		public void CreateTang(string name)
		{
			// The new hall starts with no head, mastery or area, so IsActive is false until both
			// are set.
			Tangs.Add(new Tang() { Name = name, Id = ++this.TangMID });
		}
		//删除堂
		public void RemoveTang(int id)
		{
			//Npcs 的同门效果修改
			this.SetTangNpcs(id, new List<int>());
			// Members are cleared and the head removed before the hall leaves the list, because
			// both calls look the hall up by id and undo its modifiers, favours and moods.
			this.ChangeTangMaster(id, null);
			Tang tang = this.GetTang(id);
			if(tang.Area >0)
            {
				AreaTang area = AreaMgr.Instance.FindAreaByID(tang.Area) as AreaTang;
				if (area != null)
					area.SetTang(null);
				tang.Area = 0;
			}
			Tangs.Remove(tang);
			this.UpdateMasterPower();
			EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
		}
		//改名
		public void ChangeTangName(int id, string name)
		{
			Tang tang = this.GetTang(id);
			tang.Name = name;
			EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
		}
		/// <summary>
		/// Returns null for an unknown id, and most callers use the result without checking.
		/// </summary>
		public Tang GetTang(int id)
		{
			return Tangs.Find(t => t.Id == id);
		}
		/// <summary>
		/// Power = clamp(Charisma - 5, -5, 5) + clamp(SocialContact - 15, -5, 5) + the table value
		/// for the cultivation state. Charisma 8, skill 22 and state 3 give 3 + 5 + 3 = 11. With no
		/// argument, the current sect head is used, and 0 comes back when there is none.
		/// </summary>
		public int GetMasterPower(Npc masternpc = null)
		{
			if (this.MasterID != 0 && masternpc == null)
				masternpc = ThingMgr.Instance.FindThingByID(this.MasterID) as Npc;
			if (masternpc != null)
			{
				float p = 0;
				p += UnityEngine.Mathf.Clamp(masternpc.PropertyMgr.BaseData.GetValue(g_emNpcBasePropertyType.Charisma) - 5, -5, 5);
				p += UnityEngine.Mathf.Clamp(masternpc.PropertyMgr.SkillData.GetSkillLevel(g_emNpcSkillType.SocialContact) - 15, -5, 5);
				// The table has six entries, so GongStateLevel must stay in 0..5.
				p += SchoolMgr.GRank2MasterPower[(int)masternpc.PropertyMgr.Practice.GongStateLevel];
				return (int)p;
			}
            return 0;
		}
		
		/// <summary>
		/// Pressure on the sect head is 6 per active hall minus the head's power, floored at 0;
		/// three active halls against power 11 give 18 - 11 = 7.
		/// </summary>
		public int GetMasterPressure()
		{
			if(this.Tangs != null && this.Tangs.Count > 0)
			{
				int tc=0;
				foreach(Tang it in this.Tangs)
				{
					if (it.IsActive())
						tc++;
				}
				if (tc == 0)
					return 0;
				return Math.Max(0, tc * 6 - this.GetMasterPower());
			}
			return 0;
		}
		//规则调整后 更新该系统
		public void UpdateSchoolPower()
		{
			// The head goes first, but the hall pass reads the head's power again on its own, so
			// order only matters for modifiers the head also carries as a hall head.
			UpdateMasterPower();
			if(this.Tangs.Count>0)
			{
				foreach(Tang it in this.Tangs)
				{
					UpdateTangPower(it);
				};
			}
		}
		//更新长老掌门修正系统
		void UpdateMasterPower()
		{
			// The debuff is always removed first and re-added with the current pressure as its
			// value. MasterData[1] keeps the highest pressure seen during this term, which
			// SetMaster later turns into a lasting debuff.
			if (this.MasterID > 0)
			{
				Npc npc = ThingMgr.Instance.FindThingByID(this.MasterID) as Npc;
				if (npc != null)
				{
					npc.RemoveModifier("Modifier_Sys_ZangMenDebuff");
					int p = this.GetMasterPressure();
					if (p > 0)
                    {
                        if (p > npc.MasterData[1])
                        {
							npc.MasterData[1] = p;
						}
						npc.AddModifier("Modifier_Sys_ZangMenDebuff", 1, false, p);
					}						
				}
			}
		}
		//影响学习系数 该处可以全部清除
		void UpdateTangPower(Tang tang,bool clear =false)
		{
			// Everything this hall grants is stripped first: the head's debuff, and each member's
			// mastery modifier, NoAllBuff and disappointment mood. It is then rebuilt unless clear
			// is set. The clear pass must run while the old mastery is still set, because the
			// modifier to remove comes from that mastery.
			int mp = this.GetMasterPower();
			Npc tnpc = ThingMgr.Instance.FindThingByID(tang.Master) as Npc;
			if (tnpc != null)
				tnpc.RemoveModifier("Modifier_Sys_TangZhuDebuff");
			if (!string.IsNullOrEmpty(tang.Mastery))
			{
				TangMasteryDef tmd = SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
				if (tang.Npcs !=null)
                {
					foreach (int it in tang.Npcs)
					{
						Npc npc = ThingMgr.Instance.FindThingByID(it) as Npc;
						if (npc != null)
						{
							npc.PropertyMgr.MoodData.RemoveMoodByGroup("Mood_Sys_School_Disappointment");
							npc.RemoveModifier(tmd.Modifier);
							npc.RemoveModifier("Modifier_Sys_NoAllBuff");
						}
					}
				}				
			}
			// ChangeTangMastery uses clear to drop effects of the old mastery before setting the
			// new one.
			if (clear)
				return;
			if(tang.IsActive())
            {
				if (tnpc != null)
				{
					int pressure = tang.GetTangMasterPressure();
					if (pressure > 0)
					{
						tnpc.SetMaxTangPressure(pressure);
						tnpc.AddModifier("Modifier_Sys_TangZhuDebuff", 1, false, pressure);
                    }
				}
				if (!string.IsNullOrEmpty(tang.Mastery))
				{
					TangMasteryDef tmd = SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
					// Members get round(head level + sect head power) / 10, and the sect head's
					// power is added only when the hall head has a positive level. Level 30 with
					// power 11 gives (int)(4.1 + 0.5) = 4. Level 0 gives (int)0.5 = 0. Small sums
					// round to 0 in the same way, and a sum of 0 gives members NoAllBuff, a
					// disappointment mood and the lower favour toward the hall head.
					int p = tang.GetTangMasterPower();
					if (p > 0)
					{
						p = p +  mp;
					}
					p = (int)(p / 10.0f+0.5f);
					if (tang.Npcs != null)
					{
                        foreach (int id in tang.Npcs)
                        {
							Npc npc = ThingMgr.Instance.FindThingByID(id) as Npc;
							if (npc != null)
							{
								if (p>0)
								{
									npc.AddModifier(tmd.Modifier, 1, false, p);
								}
								else
								{
									npc.AddModifier("Modifier_Sys_NoAllBuff", 1, false, 1);
								}
								if(tnpc != null)
								{
									npc.PropertyMgr.RelationData.RemoveFavour(tnpc, "Favour_School_TangZhu");
									npc.PropertyMgr.RelationData.RemoveFavour(tnpc, "Favour_School_FiveTangZhu");
									if (p <= 0)
									{
										npc.AddMood("Mood_Sys_School_Disappointment", string.Empty);
										npc.AddFavour(tnpc, "Favour_School_FiveTangZhu");
									}
									else
									{
										npc.AddFavour(tnpc, "Favour_School_TangZhu");
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Runs only when the head actually changes, or whenever null is passed, even for a hall
		/// already without a head. The old head loses its title, debuff and favours, and members
		/// with relations react through UpdateNpcMood. The new head gains mood, the hall link and
		/// loses a pending vacancy message.
		/// </summary>
		public void ChangeTangMaster(int id,Npc master)
		{
			Tang tang = this.GetTang(id);
			if(master == null || tang.Master !=master.ID)
			{
				if (tang.Master > 0)
				{
					Npc oldnpc = ThingMgr.Instance.FindThingByID(tang.Master) as Npc;
					if (oldnpc != null)
					{
						oldnpc.AddMood("Mood_Sys_School_TangZhu3", string.Empty);
						this.UpdateNpcMood(oldnpc, "Mood_Sys_School_TangZhu4", "Mood_Sys_School_TangZhu5", id);
						oldnpc.RemoveTangMaster(id);
						oldnpc.RemoveModifier("Modifier_Sys_TangZhuDebuff");//只有学习时受影响
						if (tang.Npcs !=null)
                        {
							foreach (int it in tang.Npcs)
							{
								Npc cnpc = ThingMgr.Instance.FindThingByID(it) as Npc;
								if (cnpc != null)
								{
									cnpc.PropertyMgr.RelationData.RemoveFavour(oldnpc, "Favour_School_TangZhu");
									cnpc.PropertyMgr.RelationData.RemoveFavour(oldnpc, "Favour_School_FiveTangZhu");
								}
							}
						}
					}
				}
				// The new id must be stored before UpdateTangPower so the debuff and favours go to
				// the new head.
				tang.Master = master!=null?master.ID:0;
				if (master != null)
				{
					master.AddMood("Mood_Sys_School_TangZhu0", string.Empty);
					this.UpdateNpcMood(master, "Mood_Sys_School_TangZhu1", "Mood_Sys_School_TangZhu2", id);
					master.LevelTang();
					master.AddTangMaster(id);
					MessageMgr.Instance.RemoveMessageByOther((int)EventMessageType.ZhuKong, tang.Id);
				}
				// The sect head's pressure depends on how many halls are active, and a head change
				// can switch this hall on or off, so the head's debuff is recomputed too.
				this.UpdateTangPower(tang);
				UpdateMasterPower();
				EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
			}
		}
		//CD
		public void SetTangNpcs(int id,List<int> Npcs)
		{
			// Takes over the passed list by reference, so the caller must not reuse it afterwards.
			// Passing the hall's own list returns at once.
			Tang tang = this.GetTang(id);
			if (tang.Npcs == Npcs)
				return;
			Npc tmaster = ThingMgr.Instance.FindThingByID(tang.Master) as Npc;

			if (tang.Npcs != null)
			{
				foreach(int it in tang.Npcs)
                {
					// Only NPCs missing from the new list are released; a null list releases
					// everyone.
					if (Npcs == null || !Npcs.Contains(it))
					{
						Npc npc = ThingMgr.Instance.FindThingByID(it) as Npc;
						if(npc!=null)
						{
							npc.SetJoinedTang(0);
						
							if (!string.IsNullOrEmpty(tang.Mastery))
							{
								TangMasteryDef tmd = SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
								npc.RemoveModifier(tmd.Modifier);
							}
							npc.RemoveModifier("Modifier_Sys_NoAllBuff");
							if (tmaster != null)
							{
								npc.PropertyMgr.RelationData.RemoveFavour(tmaster, "Favour_School_TangZhu");
								npc.PropertyMgr.RelationData.RemoveFavour(tmaster, "Favour_School_FiveTangZhu");
							}		
						}
					}

				}
				// The old list is emptied after the loop, which is why the early return guards
				// against the new list being this same object.
				tang.Npcs.Clear();	
			}
			if (Npcs != null)
			{
				foreach(int it in Npcs)
                {
					Npc npc = ThingMgr.Instance.FindThingByID(it) as Npc;
					if (npc != null)
					{
						npc.LevelTang();
						npc.SetJoinedTang(id);
					}
				}
			}
			// NPCs in the new list are linked even if they were already members; LevelTang is
			// called on each, which may drop links to other halls.
			tang.Npcs = Npcs;
			
			this.UpdateTangPower(tang);
			EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
		}
		//CD
		public void TangRemoveNpc(int id, Npc npc)
		{
			Tang tang = this.GetTang(id);
			
			// Does nothing when the NPC is not a member, so it is safe to call for every hall as
			// UpdateNpcRemove does.
			if (tang.Npcs !=null && tang.Npcs.Contains(npc.ID))
			{
				tang.Npcs.Remove(npc.ID);
				npc.SetJoinedTang(0);
				if (!string.IsNullOrEmpty(tang.Mastery))
				{
					TangMasteryDef tmd = SchoolGlobleMgr.Instance.GetTangMasteryDef(tang.Mastery);
					npc.RemoveModifier(tmd.Modifier);
				}
				npc.RemoveModifier("Modifier_Sys_NoAllBuff");
				this.UpdateTangPower(tang);
				EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
			}
		}
		//CD
		public void ChangeTangMastery(int id, string Mastery)
		{
			// Identical mastery names return without any event; a previous non-empty mastery is
			// cleared before the swap so its modifier is removed from members.
			Tang tang = this.GetTang(id);
			if(tang.Mastery != Mastery)
			{
				if (!string.IsNullOrEmpty(tang.Mastery))
				{
					this.UpdateTangPower(tang,true);
				}
					tang.Mastery = Mastery;
				this.UpdateTangPower(tang);
				EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
			}

		}
		/// <summary>
		/// Sect collapse check, skipped while the Newborn grace counter is positive or in build
		/// mode. Once disciples plus workers reach zero, a collapse event is fired (10028 if the
		/// sect was created, else 10027). Name, scores, head, level, relations and counters are
		/// then reset, and the grace counter is set to 600.
		/// </summary>
		public void CheckSchoolKill()
        {
            if (World.Instance.Newborn > 0|| World.Instance.GameMode == g_emGameMode.Build )//基地模式不要提示关山
				return;
			if  (GetSchoolData(g_emSchoolData.NumDisciple) + GetSchoolData(g_emSchoolData.NumWorker) == 0 )
			{
				if (Created)
				{
					// The year in the message is 246 plus the world year count, and the score
					// picks the tier text shown.
					int schoollevel = (int)GameDefine.GetValueByMap(GameDefine.SchoolScore2EnemeyLevel, Score);
					var txt = string.Format(TFMgr.Get("天苍历{0}年，在修行界{1}的{2}覆灭。"),
						246 + World.Instance.YearCount, GameDefine.SchoolScoreLevelTxts[schoollevel], Name);
					GameEventMgr.Instance.TriggerEvent(10028, null, txt);
     				GameWatch.Instance.BuryingPoint(BuryingPointType.GameSchoolDown, new Dictionary<string, object> { { "Time", World.Instance.TolSecond }, { "Name", Name } });
				}
				else
				{
					GameEventMgr.Instance.TriggerEvent(10027, null, null);
				}
				GameWatch.Instance.PlayBGM("bgm4");
				ApprenticeLevel = 0;
				Prefix = null;
				Suffix = null;
				
				// Outside newbie mode the technique list is moved into the backup list rather than
				// kept; in newbie mode the list stays and the backup is left empty.
				GongListBak.Clear();
				if(GameWatch.Instance.NewbeeMode == false)
				{
					GongListBak.AddRange(GongList);
					GongList.Clear();
				}
				Practice = false;
				DiscipleCount = 0;
				Created = false;
				Scores = new float[3];
				PrestigeRank = g_emPrestigeRank.None;
				MasterID = 0;
				Level = g_emSchoolLevel.None;
				SchoolRelation = null;
				SchoolData.Clear();
				// Gives a grace period before the next collapse check can fire.
				World.Instance.Newborn = 600;
			}
		}
		//门派数据统计
		public void AddSchoolData(g_emSchoolData kind,int add = 1)
		{
			// A new key must start with a positive amount, checked by the assert; existing keys
			// accept any amount, including negatives.
			int id = (int)kind;
			if (!SchoolData.ContainsKey(id))
			{
				GException.G_Assert(add > 0);
				SchoolData[id] = add;
			}
			else
				SchoolData[id] = SchoolData[id] + add;
			// Disciple or worker changes re-check the member-count achievements with the new
			// totals.
			if( kind == g_emSchoolData.NumDisciple||kind ==g_emSchoolData.NumWorker)
			{
				GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.GameSchoolOwn, GetSchoolData(g_emSchoolData.NumWorker) + GetSchoolData(g_emSchoolData.NumDisciple));
				if (kind == g_emSchoolData.NumDisciple)
					GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.GameSchoolDiscipleOwn, GetSchoolData(g_emSchoolData.NumDisciple));
			}
			EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
		}
		public int GetDiscipleMax()
        {
			return GameDefine.GetSchoolMaxDNpc(this.Level);
		}

		public int GetSchoolData(g_emSchoolData kind)
		{
			int v = 0;
			SchoolData.TryGetValue((int)kind, out v);
			return v;
		}
		
		/// <summary>
		/// Returns false for empty or already known names. Otherwise the name is added, an optional
		/// message opens the technique selector for it, and learning the first technique switches
		/// practice mode on.
		/// </summary>
		public bool UnLockGong(string name, bool msg = true)
		{
			if (string.IsNullOrEmpty(name))
				return false;
            if (GongList.Contains(name))
				return false;
			GongList.Add(name);
            //修改逻辑为 装备第一本功法则切换到修炼模式
            GongDef def = PracticeMgr.Instance.GetGongDef(name);
            if (msg)
			{
				Wnd_Message.Show(string.Format(TFMgr.Get("获得了新的修炼功法：\n[align=center][color=#306BC7]{0}[/color][/align]"), def.DisplayName), 1, (rs) => {

					Wnd_SelectGongs2.Instance.Select(null, null, name);

				}, true);
			}
			if (GongList.Count == 1)
				this.Practice = true;
			return true;
		}
		
		public void UpNpc2Disciple(Npc npc)
        {
            // Disciples still waiting to be received count against the level cap together with
            // current disciples.
            if(GetSchoolData(g_emSchoolData.NumDisciple) + GetSchoolData(g_emSchoolData.WaitReceive) >= GetDiscipleMax())
            {
				Wnd_Message.Show(string.Format(TFMgr.Get("内门弟子数量达到上限:{0}。\n内门弟子数量受门派规模影响。\n你可以扩大门派规模或者将其他弟子踢出门派。"),GetDiscipleMax()));
				return;
			}
			Wnd_SelectGongs2.Instance.Select(npc, (name) =>
            {
				if (!string.IsNullOrEmpty(name))
					npc.PropertyMgr.Practice.PreApprentice(name);
			});
        }
        public void AddDiscipleCount(Npc npc)
        {
            DiscipleCount++;
			// The first three disciples get a congratulation action, and only the very first also
			// fires the first-disciple event and opens the spirit view.
			if (DiscipleCount <= 3)
			{
				npc.AddSimpleActionCommand(5, "ksXL", TFMgr.Get("祝贺"), null, 600f);
				if(DiscipleCount ==1)
                {
					FristOne(npc);
				}
			}
        }
		
		public g_emFengshuiRank FengShui
		{
			get
            {
				// The sentinel -1 set in Init makes feng shui read as Good whatever the units
				// report.
				if(ApprenticeLevel == -1)
                {
					return g_emFengshuiRank.Good;
				}
				// Rank comes from the average contribution per registered unit.
				return GameDefine.GetSchoollFengshui(FengShuiValue / map_FengshuiTol.Count);
            }
		}

		/// <summary>
		/// Sets the singleton and default schedule before loading. Hours 0–4 and 22–23 are sleep,
		/// 5–6 practice, and 7, 13 and 19 meals; other hours keep the enum's default value. It also
		/// hooks NPC death and ascension to member removal.
		/// </summary>
		public override void Init()
        {
            Instance = this;
            TimePlanning = new g_emTimePlanning[24];

			for (int i = 0; i < 24; i++)
			{
				if(i >=0 && i <=4)
					TimePlanning[i] = g_emTimePlanning.Sleep;
				if(i>=22 && i<=24)
					TimePlanning[i] = g_emTimePlanning.Sleep;
				if (i >=5 && i <= 6)
					TimePlanning[i] = g_emTimePlanning.Practice;
				if (i == 13 || i == 7 || i == 19)
					TimePlanning[i] = g_emTimePlanning.Eat;
			}
			ApprenticeLevel = -1;	//Num->Level
			if(UnLockScore == 0)
            {
				UnLockScore = 0;
			}
			EventMgr.Instance.RegisterEvent(g_emEvent.NpcDeath, OnNpcDeath);
			EventMgr.Instance.RegisterEvent(g_emEvent.NpcGod, OnNpcDeath);
		}
		
		/// <summary>
		/// Ignored while the world is loading. A level increase fires the event listed for the new
		/// level and refreshes the main command bar. Callers that pass 1e6 push the score to
		/// whatever level the map gives for it.
		/// </summary>
		public void AddUnLockScore(float score)
		{
			if (WorldMgr.Instance.IsLoading)
				return;
			int oldLevel = this.UnLockLevel;
			this.UnLockScore += score;
			int newLevel = (int)GameDefine.GetValueByMap(GameDefine.UnLockScore2Level, this.UnLockScore);
			if(oldLevel < newLevel)
            {
				GameEventMgr.Instance.TriggerEvent(GameDefine.UnLockLevel2Event[newLevel], null, null);
				UnLockLevel = newLevel;
				Wnd_GameMain.Instance.UpdateCMDS();
				Wnd_GameMain.Instance.CancelSelect();
            }
		}
		void FristOne(Npc npc)
        {
			GameEventMgr.Instance.TriggerEvent(10011, npc, null);
			World.Instance.OpenLingView();//使用功法界面要先打开才能解锁
		}
		void OnNpcDeath(Thing t, object[] objs)
		{
			UpdateNpcRemove(t as Npc);
		}
		public float GetSchoolRelation(int id)
		{
			if (SchoolRelation == null)
				return 0;
			float v = 0;
			SchoolRelation.TryGetValue(id, out v);
			return v;
		}
		public void KickNpc(int id)
		{
			 Npc npc = ThingMgr.Instance.FindThingByID(id) as Npc;
			if (npc == null)
				return;
			EventMgr.Instance.EventTrigger(g_emEvent.NpcBeKick, npc);
			
			npc.ChangeRank(g_emNpcRank.Joiner,true,false,true);
            npc.SetCamp(g_emFightCamp.Friend);
            npc.SetBed(null);
			npc.SetPracticePlace(null);
			npc.AddMood("BeKick", string.Empty);
			npc.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobLeaveMap"));
			if (npc.view != null)
				npc.view.fogunit.enabled = false;
			this.UpdateNpcRemove(npc);
			string info = string.Empty;
			foreach (Npc vnpc in npc.map.Things.GetPlayerActiveNpcs())
			{
				if (vnpc != null && vnpc.IsDeath || vnpc.IsVistor) continue;
				info += string.Format(TFMgr.Get(" 再见,{0}!\n"), vnpc.GetName());
			}
			GameEventMgr.Instance.TriggerEvent(10012, npc, info);
			EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
			GameWatch.Instance.Achievement.UnLockAchievement(2018);
			SchoolMgr.Instance.UpdateCount();
		}
		public bool IsBuildingInUnLockList(string name)
        {
			return UnLockBds.Contains(name);
        }
		public void UnLockBuilding(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;
            if (!UnLockBds.Contains(name))
            {
                UnLockBds.Add(name);
            }
        }
		/// <summary>
		/// Adds to the relation and clamps it to -1200..1200. Only negative changes can schedule a
		/// hostile event, and its tier is picked by the new total: -1000 or below gives 10021, -500
		/// or below gives 10020, and -200 or below gives 10019. Each is due 1.1 to 1.9 days later.
		/// Starting at -150 and adding -100 gives -250, so 10019 is scheduled.
		/// </summary>
		public void AddSchoolRelation(int id,float value )
		{
			if (SchoolRelation == null)
				SchoolRelation = new Dictionary<int, float>();
			if (!SchoolRelation.ContainsKey(id))
				SchoolRelation[id] = value;
			else
				SchoolRelation[id] += value;
			SchoolRelation[id] = UnityEngine.Mathf.Clamp(SchoolRelation[id], -1200, 1200);
			if (value < 0)
			{
				SchoolData sd = SchoolGlobleMgr.Instance.GetSchoolData(id);
				if (SchoolRelation[id] <= -1000)
				{
					GameEventMgr.Instance.TriggerEvent(10022, null, sd.Name);
					GameEventMgr.Instance.AddEvent(10021, World.Instance.TolSecond + (World.RandomRange(0.1f, 0.9f) + 1) * World.DaySecond, new GameEventMgr.EventSaveData { txt = sd.Name, param1 = sd.ID });
				}
				else if (SchoolRelation[id] <= -500)
				{
					GameEventMgr.Instance.TriggerEvent(10022, null, sd.Name);
					GameEventMgr.Instance.AddEvent(10020, World.Instance.TolSecond + (World.RandomRange(0.1f, 0.9f) + 1) * World.DaySecond, new GameEventMgr.EventSaveData { txt = sd.Name, param1 = sd.ID });
				}
				else if (SchoolRelation[id] <= -200)
				{
					GameEventMgr.Instance.TriggerEvent(10022, null, sd.Name);
					GameEventMgr.Instance.AddEvent(10019, World.Instance.TolSecond + (World.RandomRange(0.1f, 0.9f) + 1) * World.DaySecond, new GameEventMgr.EventSaveData { txt = sd.Name, param1 = sd.ID });
				}
			}
			EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
			KLog.Dbg("AddSchoolRelation {0} {1}",id,value);
		}
		/// <summary>
		/// Goes through the BaseScore setter, so the result is floored at 0 and the rank and level
		/// are re-evaluated.
		/// </summary>
		public void ChangeBaseScoreP(float p)
		{
			this.BaseScore *= p;
		}
#endregion


#region 门派基础
		//查找门派当前人数
		public int GetNpcCount()
        {
			// Same sum that CheckSchoolKill tests against zero.
			return this.GetSchoolData(g_emSchoolData.NumDisciple) + this.GetSchoolData(g_emSchoolData.NumWorker);
		}
		//门派成员离开
		public void UpdateNpcRemove(Npc npc,bool justmaster= false)
        {
			// A departing head or hall head frees the post and posts a vacancy message per hall.
			// Unless justmaster is set, the NPC is also pulled from every hall's member list.
			if(npc.ID == this.MasterID)
            {
				this.SetMaster(null);
			}
			if (this.Tangs != null)
			{
				foreach(Tang it in this.Tangs)
                {
					if(npc.ID == it.Master)
                    {
						this.ChangeTangMaster(it.Id,null);
						if (MessageMgr.UseOldMessage)
						{
							MsgMgr.Instance.AddMsg(56, null, it.Name);
						}
						else
						{
							MessageMgr.Instance.AddMessage((int)EventMessageType.ZhuKong, null, it.Name, -1, 0, it.Id);
						}
					}
					if(!justmaster)
						this.TangRemoveNpc(it.Id, npc);
				}
			}
		}
		//掌门规则修改后 掌门不再算弟子 需要单独取门派成员
		public void UpdateMaster()
        {
			// Keeps the current head while that NPC is alive, a disciple, present and not a
			// puppet, zombie, visitor or ascended. Otherwise it elects a new one.
			if(this.MasterID != 0)
            {
				Npc cm = ThingMgr.Instance.FindThingByID(this.MasterID) as Npc;
				if(cm != null && !cm.IsDeath && cm.IsDisciple && !cm.IsPuppet && !cm.IsZombie && cm.IsValid
					&& !cm.IsVistor && !cm.IsGod && cm.AtG)
                {
					return;
                }
            }
			List<Npc> npcs = World.Instance.map.Things.GetPlayerActiveNpcs();
			Npc master = null;
			// Starting at 0 means a candidate must score above 0 to be chosen; with no candidate,
			// SetMaster(null) removes the head.
			float maxLevel = 0;
			foreach (Npc nn in npcs)
			{
				if (nn.IsVistor)
					continue;
				if (nn.Rank == g_emNpcRank.Disciple || nn.HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
				{
					if (nn.IsGod || !nn.AtG)
						continue;
					// Score is the stage plus progress through the current stage; stage 3 with 50
					// of 100 gives 3.5.
					float p = nn.PropertyMgr.Practice.LogicStage + nn.PropertyMgr.Practice.StageValue / nn.PropertyMgr.Practice.CurStage.Value;
					if (p > maxLevel)
					{
						maxLevel = p;
						master = nn;
					}
				}
			}
			this.SetMaster(master);
		}
		
		/// <summary>
		/// No-op if the id is unchanged. The old head loses title, debuff and favour, and may take
		/// a lasting debuff. The new head gains title, favour, mood and a start day, then all power
		/// modifiers are recomputed.
		/// </summary>
		public void SetMaster(Npc master)
		{
			int mid = master ==null ? 0:master.ID;
			if(this.MasterID != mid)
            {
				if(this.MasterID >0)
                {
					Npc cmaster = ThingMgr.Instance.FindThingByID(this.MasterID) as Npc;
					if (cmaster !=null)
                    {
						cmaster.RemoveTitleByName(TFMgr.Get("掌门"));
						World.Instance.AddFavour2AllPlayerNpc("Favour_School_ZhangMen", cmaster);
						cmaster.AddMood("Mood_Sys_School_ZhangMen3", string.Empty);
						cmaster.RemoveModifier("Modifier_Sys_ZangMenDebuff");
						// A head who served past the start day with recorded pressure keeps a
						// lasting debuff at peak pressure for the days served clamped to 14..84. A
						// start on day 10 and removal on day 40 gives 30 days. A missing start day
						// counts as today, giving 0 days, so the 14-day minimum applies.
						if (cmaster.MasterData[0] != World.Instance.DayCount && cmaster.MasterData[1] > 0)
                        {
							if(cmaster.MasterData[0] == 0)
							{
								cmaster.MasterData[0] = World.Instance.DayCount;
							}
							ModifierBase mindex = cmaster.AddModifier("Modifier_Sys_ZangMenDebuff_Old", 1, false, cmaster.MasterData[1]);
							if (mindex != null)
								mindex.Duration = UnityEngine.Mathf.Clamp(World.Instance.DayCount - cmaster.MasterData[0], 14, 7 * 12) * World.DaySecond;
							cmaster.MasterData[0] = 0;
							cmaster.MasterData[1] = 0;							
						}
						this.UpdateNpcMood(cmaster, "Mood_Sys_School_ZhangMen4", "Mood_Sys_School_ZhangMen5");
					}
				}
				this.MasterID = mid;
				if (mid > 0)
                {
					master.AddTitle(TFMgr.Get("掌门"), 0, g_emNpcTitleType.Normal, (int)g_emSocialStatus.DominantBoss);
					World.Instance.AddFavour2AllPlayerNpc("Favour_School_ZhangMen", master, false);
					master.LevelTang();
					master.AddMood("BeSchoolMaster", string.Empty);
					master.MasterData[0] = World.Instance.DayCount;
					this.UpdateNpcMood(master, "Mood_Sys_School_ZhangMen1", "Mood_Sys_School_ZhangMen2");
					if (!GameMain.Instance.TeachMode)
						GameEventMgr.Instance.TriggerEvent(10003, master, null);
				}
                else
                {
					GameEventMgr.Instance.TriggerEvent(10004, null, null);
                }
				// The first head ever set is recorded as founder, by name.
				if(this.GrandMaster ==null)
					this.GrandMaster = master.GetName();
				this.UpdateSchoolPower();
				EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
			}
		}
		//CD
		public void BingTangArea(int id, AreaTang area = null)
        {
			// Rebinding to the same area does nothing, and passing null unbinds. An area holds at
			// most one hall, so its previous hall is unbound first by a recursive call with null.
			Tang tang = this.GetTang(id);
			if (area == null || tang.Area != area.ID)
			{
				if (tang.Area > 0)
                {
					AreaTang oarea = AreaMgr.Instance.FindAreaByID(tang.Area) as AreaTang;
					if (oarea != null)
						oarea.SetTang(null);
				}
                if (area !=null)
				{
					//一个区域只能绑定一个堂
					if (area.BindTang > 0)
						this.BingTangArea(area.BindTang, null);
					area.SetTang(tang);
				}					
				tang.Area = area == null? 0: area.ID;
			}
		}

		/// <summary>
		/// Each present, non-visitor, non-ascended NPC with a relation to npc gets the good mood
		/// above 70 and the bad one below 70, replacing any earlier mood of that group; exactly 70
		/// gets neither. A non-zero tang limits this to that hall's members.
		/// </summary>
		private void UpdateNpcMood(Npc npc,string good, string bad, int tang = 0)
		{
			List<Npc> allp = World.Instance.map.Things.GetPlayerActiveNpcs();
            foreach (Npc snpc in allp)
            {
                if (snpc != null && !snpc.IsVistor && !snpc.IsGod && snpc.AtG )
                {
					if (tang == 0 || snpc.TangJoined == tang)
					{
						NpcRelation.NpcRelationData data = snpc.PropertyMgr.RelationData.GetRelationData(npc);
						if (data != null)
						{
							if (data.Value > 70)   //关系的信任因子、攻击因子
							{
								snpc.PropertyMgr.MoodData.RemoveMoodByGroup(good);
								snpc.AddMood(good, npc.GetName());
							}
							if (data.Value < 70) //关系的信任因子、攻击因子
							{
								snpc.PropertyMgr.MoodData.RemoveMoodByGroup(bad);
								snpc.AddMood(bad, npc.GetName());
							}
						}
					}
                }
			}
		}
#endregion

#region 门派口碑设定
		//门派口碑
		private void ScoreUpdate()
        {
			// Does nothing before the sect is created, so scores set earlier only take effect at
			// the next change after creation.
			if (Created == false)
				return;
			GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.SchoolScore,Score);
			
			g_emPrestigeRank ou = this.PrestigeRank;

			// With good 900 and bad 100 the rank is Rank12. With good 400 and bad 500 it is Rank0.
			// With good 100 and bad 900 the second block gives Rank22. Good and bad both under 300
			// give None. When bad is 300 or more and good is under 300, the first block leaves the
			// rank unchanged and the second block sets it.
			if(BadScore < 300f)
            {
				if (GoodScore >= 1600)
					PrestigeRank = g_emPrestigeRank.Rank13;
				else if (GoodScore >= 800)
					PrestigeRank = g_emPrestigeRank.Rank12;
				else if (GoodScore >= 300)
					PrestigeRank = g_emPrestigeRank.Rank11;
				else
					PrestigeRank = g_emPrestigeRank.None;

			}
			else if (GoodScore >= 300)
			{
				PrestigeRank = g_emPrestigeRank.Rank0;
				KLog.Dbg("GoodScore > 300.....");
			}
			if(GoodScore < 300f)
			{
				if (BadScore >= 1600)
					PrestigeRank = g_emPrestigeRank.Rank23;
				else if (BadScore >= 800)
					PrestigeRank = g_emPrestigeRank.Rank22;
				else if (BadScore >= 300)
					PrestigeRank = g_emPrestigeRank.Rank21;
			}
			if (PrestigeRank != ou)
				GameWatch.Instance.BuryingPoint(BuryingPointType.SchoolPrestige, (int)PrestigeRank);
			GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.SchoolRank, 0, PrestigeRank.ToString());
			// A level change fires an update and opens the suffix picker with messages enabled.
			g_emSchoolLevel level = (g_emSchoolLevel)GameDefine.GetValueByMap(GameDefine.SchoolScore2Level, Score);
			if (Level != level)
            {
				Level = level;
				EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
				this.SelectSchoolName(true);
			}
		}
		//模式需要修改
		public void SelectSchoolName(bool msg = true)
        {
			// The current suffix is appended and preselected; it can appear twice if it is also a
			// standard one.
			List<string> strs = this.GetSuffixs();	//派，洞，窟，山还是正细分
            List<int> selectstr=null;

            if (!string.IsNullOrEmpty(Suffix))
            {
                strs.Add(Suffix);
                selectstr = new List<int>() { strs.Count - 1 };
            }
			Wnd_SelectCommon.Instance.Select(strs, (List<int> select) =>
            {
                if (select != null && select.Count > 0)
                {
                    Suffix = strs[select[0]];
                    GameWatch.Instance.BuryingPoint(BuryingPointType.SchoolSuffix, Suffix);
                }
				// With msg set, the unlock score jumps by a large amount, and levels above Zhai
				// register the player's sect globally. Pai and Dong each grant their own
				// achievement.
				if(msg)
                {
					AddUnLockScore(1e6f);
					if((int)Level > (int)g_emSchoolLevel.Zhai)
						GlobleDataMgr.Instance.AddPlayerSchool();  //成为天下第一派、天下第一洞
					if (Level == g_emSchoolLevel.Pai)
						GameWatch.Instance.Achievement.UnLockAchievement(2009);
					else if (Level == g_emSchoolLevel.Dong)
						GameWatch.Instance.Achievement.UnLockAchievement(2010);
				}				
				EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
			}, 0, 1, selectstr, null, null, null, TFMgr.Get("请选择门派后缀"));
		}
		/// <summary>
		/// Replaces this unit's earlier contribution instead of adding to it. The one-time tip and
		/// the 300 base score bonus fire when the rank moves to Best from a rank that compares
		/// higher.
		/// </summary>
		public void SetUnitFengshui(int id, g_emFengshuiRank rank)
		{
			g_emFengshuiRank oldrank = FengShui;
			if (this.map_FengshuiTol.ContainsKey(id))
				FengShuiValue -= map_FengshuiTol[id];
			this.map_FengshuiTol[id] = GameDefine.SchoolFengshuiConvert[(int)rank];
			FengShuiValue += map_FengshuiTol[id];
			if (Created)
			{
				g_emFengshuiRank newrank = GameDefine.GetSchoollFengshui(FengShuiValue / map_FengshuiTol.Count);
				GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.SchoolFengshui, 0, newrank.ToString());
				if (!TipFengshui && FengShui < oldrank && FengShui == g_emFengshuiRank.Best)
				{
					TipFengshui = true;
					GameEventMgr.Instance.TriggerEvent(10031, null, Name);
					BaseScore += 300;
				}
			}
		}
		public void RemoveUnitFengshui(int id)
		{
			if (map_FengshuiTol.ContainsKey(id))
			{
				FengShuiValue -= map_FengshuiTol[id];
				this.map_FengshuiTol.Remove(id);
			}
		}
		//起宗立派
		public void CreateSchool()
		{
			// A result of "0" or empty cancels, and text that fails the word check is rejected
			// with a message. A created sect starts at Zhai and gets the same Best feng shui bonus
			// check as SetUnitFengshui.
			Wnd_Message.ShowSchoolNamed((rs, end) =>
			{
				if (rs == "0" || string.IsNullOrEmpty(rs))
					return;
				if (GameUlt.WordCheck(rs))
				{
					Wnd_Message.Show(TFMgr.Get("文中含有敏感词汇，请斟酌后重书。"), 1);
					return;
				}
				if (string.IsNullOrEmpty(rs))
					rs = TFMgr.Get("无名");

				Prefix = rs;
				Suffix = end;
				Created = true;
				Level = g_emSchoolLevel.Zhai;
				GameWatch.Instance.Achievement.UnLockAchievement(2008);
				AddUnLockScore(1e6f);
				GameEventMgr.Instance.TriggerEvent(10004, null, null);
				
				if (World.Instance.NewBee)
					TeachMgr.Instance.FinishTask(eTeachTask.OpenInfo);
				EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool);
				if (Wnd_GameMain.Instance != null)
					Wnd_GameMain.Instance.SetMainBntMsg(1, null);
				GameWatch.Instance.BuryingPoint(BuryingPointType.SchoolCreate, Name);
				GameWatch.Instance.BuryingPoint(BuryingPointType.SchoolSuffix, Suffix);
				if (!TipFengshui && FengShui == g_emFengshuiRank.Best)
				{
					TipFengshui = true;
					GameEventMgr.Instance.TriggerEvent(10031, null, Name);
					BaseScore += 300;
				}
			},false);
        }
		
		/// <summary>
		/// Only ever raises the level, so lower values are ignored.
		/// </summary>
		public void NewApprenticeLevel(int level)
        {
			if(level >ApprenticeLevel)
				ApprenticeLevel = level;
		}

#endregion
		public override void Save(ObnoVo.SaveLoad.SL_GAME data)
        {
			// The save holds this very object, which JSON serializes through its JsonProperty
			// members.
			data.School = this;
        }
		public override IEnumerator Load(ObnoVo.SaveLoad.SL_GAME data)
		{
			// Copies the marked members from the loaded object into the live instance, so Instance
			// and the event hooks set in Init stay in place.
			GameUlt.CopyJsonProperty(typeof(SchoolMgr), data.School, this);
			yield break;
		}
		/// <summary>
		/// After loading, it recounts members, which may trigger the collapse check, and fills a
		/// missing backup list. It forces the unlock level for Pai and Dong, and saves with a load
		/// version of 0.9488 or lower re-elect the head.
		/// </summary>
		public override void AfterLoad2(ObnoVo.SaveLoad.SL_GAME data)
		{
			this.UpdateCount();
			if (GongListBak ==null)
            {
				GongListBak = new List<string>();
			}
			if(Level == g_emSchoolLevel.Pai)
				UnLockLevel = 5;
			if (Level == g_emSchoolLevel.Dong)
				UnLockLevel = 6;
			if(GameWatch.Instance.LoadVersion <= 0.9488 && Created)
            {
				this.UpdateMaster();
			}
		}
		//门派人员统计
		public void UpdateCount()
        {
            // Counters are rebuilt from the live NPC list: visitors and ascended NPCs are skipped,
            // disciples count as disciples and everyone else as workers.
            List<Npc> allp = World.Instance.map.Things.GetPlayerActiveNpcs();
			SchoolData[(int)g_emSchoolData.NumDisciple] = 0;
			SchoolData[(int)g_emSchoolData.NumWorker] = 0;
			if (allp != null)
			{
				foreach (Npc npc in allp)
                {
					if ( npc.IsVistor ||npc.IsGod)
						continue;
					if (npc.IsDisciple)
						SchoolData[(int)g_emSchoolData.NumDisciple]++;
					else
						SchoolData[(int)g_emSchoolData.NumWorker]++;
				}
			}
			this.CheckSchoolKill();
		}

		public void SetPlan(int h, g_emTimePlanning p)
		{
			// h must be 0..23, matching the 24-entry schedule.
			TimePlanning[h] = p;
		}
		//游戏时间的日程表
		public g_emTimePlanning GetTimePlanning()
		{
			return TimePlanning[(int)World.Instance.DayHour];
        }
		/// <summary>
		/// First hour planned as a meal, or -1 when no hour is.
		/// </summary>
		public int GetFristEatHour()
        {
			for(int i = 0;i<24;i++)
            {
				if (TimePlanning[i] == g_emTimePlanning.Eat)
					return i;
			}
			return -1;
        }
		/// <summary>
		/// Each frame this updates the creation hint, runs the daily power refresh once per day,
		/// and, with auto-cook on, sends one cooking order per day at the hour four hours before
		/// the first meal.
		/// </summary>
		public override void Step(float dt)
		{
            if (!Created && Wnd_GameMain.Instance != null)
            {
                if (GetSchoolData(g_emSchoolData.NumDisciple) > 0)
                    Wnd_GameMain.Instance.SetMainBntMsg(1, TFMgr.Get("可以建立门派了"));
                else
				    Wnd_GameMain.Instance.SetMainBntMsg(1, null);
            }
			//更新CD
			if (this.UpdatePower != World.Instance.DayCount)
            {
				this.UpdatePower = World.Instance.DayCount;
				this.UpdateSchoolPower();
			}
			
			if (!this.AutoCook || this.didday >= World.Instance.DayCount)
				return;
			int h = this.GetFristEatHour();
			if (h == -1)
				return;
			// Hours wrap, so a first meal at 2 orders at 22 and the default meal at 7 orders at 3.
			h = h - 4;
			if (h < 0)
				h = 24 + h;
			if ( this.Created && (int)World.Instance.DayHour == h)
            {
				if (this.SendFoodCMD())
					didday = World.Instance.DayCount;
			}
		}

		/// <summary>
		/// Target stock is three portions per active NPC, less what the warehouse holds. The
		/// shortfall is divided by four and rounded up, queued kitchen entries for this food are
		/// subtracted, and the rest is queued as single tasks round-robin across kitchens. True
		/// means enough stock or tasks queued; false means no building list or no kitchen.
		/// </summary>
		bool SendFoodCMD()
		{
			if (this.FoodIndex < 0)
				this.FoodIndex = 0;
			// Ten NPCs need 30; with 6 stored the shortfall 24 becomes 6, and 2 already queued
			// leave 4 tasks spread over the kitchens.
			var npcCount = World.Instance.map.Things.GetPlayerActiveNpcs().Count;
			int needcount = npcCount * 3 ;
			var foodname = FoodNames[this.FoodIndex];
			ThingDef fooddef = ThingMgr.Instance.GetDef(g_emThingType.Item, foodname);
			int oldcount = World.Instance.Warehouse.GetItemCount(fooddef);
			if (oldcount >= needcount)
				return true;
			needcount -= oldcount;
			//_r112区块改变后ThingMgr.Instance.GetThingList 空引用
			List<Thing> its = ThingMgr.Instance.GetThingList(g_emThingType.Building);
			if (its == null) return false;
			List<Thing> kitchens = its.FindAll((Thing t) => { return t.def.Name == "Kitchen"; });
            if (kitchens.Count == 0)
				return false;
			//刷新时，厨师没有准备好对我们食材也是有影响的
			needcount = UnityEngine.Mathf.CeilToInt(needcount / 4f);
			foreach(BuildingThing bt in kitchens)
            {
				bt.ProduceMachine.m_lisProduceList.ForEach((data) => {
					if (data.thingDef == fooddef)
                    {
						needcount -= (int)data.Count;
					}
				});
				if (needcount <= 0)
					break;
			}
            while (needcount >0)
            {
                for (int j = 0; j < kitchens.Count && needcount > 0; ++j)
                {
					BuildingThing k = (BuildingThing)kitchens[j];
					k.ProduceMachine.AddTask(foodname);
					--needcount;
				}
				if (needcount <= 0)
					break;
            }
			return true;
        }


		/// <summary>
		/// Undoes the hooks from Init and clears the singleton.
		/// </summary>
		public override void Destroy()
		{
			EventMgr.Instance.RemoveEvent(g_emEvent.NpcDeath, OnNpcDeath);
			EventMgr.Instance.RemoveEvent(g_emEvent.NpcGod, OnNpcDeath);
			Instance = null;
		}


		
#region 扩展扩展
		/// <summary>
		/// Builds the 17 base suffixes, plus sets unlocked by prestige rank and sect level. Ranks
		/// at or above Rank0 can add the upright sets and ranks at or below it the dark sets, so
		/// Rank0 can get both. Each set also needs level Centre or Land, and a rank of None adds
		/// nothing.
		/// </summary>
		public List<string> GetSuffixs()
        {
			var strs = new List<string>() { TFMgr.Get("派"), TFMgr.Get("洞"), TFMgr.Get("窟"), TFMgr.Get("山"), TFMgr.Get("楼"), TFMgr.Get("居"),
			TFMgr.Get("府"), TFMgr.Get("坊"), TFMgr.Get("谷"), TFMgr.Get("园"), TFMgr.Get("苑"), TFMgr.Get("门"), TFMgr.Get("阁"), TFMgr.Get("轩"),TFMgr.Get("帮"),TFMgr.Get("坞"),TFMgr.Get("寨") };
			if (this.PrestigeRank != g_emPrestigeRank.None)
            {
				if (this.PrestigeRank >= g_emPrestigeRank.Rank0)
                {
					if (this.Level >= g_emSchoolLevel.Centre)
						strs.AddRange(new List<string>() { TFMgr.Get("宫"), TFMgr.Get("宗"), TFMgr.Get("道") });
					if (this.Level >= g_emSchoolLevel.Land)
						strs.AddRange(new List<string>() { TFMgr.Get("洞天"), TFMgr.Get("圣地"), TFMgr.Get("仙境") });
				}
				if (this.PrestigeRank <= g_emPrestigeRank.Rank0)
				{
					if (this.Level >= g_emSchoolLevel.Centre)
						strs.AddRange(new List<string>() { TFMgr.Get("魔教"), TFMgr.Get("狱"), TFMgr.Get("陵"), TFMgr.Get("教") });
					if (this.Level >= g_emSchoolLevel.Land)
						strs.AddRange(new List<string>() { TFMgr.Get("魔宫"), TFMgr.Get("魔殿"), TFMgr.Get("妖窟")});
				}
            }
			return strs;
        }
#endregion
    }
}
