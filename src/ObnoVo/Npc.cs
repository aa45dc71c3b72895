/*
 * Models one map character (a person, animal, puppet or zombie) and runs its life cycle from
 * creation or load, through each frame's step, to death, corpse decay and removal. InitNpc builds
 * or rebinds the property, job, bag, equipment and fight parts, and a rank change rebuilds the
 * behaviour list that the job engine picks jobs from. OnStep drives corpse and lingering
 * countdowns, needs, jobs, idle stuck detection, defection and puppet drain each frame. The
 * SpecialFlag counters are shared state read by almost every method, and titles, tang mastery and
 * memories are kept as saved lists. Death runs DoDeath, then ChangeToCorpse at once or after a
 * countdown; loading runs OnAfterLoad, which calls InitNpc while the world reports it is loading.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo.Modifier;
namespace ObnoVo
{
    /// <summary>
    /// With opt-in serialization only members marked JsonProperty are written to the save, so
    /// unmarked fields such as the held item, carried npc, timers and feeling are lost on save and
    /// must be rebuilt from the SL_Npc record in OnAfterLoad or recreated by InitNpc.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    public class Npc : Thing
    {
        /// <summary>
        /// These three saved flags are set by other code; IsMoving is read in OnStep, where a
        /// standing npc raises the walk cost of its grid after one second.
        /// </summary>
        [JsonProperty]
        public bool IsSleeping { get; set; }
        [JsonProperty]
        public bool IsBrokenNeck { get; set; }
        [JsonProperty]
        public bool IsMoving { get; set; }

        /// <summary>
        /// Signature of MessageRemoveEven; the argument passed is always the Npc raising the event.
        /// </summary>
        public delegate void NpcEven(object objects);

        #region SaveStruct
        /// <summary>
        /// 记忆
        /// </summary>
        public class NpcMemery
        {
            public string Txt;
            public int About;
            /// <summary>
            /// The JSON key is "Time" rather than the field name, so renaming the field leaves
            /// stored memories readable while changing the key would not; the text is built by
            /// AddMemery.
            /// </summary>
            [JsonProperty("Time")]
            public string TimeDesc;
        }

        /// <summary>
        /// 称号属性
        /// </summary>
        public class NpcTitle
        {
            /// <summary>
            /// Id comes from the owning Npc's TitleMID counter, so it is unique within that Npc and
            /// never reused after a title is removed.
            /// </summary>
            public int Id;     //id
            public string title;   //title
            /// <summary>
            /// The type decides how GetTitle and GetLevel answer; for Tang and TangMaster titles
            /// param holds the tang id and the stored title and level are only fallbacks.
            /// </summary>
            public g_emNpcTitleType type;  // emKind
            public int param;
            public int level;
            public string desc;

            /// <summary>
            /// Tang titles are rebuilt on every call from the live tang name plus a localized
            /// suffix, so a renamed tang shows its new name without touching the stored title.
            /// </summary>
            public string GetTitle()
            {
                // When SchoolMgr no longer finds the tang (GetTang returns null) the stored title
                // is shown, which is null for tang titles added by AddTangMaster and
                // SetJoinedTang.
                if (type == g_emNpcTitleType.Tang)
                {
                    SchoolMgr.Tang tang = SchoolMgr.Instance.GetTang(param);
                    if (tang != null)
                    {
                        return tang.Name + TFMgr.Get("成员");
                    }
                    return title;
                }
                else if (type == g_emNpcTitleType.TangMaster)
                {
                    SchoolMgr.Tang tang = SchoolMgr.Instance.GetTang(param);
                    if (tang != null)
                    {
                        return tang.Name + TFMgr.Get("堂主");
                    }
                    return title;
                }


                return title;
            }

            /// <summary>
            /// Tang membership always reports level 0 and tang mastery level 3; any other type
            /// returns the stored level, which AddTitle sets to 4 unless told otherwise.
            /// </summary>
            public int GetLevel()
            {

                if (type == g_emNpcTitleType.Tang)
                {
                    return 0;
                }
                else if (type == g_emNpcTitleType.TangMaster)
                {
                    return 3;
                }

                return level;
            }
        }
        #endregion

        #region Field
        /// <summary>
        /// Workspace slot inside InBuilding; -1 means none. JumpInBuilding sets it,
        /// JumpOutFromBuilding resets it, and OnDraw restores the in-building position only when it
        /// is above 0.
        /// </summary>
        [JsonProperty]
        private int m_nWorkSpaceIndex = -1;
        /// <summary>
        /// Kept to at most 100 entries by AddMemery, oldest first, so index 0 is the entry dropped
        /// next.
        /// </summary>
        [JsonProperty]
		public List<NpcMemery> MemeriesList = new List<NpcMemery>();
        [JsonProperty]
        public List<string> MemeryList;
		/// <summary>
		/// Per-elixir strength multiplier keyed by item def name; a missing key means 1. EatItem
		/// multiplies the stored value by the elixir's Fesistance after each dose, so with
		/// Fesistance 0.8 the first dose works at 1, the second at 0.8 and the third at 0.64.
		/// </summary>
		[JsonProperty]
		public Dictionary<string, float> ElixirFesistance = new Dictionary<string, float>();
        /// <summary>
        /// Integer counters keyed by flag id; a missing key reads as 0 and HasSpecialFlag treats
        /// only values above 0 as set. Some flags carry data rather than a count: FLAG_BEPICK holds
        /// the carrier's ID, NpcBindPuppet a puppet's ID, PuppetFrom the former camp.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, int> SpecialFlag = new Dictionary<int, int>();
        [JsonProperty]
        public int HairID = 1;
        [JsonProperty]
		public g_emNpcBodyType BodyType = g_emNpcBodyType.Normal;
        [JsonProperty]
        public string RaceDefName;
        /// <summary>
        /// Combined as bits by AddHealthState and RemoveHealthState; InitNpc, Change2Puppet,
        /// Change2Zombie and Reborn overwrite it with Normal.
        /// </summary>
        [JsonProperty]
        public g_emNpcHealthState HealthState { get; private set; }
        /// <summary>
        /// Created by InitNpc for a new npc; when loading, the deserialized instance is kept and
        /// rebound through AfterLoad, so it must be present in the save.
        /// </summary>
        [JsonProperty]
        public NpcPropertyMgr PropertyMgr { get; private set; }
        [JsonProperty]
        private bool m_bLockMove;
        /// <summary>
        /// The last animation played through PlayAnimation; OnDraw replays it when the view is
        /// first created.
        /// </summary>
        [JsonProperty]
        public string CurAni { get; private set; }
        /// <summary>
        /// Assigned within this class only by ChangeRank, which needs the old value to adjust
        /// school counts before switching.
        /// </summary>
        [JsonProperty]
        public g_emNpcRank Rank { get; private set; }
        /// <summary>
        /// Deserialized with the npc; InitNpc creates a new engine only when the world is not
        /// loading and otherwise calls its AfterLoad.
        /// </summary>
        [JsonProperty]
        public JobNpcEngine JobEngine;
        /// <summary>
        /// Set by ChangeToCorpse (unless the god path is taken) and cleared by Change2Puppet,
        /// Change2Zombie, BeRobBody and Reborn.
        /// </summary>
        [JsonProperty]
        public bool IsCorpse { get; private set; }
        /// <summary>
        /// Serves two countdowns in OnStep: while dead but not yet a corpse it counts down to
        /// ChangeToCorpse (300 seconds from DoDeath), and once a corpse it counts down to decay
        /// (1800 seconds from ChangeToCorpse).
        /// </summary>
        [JsonProperty]
		public float CorpseTime { get; private set; }
        [JsonProperty]
        public bool IsFlying { get; private set; }
        [JsonProperty]
        public ObnoVo.Fight.g_emEnemyType EnemyType { get; set; }
		/// <summary>
		/// Set by DestroySelf; the next OnStep interrupts the job and removes the npc from the map
		/// and ThingMgr, so removal never happens inside DestroySelf itself.
		/// </summary>
		[JsonProperty]
		public bool SelfDestroyFlag;
        /// <summary>
        /// Overwritten with the current key each time the npc is put on the ground; respawn calls
        /// for animals and hibernation use it as the return point.
        /// </summary>
        [JsonProperty]
        public int BornGrid { get; set; }



        [JsonProperty]
        public int HuziID;//花钱请的打手==0
        [JsonProperty]
        public int BodyColor;//肤色 1 2 
        /// <summary>
        /// 模型大小影响因素 0.15~0.2
        /// </summary>
        [JsonProperty]
        public float ScaleAdd;
        /// <summary>
        /// 模型大小影响因素 0~0.25
        /// </summary>
        [JsonProperty]
        public float ScaleAddIM;
        /// <summary>
        /// ScaleAdd is an offset on top of 1, so ScaleAdd 0.15 gives Scale 1.15, which AgeScale
        /// then adjusts for age.
        /// </summary>
        public float Scale => 1 + ScaleAdd;
        /// <summary>
        /// 死后掉落物品
        /// </summary>
        [JsonProperty]
        public List<int> AwardItems;
        /// <summary>
        /// 身上累计灰尘数
        /// </summary>
        [JsonProperty]
        public int Dust;
        /// <summary>
        /// World time in seconds of the last hit reaction; BeHit compares against it to play at
        /// most one reaction per 5 seconds.
        /// </summary>
        [JsonProperty]
        private float LastBeHit;//上次被攻击时间
        [JsonProperty]
        public string DieCause;//死亡原因
        [JsonProperty]
        public bool ComeNpc;//渡劫来的
        [JsonProperty]
        public int Reaincarnate;//历世身份id
        /// <summary>
        /// Counts as death in IsDeath, and save and load skip equipment, needs and fun for npcs in
        /// a tomb.
        /// </summary>
        [JsonProperty]
        public bool InTomb { get; set; }

        /// <summary>
        /// When set, OnStep does nothing and JobStep reports success without starting a job, which
        /// freezes the npc completely.
        /// </summary>
        [JsonProperty]
        public bool LockStep;

        [JsonProperty]
        public bool IsLead;//是否是队长

        /// <summary>
        /// 种子，对应Face配置
        /// </summary>
        [JsonProperty]
        public int Seed;

        /// <summary>
        /// 更换衣服请求 暂存 更换成功后清0
        /// </summary>
        [JsonProperty]
        public int WearCMD;
        [JsonProperty]
        public bool AutoWear;
        [JsonProperty]
        public bool BodyPuppet;
        [JsonProperty]
        public bool BodyZombie;//尸体升级

        /// <summary>
        /// 刀人时同步削减的核心耐久
        /// </summary>
        [JsonProperty]
        private int PuppetCoreDamage;

        [JsonProperty]
        public bool CloseEatP;//拒绝吃道具

        /// <summary>
        /// Not marked JsonProperty, so it is not saved with the npc.
        /// </summary>
        public int ExperiencePoint;
        public CommandCanSeeBase WantSee;

        /// <summary>
        /// Backing field of ItemInHand; the setter moves the destroy subscription, so write through
        /// the property rather than this field.
        /// </summary>
        private ItemThing m_cItemInHand;
        /// <summary>
        /// The npc this one carries; OnStep moves it to this npc's position every step, and
        /// LockMove follows its lock state.
        /// </summary>
        public Npc NpcInHand;
        /// <summary>
        /// Invoked by OnChangeKey with the new key whenever the npc changes grid outside loading.
        /// </summary>
        public System.Action<int> EventOnChangeKey;
        /// <summary>
        /// Stuck timers used by OnStep: m_fStopTime counts toward the 3-second rescue and
        /// m_fStopTime2 counts idle time toward the 60-second limit; both are reset in OnMoved.
        /// </summary>
        private float m_fStopTime;
        private float m_fStopTime2;
        private NpcFeeling m_cFeeling;
        /// <summary>
        /// stayt counts seconds standing still; once it reaches 1, staykey records the grid whose
        /// walk cost was raised by 16, and OnChangeKey undoes that raise on a lit grid.
        /// </summary>
        private float stayt;
        private int staykey;
        /// <summary>
        /// Collects DynamicLing over time; OnStep adds it as ling only once it exceeds 1, then
        /// resets it to 0.
        /// </summary>
        private float addling;

        #endregion
        
        #region 飞行状态
        /// <summary>
        /// True in the window after DoDeath gives a disciple its 300-second countdown and before
        /// ChangeToCorpse runs; elixirs without Lingering are refused in this state.
        /// </summary>
        public bool IsLingering => IsDeath && !IsCorpse;
        #endregion

        #region 是否傀儡
        /// <summary>
        /// A puppet either by race or through Change2Puppet, which sets BodyPuppet on a corpse.
        /// </summary>
        public bool IsPuppet => Race.RaceType == g_emNpcRaceType.Puppet || BodyPuppet;
        public bool IsZombie => BodyZombie;
        #endregion

        #region 修行身份
        /// <summary>
        /// Based on practice stage, not Rank, so a Worker with a positive LogicStage counts as a
        /// disciple here while MaxLing and ZhuJi gating use Rank instead.
        /// </summary>
        public bool IsDisciple => PropertyMgr.Practice.LogicStage > 0;


        #endregion

		#region Rank
        /// <summary>
        /// Recreated empty by InitNpc when a save has none; titles are added through AddTitle so
        /// ids stay unique.
        /// </summary>
        [JsonProperty]
        public List<NpcTitle> Titles { get; private set; }
        /// <summary>
        /// Last title id handed out; AddTitle pre-increments it, so ids start at 1 and 0 stays free
        /// to mean no title.
        /// </summary>
        [JsonProperty]
        private int TitleMID;
        /// <summary>
        /// Id of the displayed title, 0 for none; it may point to a removed title until GetCurTitle
        /// resets it.
        /// </summary>
        [JsonProperty]
        public int CurTitlte;
		[JsonProperty]
        public bool HardZJ;
		[JsonProperty]
		public float DOutFire;
        #endregion

		#region On Kill
		[JsonProperty]
        public int AtkMode;
        [JsonProperty]
        public int DefMode;
        /// <summary>
        /// Read by CheckEnemyVaild: 0 allows only non-disciple targets, 1 allows only disciples,
        /// and any other value allows both.
        /// </summary>
        [JsonProperty]
        public int TargetMode;

        /// <summary>
        /// ID of a target that cannot act, set by FightWith when asked to kill it; CheckEnemyVaild
        /// accepts that target before the camp check, and any other FightWith call resets it to 0.
        /// </summary>
        [JsonProperty]
		public int KillNpc;
		[JsonProperty]
		public bool IsGod;
        #endregion

        #region 归属门派 堂口
        /// <summary>
        /// Tang the npc belongs to; 0 or below means none. Change it through SetJoinedTang so the
        /// membership title stays in step.
        /// </summary>
        [JsonProperty]
        public int TangJoined;
        [JsonProperty]
		public int SchoolID;

		/// <summary>
		/// Ids of tangs this npc masters. TangMasterData[0] holds the day mastery began (0 when
		/// unset) and [1] the highest pressure reported through SetMaxTangPressure;
		/// RemoveTangMaster reads both when the last mastery ends.
		/// </summary>
		[JsonProperty]
        public List<int> TangMaster = new List<int>();
        /// <summary>
        /// 统治开始日（day）二是最高压下辅助
        /// </summary>
        [JsonProperty]
		public int[] TangMasterData = new int[2];
		[JsonProperty]
		public int[] MasterData = new int[2];
		#endregion
        /// <summary>
        /// Both constructors register the npc as Thing type Npc facing down; the parameterless one
        /// passes a null map.
        /// </summary>
        public Npc(Map map) : base(g_emThingType.Npc, map, g_emThingDir.Down)
        {

        }

        public Npc() : base(g_emThingType.Npc, null, g_emThingDir.Down)
        {

        }

        /// <summary>
        /// The getter returns the raw stored name, which can be empty; Name and GetName fall back
        /// to the generated name in PropertyMgr in that case.
        /// </summary>
        public string Nick
        {
            get { return m_szName; }
            set { SetName(value); }
        }

        public NpcEquipData Equip { get; private set; }

        /// <summary>
        /// Only the current hand item may clear the hand when destroyed: the setter unsubscribes
        /// ItemInHandDestroy from the old item before subscribing the new one, and assigning null
        /// just unsubscribes.
        /// </summary>
        public ItemThing ItemInHand
        {
            get
            {
                return m_cItemInHand;
            }
            set
            {
                if (m_cItemInHand != null)
                {
                    m_cItemInHand.EventOnDestroy -= ItemInHandDestroy;
                }
                m_cItemInHand = value;
                if (m_cItemInHand != null)
                {
                    m_cItemInHand.EventOnDestroy += ItemInHandDestroy;
                }
            }
        }

        public BuildingThing MyBed { get; set; }

        public BuildingThing MyPractice { get; set; }

        public BuildingThing InBuilding { get; protected set; }

        public NpcNeeds Needs { get; private set; }

        public NpcFun Fun { get; private set; }

        /// <summary>
        /// Example: Scale 1.15, Age 8, AdultAge 16 gives Lerp(0.5, 1, 0.5) = 0.75 and 1.15 × 0.75 =
        /// 0.8625, inside the 0.8 to 1.2 clamp, plus ScaleAddIM. Mathf.Lerp clamps its factor, so
        /// an adult uses plain Scale before the clamp.
        /// </summary>
        public float AgeScale
        {
            get
            {
                return Mathf.Clamp(Scale * Mathf.Lerp(0.5f, 1f, Age / Race.AdultAge), 0.8f, 1.2f) + ScaleAddIM;
            }
        }

        /// <summary>
        /// Requires a gong, a non-animal race and CanDoMagic (itself requiring a Wisdom race,
        /// ground presence and no work-broken flag), empty hands for carrying npcs, and neither
        /// puppet nor zombie body.
        /// </summary>
        public bool CanFly
        {
            get
            {
                return PropertyMgr.Practice.Gong != null && Race.RaceType != g_emNpcRaceType.Animal && CanDoMagic() && NpcInHand == null && !IsPuppet && !IsZombie;
            }
        }

        /// <summary>
        /// 恢复Hp
        /// </summary>
        public void RestHp()
        {
            // Sets Hp to the current MaxHp, so callers that change MaxHp, such as Change2Puppet,
            // must do so before calling this.
            Hp = MaxHp;
        }

        /// <summary>
        /// Uses the spine position of the drawn view so hit effects land on the body; an undrawn
        /// npc falls back to its logical position.
        /// </summary>
        public override Vector3 ViewHitPos
        {
            get
            {
                if (view != null)
                {
                    return view.SpinePos;
                }
                return Pos;
            }
        }
        #region 门派 堂口

        /// <summary>
        /// 新增堂主身份
        /// </summary>
        /// <param name="id"></param>
        public void AddTangMaster(int id)
        {
            // A tang already mastered is ignored, so titles are not added twice.
            if (TangMaster.Contains(id))
            {
                return;
            }
            // The start day is stamped only when no mastery is running, so holding several tangs
            // keeps the earliest start day for the debuff length in RemoveTangMaster.
            if(TangMasterData[0] == 0)
            {
                TangMasterData[0] = world.DayCount;
            }
            TangMaster.Add(id);

            // Titles are added with a null name, which skips AddTitle's duplicate check; GetTitle
            // builds their text from the tang's live name.
            AddTitle(null, id, g_emNpcTitleType.TangMaster);
            AddTitle(null, id, g_emNpcTitleType.Tang);
        }

        public void SetMaxTangPressure(int v)
        {
            // Keeps the running maximum; lower values never replace a higher one.
            if(v > TangMasterData[1])
            {
                TangMasterData[1] = v;
            }
        }
        public int GetSchoolID()
        {
            // The player's own non-visitor npcs report -1 whatever SchoolID holds.
            if(IsPlayerThing && !IsVistor)
            {
                return -1;
            }

            return SchoolID;
        }
        /// <summary>
        /// 移除堂主
        /// </summary>
        /// <param name="id"></param>
        public void RemoveTangMaster(int id)
        {
            // RemoveTitleByType removes every Tang title with this id, which includes a membership
            // title added by SetJoinedTang for the same tang.
            TangMaster.Remove(id);
            RemoveTitleByType(g_emNpcTitleType.TangMaster, id);
            RemoveTitleByType(g_emNpcTitleType.Tang, id);

            // The debuff only applies once the last mastery ends and some pressure was recorded.
            if (TangMaster.Count == 0 && TangMasterData[1] > 0)
            {
                // Mastery ended on its start day gets no debuff, and the recorded data is then
                // kept. Example: start day 10, end day 30, peak pressure 3 gives a stack of 3
                // lasting Clamp(20, 14, 84) = 20 days; ending on day 12 still gives 14 days.
                if(world.DayCount != TangMasterData[0])
                {
                    //Buff
                    var b = AddModifier("Modifier_Sys_TangZhuDebuff_Old", stack: TangMasterData[1]);
                    // AddModifier returns null for a dead npc, so the duration is set only when a
                    // modifier was created.
                    if (b != null)
                    {
                        b.Duration = Mathf.Clamp(world.DayCount - TangMasterData[0], 14, 84) * World.DaySecond;
                    }
                    TangMasterData[0] = 0;
                    TangMasterData[1] = 0;

                }

            }
        }

        /// <summary>
        /// 加入堂口
        /// </summary>
        public void SetJoinedTang(int id)
        {
            // The old tang's membership title is removed before switching, so at most one
            // membership title tracks TangJoined.
            if (TangJoined > 0)
            {
                RemoveTitleByType(g_emNpcTitleType.Tang, TangJoined);
            }

            TangJoined = id;
            // An id of 0 or below leaves the npc without a tang and without a membership title.
            if (TangJoined > 0)
            {
                AddTitle(null, TangJoined, g_emNpcTitleType.Tang);
            }
        }

        /// <summary>
        /// 修行心法后离开堂口
        /// </summary>
        public void LevelTang()
        {
			// Drops the membership title and tells SchoolMgr to remove the npc from the tang;
			// TangJoined itself is not changed in this method.
			if (TangJoined > 0)
			{
				RemoveTitleByType(g_emNpcTitleType.Tang, TangJoined);
				SchoolMgr.Instance.TangRemoveNpc(TangJoined, this);
			}
        }
        #endregion

        public bool CheckEnemyVaild(Npc npc)
        {
            // Checks run in order: a null target is accepted, the marked kill target is accepted
            // even in the same camp, any other same-camp npc is refused, and TargetMode filters
            // the rest. Example: TargetMode 0 refuses a disciple of another camp.
            if (npc == null)
            {
                return true;
            }
            if (KillNpc == npc.ID)
            {
                return true;
            }
            if (npc.Camp == Camp)
            {
                return false;
            }

            if (TargetMode == 0 && npc.IsDisciple)
            {
                return false;
            }
            else if (TargetMode == 1 && !npc.IsDisciple)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drawn position from the view when one exists, otherwise the logical position.
        /// </summary>
        public override Vector3 ViewPos
        {
            get
            {
                if (view != null)
                {
                    return view.Pos;
                }
                return Pos;
            }
        }

        /// <summary>
        /// 是否是游历NPC
        /// </summary>
        public bool IsVistor
        {
            get
            {
                // Set while the FLAG_ISVISTOR counter is above 0; BeRobBody lowers it by one.
                return HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR);
            }
        }

        #region portrait

        /// <summary>
        /// The view.
        /// </summary>
        public NpcView view { get; private set; }

        /// <summary>
        /// 锁移动
        /// </summary>
        public bool LockMove
        {
            // Also locked while the carried npc reports itself locked, which can chain through
            // several carried npcs.
            get
            {
                //被抓上手
                if (NpcInHand != null && NpcInHand.LockMove)
                {
                    return true;
                }

                return m_bLockMove;
            }

            set
            {
                m_bLockMove = value;
            }
        }
        #endregion
        #region 房间

        public AreaRoom MyRoom
        {
            get
            {
                // The room is known only through a valid bed; without a bed the npc has no room
                // and GetMyRoomSatisfiedValue gives 0.
                if (MyBed != null && MyBed.IsValid)
                {
                    return MyBed.AtRoom;
                }

                return null;
            }
        }
        #endregion
        public void AddAwardItem(ItemThing item)
        {
            // The list is created on demand because saves may leave it null.
            if (AwardItems == null)
            {
                AwardItems = new List<int>();
            }
            // The item is taken off the map and only its ID is kept; DropAllAwardItem looks it up
            // again through ThingMgr.
            item.PickUp();
            AwardItems.Add(item.ID);
        }

        public bool DropAllAwardItem()
        {
            // Returns false when there is nothing to drop; the list is cleared in both branches
            // below, so a second call also returns false.
            if (AwardItems == null || AwardItems.Count == 0)
            {
                return false;
            }
            // Drops happen only for an NPC on the ground. Otherwise the award items are
            // deleted, and false is returned.
            if (AtG)
            {
                foreach (int i in AwardItems)
                {
                    map.DropItem(ThingMgr.Instance.FindThingByID(i) as ItemThing, Key, true, true, true, true, 0f);
                }
                AwardItems.Clear();
                return true;
            }
            foreach (int i in AwardItems)
            {
                ThingMgr.Instance.RemoveThing(ThingMgr.Instance.FindThingByID(i));
            }
            AwardItems.Clear();
            return false;
        }


        /// <summary>
        /// 被攻击
        /// </summary>
        public void BeHit()
        {
            // Example: a hit at world second 100 plays the reaction, one at 103 is ignored and one
            // at 106 plays again; npcs with a broken neck never react.
            if(world.TolSecond - LastBeHit < 5f || HasSpecialFlag(g_emNpcSpecailFlag.BrokenNeck))
            {
                return;
            }

            // A short idle child job showing the hit animation; DontDrop keeps it from being
            // dropped, and the current job resumes as its parent.
            JobBase job = JobMgr.Instance.CreateJob("JobIdle", null, 0.2f, "Bat", TFMgr.Get("被击"));
            job.DontDrop = true;
            JobEngine.BeginChildJob(job);
            LastBeHit = world.TolSecond;
        }


        #region SpecialFlag

        /// <summary>
        /// 获得动态标记
        /// </summary>
        public int CheckSpecialFlag(int name)
        {
            // TryGetValue leaves the out value at 0 for a missing key, so an unknown flag reads as
            // 0 with no entry added.
            int out1;

            SpecialFlag.TryGetValue(name, out out1);

            return out1;
        }

        /// <summary>
        /// 动态标记是否存在
        /// </summary>
        public bool HasSpecialFlag(int name)
        {
            return CheckSpecialFlag(name) > 0;
        }

        /// <summary>
        /// 增加动态标记
        /// </summary>
        public void AddSpecialFlag(int name, int count = 1)
        {
            // The count may be negative and the entry is kept even at 0 or below, unlike
            // SubSpecialFlag, which removes it at exactly 0.
            if (!SpecialFlag.ContainsKey(name))
            {
                SpecialFlag[name] = count;
            }
            else
            {
                SpecialFlag[name] += count;
            }

            // WorkBroken drives the unrest thresholds: at 0 or below the new-style message 41 is
            // withdrawn, at 8 or more it is raised, and at 10 or more a player npc starts waiting
            // to defect. Example: going from 9 to 10 both re-raises the message and calls
            // GoingDefection.
            if(name == (int)g_emNpcSpecailFlag.WorkBroken)
            {
                if(SpecialFlag[name] <= 0 && !MessageMgr.UseOldMessage)
                {
                    MessageMgr.Instance.RemoveMessage(41, new List<Thing>() { this });
                }

                if (SpecialFlag[name] >= 8)
                {
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.AddMsg(33, this);
                    else
                    {
                        MessageMgr.Instance.AddMessage(41, new List<Thing>() { this });
                    }

                }
                if(IsPlayerThing && SpecialFlag[name] >= 10 && !HasSpecialFlag(g_emNpcSpecailFlag.WaitDefection))
                {
                    GoingDefection();
                }
            }
        }


        public void GoingDefection()
        {
            // Marks the wait with value 1; OnStep later rolls for the actual defection and sets
            // the flag to 2, so the wait never restarts while either value is present.
            if (!HasSpecialFlag(g_emNpcSpecailFlag.WaitDefection))
            {
                SetSpecialFlag(g_emNpcSpecailFlag.WaitDefection);
            }
        }

        /// <summary>
        /// 设置动态标记
        /// </summary>
        public void SetSpecialFlag(int name, int v = 1)
        {
            // Overwrites the value; setting 0 keeps the key with value 0, which reads the same as
            // absent.
            SpecialFlag[name] = v;
        }


        public void EnterFlying()
        {
            // Already flying or unable to fly leaves everything unchanged.
            if (IsFlying || !CanFly)
            {
                return;
            }
            PlayAnimation("FlyEnter" + World.RandomRange(1, 3));

            if (view != null)
            {
                view.EnterFly();
            }

            // The flying modifier and IsFlying are set together; LeaveFlying removes both.
            PropertyMgr.AddModifier("SysFlyingModifier", 1f, false, 1);
            IsFlying = true;

            // A running move toil is told to repath so its path reflects flying movement.
            if (JobEngine.CurJob != null && JobEngine.CurJob.GetCurToil() != null && JobEngine.CurJob.GetCurToil() as ToilGoto != null)
            {
                (JobEngine.CurJob.GetCurToil() as ToilGoto).FindPathFlag();
            }
        }

        /// <summary>
        /// 下落
        /// </summary>
        public void LeaveFlying()
        {
            // FLAG_FLYGAWALY keeps the npc airborne whatever the caller wants.
            if (!IsFlying || HasSpecialFlag(g_emNpcSpecailFlag.FLAG_FLYGAWALY))
            {
                return;
            }

            PlayAnimation("Run");

            if (view != null)
            {
                view.LeaveFly();
            }

            PropertyMgr.RemoveModifier("SysFlyingModifier");
            IsFlying = false;


            //越界飞出地图的寻路
            if (!map.CheckGridWalkAble(Key))
            {
                int key = map.GetWalkableAround(Key, 10);

                if (key > 0)
                {
                    SetPostion(key, false, isflagkey: true);
                }
            }
        }


        /// <summary>
        /// SubSpecialFlag the special flag.
        /// </summary>
        /// <param name="name">Name.</param>
        public void SubSpecialFlag(int name, int count = 1)
        {
            // A missing flag stays missing. The entry is removed only at exactly 0, so subtracting
            // more than the count stores a negative value, which reads as not set.
            if (!SpecialFlag.ContainsKey(name))
            {
                return;
            }

            SpecialFlag[name] -= count;

            if (SpecialFlag[name] == 0)
            {
                SpecialFlag.Remove(name);
            }
        }

        /// <summary>
        /// Removes the special flag.
        /// </summary>
        /// <param name="name">Flag.</param>
        public void RemoveSpecialFlag(int name)
        {
            // Removes the key outright whatever its count.
            SpecialFlag.Remove(name);
        }

        /// <summary>
        /// Sets the special flag.
        /// </summary>
        /// <param name="name">Flag.</param>
        public void AddSpecialFlag(g_emNpcSpecailFlag name, int count = 1)
        {
            // The enum overloads cast to int and share one dictionary, so either form reads and
            // writes the same counters.
            AddSpecialFlag((int)name, count);
        }

        /// <summary>
        /// Subs the specail flag.
        /// </summary>
        /// <param name="name">Name.</param>
        public void SubSpecialFlag(g_emNpcSpecailFlag name, int count = 1)
        {
            SubSpecialFlag((int)name, count);
        }

        /// <summary>
        /// Removes the special flag.
        /// </summary>
        /// <param name="name">Flag.</param>
        public void RemoveSpecialFlag(g_emNpcSpecailFlag name)
        {
            RemoveSpecialFlag((int)name);
        }

        /// <summary>
        /// Sets the special flag.
        /// </summary>
        /// <param name="name">Flag.</param>
        public void SetSpecialFlag(g_emNpcSpecailFlag name, int v = 1)
        {
            SetSpecialFlag((int)name, v);
        }

        /// <summary>
        /// Checks the special flag.
        /// </summary>
        /// <returns>The special flag.</returns>
        /// <param name="name">Name.</param>
        public int CheckSpecialFlag(g_emNpcSpecailFlag name)
        {
            return CheckSpecialFlag((int)name);
        }

        /// <summary>
        /// Ises the special flag.
        /// </summary>
        /// <returns><c>true</c>, if special flag was ased, <c>false</c> otherwise.</returns>
        /// <param name="name">Name.</param>
        public bool HasSpecialFlag(g_emNpcSpecailFlag name)
        {
            return CheckSpecialFlag(name) > 0;
        }

        #endregion
        /// <summary>
        /// 是否可以做事情
        /// </summary>
        public bool CanDoAction
        {
            get
            {
                // Excludes the Demon health state and magic casting, unlike CanDoAni; many checks
                // here, such as stuck detection and OnLostAct, hinge on this value.
                return IsValid && !Hide && AtG && HealthState == g_emNpcHealthState.Normal && !IsDeath && !HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING);
            }
        }
        

        /// <summary>
        /// 是否可以做表现
        /// </summary>
        public bool CanDoAni
        {
            get
            {
                // Allows Demon in addition to Normal, so a demon npc still animates while
                // CanDoAction is false.
                return IsValid && !Hide && AtG && (HealthState == g_emNpcHealthState.Normal || HealthState == g_emNpcHealthState.Demon) && !IsDeath;
            }
        }


        public bool CanDoMagic()
        {
            // Combines gong, ground presence, no work-broken flag, CanDoAction, a Wisdom race and
            // a FLAG_NOMAGIC count of 0.
            return PropertyMgr.Practice.Gong != null && AtG && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken) && CanDoAction && Race.RaceType == g_emNpcRaceType.Wisdom && CheckSpecialFlag(g_emNpcSpecailFlag.FLAG_NOMAGIC) == 0;
        }

        public g_emNpcSex Sex { get { return PropertyMgr.Sex; } }

        public float Age
        {
            get { return PropertyMgr.Age; }
        }

        public RaceDef Race { get { return PropertyMgr.racedef; } }
        /// <summary>
        /// Unlike Nick, this never returns an empty stored name; it falls back to the generated
        /// name.
        /// </summary>
        public string Name { get { return GetName(); } }


        public float HealthValue
        {
            get
            {
                // Reports 0 for any dead npc instead of asking the body data.
                if (IsDeath)
                {
                    return 0;
                }

                return PropertyMgr.BodyData.HealthValue;
            }
        }

        public override bool IsDeath
        {
            get
            {
                // Any of tomb, dead body or corpse counts, so lingering disciples (dead body, not
                // yet a corpse) are dead here.
                return InTomb || PropertyMgr.BodyData.Dead || IsCorpse;
            }
        }
        public override float MaxHp
        {
            get
            {
                // Corpses use a fixed 100, and before InitNpc creates PropertyMgr the base Thing
                // value applies.
                if (IsCorpse)
                {
                    return 100f;
                }
                if (PropertyMgr == null)
                {
                    return base.MaxHp;
                }
                return PropertyMgr.GetProperty("MaxHp");
            }
        }
        public override float MaxLing
        {
            get
            {
                // Decided by Rank, not IsDisciple, so a practising Worker still uses the def's
                // LingMax.
                if (Rank == g_emNpcRank.Disciple)
                {
                    return PropertyMgr.GetProperty("NpcLingMaxValue");
                }

                return def.LingMax;
            }
        }

        public float MaxAge
        {
            get { return PropertyMgr.GetProperty("MaxAge"); }
        }

        /// <summary>
        /// 转变等级
        /// </summary>
        /// <param name="rank"> target rank.</param>
        public void ChangeRank(g_emNpcRank rank, bool changerank = true, bool vistor = false, bool checksame = true)
        {
            // Re-applying the same rank is skipped unless checksame is false, in which case counts
            // and behaviours are redone.
            if (checksame && Rank == rank)
            {
                return;
            }
            // School counts below compare against the old Rank, which is why Rank is assigned only
            // after all branches.
            if (rank == g_emNpcRank.Disciple)
            {
                PropertyMgr.RemoveFeature("Sys_Worker");
                PropertyMgr.AddFeature("Sys_Disciple");
                PropertyMgr.RemoveModifier("NegativeTime");
                if (MessageMgr.UseOldMessage)
                {
                    MsgMgr.Instance.RemoveMsg(29, this);
                    MsgMgr.Instance.RemoveMsg(30, this);
                    MsgMgr.Instance.RemoveMsg(31, this);
                    MsgMgr.Instance.RemoveMsg(32, this);
                    MsgMgr.Instance.RemoveMsg(16, this);
                }
                else
                {
                    MessageMgr.Instance.RemoveMessage(26, new List<Thing>() { this });
                }
                // Practice need is raised to at least Physique × 50 and never lowered. Example:
                // Physique 2 gives 100; a need of 40 gets 60 added and a need of 120 is unchanged.
                float f = PropertyMgr.Physique * 50f;
                if (Needs != null)
                {
                    float oldp = Needs.GetNeedValue(g_emNeedType.Practice);
                    if (oldp < f)
                    {
                        Needs.AddNeedValue(g_emNeedType.Practice, f - oldp);
                    }
                }

                // Only the player's own non-visitor npcs without the work-broken flag are counted,
                // so broken workers are never in these tallies.
                if (IsPlayerThing && !IsVistor && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
                {
                    if (Rank == g_emNpcRank.Worker)
                    {
                        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, -1);
                    }
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDisciple);
                }
            }
            else if (rank == g_emNpcRank.Worker)
            {
                PropertyMgr.RemoveFeature("Sys_Disciple");
                PropertyMgr.AddFeature("Sys_Worker");
                if (IsPlayerThing && !IsVistor && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, 1);
                }
            }
            else
            {
                // Other ranks remove the old rank from the tallies; the vistor argument suppresses
                // this only here.
                if (IsPlayerThing && !IsVistor && !vistor)
                {
                    if (Rank == g_emNpcRank.Disciple)
                    {
                        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDisciple, -1);
                    }

                    if (Rank == g_emNpcRank.Worker)
                    {
                        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, -1);
                    }
                }
            }

            // Assigned after the counts so the branches above saw the previous rank.
            Rank = rank;

            // The behaviour list depends on Rank, so it is rebuilt right after the change.
            InitBehaviour();

            if (IsPlayerThing)
            {
                // Player npcs get the map's global modifiers re-applied and the idle-work check
                // rerun for the new rank.
                map.ApplyGlobleModifier(this);
                NpcMgr.Instance.CheckWorkFree();
            }

            ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
        }

        /// <summary>
        /// 加记忆
        /// </summary>
        public void AddMemery(string txt, int about = 0)
        {
            // Null or empty text is ignored.
            if (string.IsNullOrEmpty(txt))
            {
                return;
            }

            // The cap is 100: adding the 101st entry first drops the oldest.
            if (MemeriesList.Count == 100)
            {
                MemeriesList.RemoveAt(0);
            }

            // Example: DayCount 4 and DayHour 13.5 give hour 13 and minute (0.5 × 60) = 30, shown
            // as day 5 at 13:30 through the localized template; the day is shown one-based.
            int day = Mathf.FloorToInt(world.DayHour);

            string ss = string.Format(TFMgr.Get("{0}天 {1:D2}:{2:D2}"), world.DayCount + 1, day, (int)((world.DayHour - day) * 60));

            MemeriesList.Add(new NpcMemery
            {
                Txt = txt,
                About = about,
                TimeDesc = ss
            });
        }

        public NpcMemery GetRandomMemery()
        {
            // Returns null when there are no memories; otherwise an index drawn from 0 to Count.
            if (MemeriesList.Count == 0)
            {
                return null;
            }

            return MemeriesList[World.RandomRange(0, MemeriesList.Count)];
        }

        /// <summary>
        /// 设置床
        /// </summary>
        /// <param name="bed">Bed.</param>
        public void SetBed(BuildingThing bed)
        {
            // Reassigning the same bed does nothing; passing null releases the current bed.
            if (MyBed == bed)
            {
                return;
            }

            // Ownership is dropped from both the old bed and its room, and an npc sitting inside
            // the old bed has its job interrupted.
            if (MyBed != null)
            {
                if (MyBed.AtRoom != null)
                {
                    MyBed.AtRoom.RemoveOwner(this);
                }
                MyBed.RemoveOwner(this);

                if (InBuilding == MyBed)
                {
                    JobEngine.InterruptJob("ChangeBed");
                }
            }

            MyBed = bed;
            // The bed and its room both record the new owner, mirroring the release above.
            if (MyBed != null)
            {
                MyBed.AddOwner(this);
                if (MyBed.AtRoom != null)
                {
                    MyBed.AtRoom.AddOwner(this);
                }

                // In the tutorial world, task 2 is finished once every active player npc has a
                // bed, checked on every assignment.
                if (world.NewBee)
                {
                    List<Npc> ls = world.map.Things.GetPlayerActiveNpcs();

                    bool ok = true;

                    foreach (var v in ls)
                    {
                        if (v.MyBed == null)
                        {
                            ok = false;
                            break;
                        }
                    }

                    if (ok)
                    {
                        TeachMgr.Instance.FinishTask(2);
                    }
                }
            }
        }

        /// <summary>
        /// 设置修炼地点
        /// </summary>
        public void SetPracticePlace(BuildingThing bed)
        {
            // Same pattern as SetBed without rooms: the old place loses this owner, the new one
            // gains it, and null just releases.
            if (MyPractice == bed)
            {
                return;
            }

            if (MyPractice != null)
            {
                MyPractice.RemoveOwner(this);
            }

            MyPractice = bed;

            if (MyPractice != null)
            {
                MyPractice.AddOwner(this);
            }
        }


        /// <summary>
        /// 获取存储数据
        /// </summary>
        /// <param name="rs">Rs.</param>
        protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Thing rs)
        {
            // Fills the SL_Npc record with state the JSON members do not hold: references to other
            // things by ID, facing angle and manager data. OnAfterLoad must read these under the
            // same tomb and corpse conditions.
            rs.Npc = new ObnoVo.SaveLoad.SL_Npc();

            if (view != null)
                rs.Npc.Ang = view.targetdir;

            if (InBuilding != null)
                rs.Npc.InBuilding = InBuilding.ID;
            // Npcs in a tomb save no equipment, and corpses save no hand, carried npc, bed,
            // practice place, needs or fun.
            if (!InTomb)
                Equip.GetSaveData(rs.Npc);
            if (!IsCorpse)
            {
                if (ItemInHand != null)
                    rs.Npc.ItemInHand = ItemInHand.ID;
                if (NpcInHand != null)
                    rs.Npc.NpcInHand = NpcInHand.ID;
                if (MyBed != null)
                    rs.Npc.Bed = MyBed.ID;
                if (MyPractice != null)
                    rs.Npc.Practice = MyPractice.ID;
                if (!InTomb && Needs != null)
                    Needs.GetSaveData(rs.Npc);
                if (!InTomb && Fun != null)
                    Fun.GetSaveData(rs.Npc);
            }
        }

        protected override void OnLoadSaveData(ObnoVo.SaveLoad.SL_Thing rs)
        {
           
        }

        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Thing data)
        {
            #region fix
            // A save without these members leaves them null; they are recreated empty so later
            // indexing and Contains calls work.
            if(this.TangMaster == null)
            {
                this.TangMaster = new List<int>();
            }
            if(this.TangMasterData == null)
            {
                this.TangMasterData = new int[2];
            }
            if(this.MasterData == null)
            {
                this.MasterData = new int[2];
            }
            #endregion
            // InitNpc runs in its loading path here, keeping the deserialized PropertyMgr and
            // JobEngine and rebinding them to the race def named in the save.
            RaceDef def = NpcMgr.Instance.GetRaceDef(RaceDefName);

            InitNpc(def);

            if (!IsCorpse)
            {
                // References saved as IDs are resolved through ThingMgr; an ID of 0 means nothing
                // was saved. PickItem and PickNpc restore the event subscription and carry flags
                // as well as the reference.
                if (data.Npc.ItemInHand > 0)
                {
                    PickItem(ThingMgr.Instance.FindThingByID(data.Npc.ItemInHand) as ItemThing);
                }
                if (data.Npc.NpcInHand > 0)
                {
                    PickNpc(ThingMgr.Instance.FindThingByID(data.Npc.NpcInHand) as Npc);
                }

                if (data.Npc.Bed > 0)
                {
                    MyBed = (ThingMgr.Instance.FindThingByID(data.Npc.Bed) as BuildingThing);
                }

                if (data.Npc.Practice > 0)
                {
                    MyPractice = (ThingMgr.Instance.FindThingByID(data.Npc.Practice) as BuildingThing);
                }
                if (!InTomb)
                    Needs.AfterLoad(data.Npc);

                if (!InTomb)
                    Fun.AfterLoad(data.Npc);

                // Saves with a LoadVersion above 0 and at most 0.9481 get TargetMode derived from
                // discipleship: 1 for disciples, 0 otherwise.
                if (GameWatch.Instance.LoadVersion > 0 && GameWatch.Instance.LoadVersion <= 0.9481f)
                {
                    TargetMode = IsDisciple ? 1 : 0;
                }

            }
            if (data.Npc.InBuilding > 0)
            {
                InBuilding = ThingMgr.Instance.FindThingByID(data.Npc.InBuilding) as BuildingThing;
            }
            if (!InTomb)
                Equip.AfterLoad(data.Npc);

            // Only npcs on the ground are drawn; the fly pose and facing are restored on the new
            // view, and a dead npc is posed with Die without the CanDoAni check, which would
            // refuse it.
            if (AtG)
            {
                Draw();
                if (IsFlying)
                {
                    view.EnterFly();
                }
                view.Face2Pos(data.Npc.Ang);
                if (IsDeath)
                {
                    PlayAnimation("Die", false);
                }
            }

            // For saves with a LoadVersion at most 0.9486, an npc flagged as exploring that
            // PlacesMgr does not list is brought back onto the map; otherwise a listed explorer is
            // hidden again through EnterMapExplore.
            if (HasSpecialFlag(g_emNpcSpecailFlag.MapExploring))
            {
                if (GameWatch.Instance.LoadVersion > 0 && GameWatch.Instance.LoadVersion <= 0.9486f)
                {
                    //修复 不在探索的创建历史探索NPC
                    if (!PlacesMgr.Instance.CheckNpcExplore(this))
                    {

                        Hide = false;
                        RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE);

                        SetPostion(Key, true);

                        if (view != null)
                        {
                            view.fogunit.enabled = false;
                        }
                    }
                    else if (PlacesMgr.Instance.CheckNpcExplore(this))
                    {
                        EnterMapExplore();
                    }
                }
                else
                {
                    if (PlacesMgr.Instance.CheckNpcExplore(this))
                    {
                        EnterMapExplore();
                    }
                }
            }

            // A healthy npc should carry no old-style status messages, so any loaded ones are
            // removed.
            if (HealthState == g_emNpcHealthState.Normal)
            {
                MsgMgr.Instance.RemoveMsgByType(g_emMsgKind.Zhuangtai, this);
            }
        }


        #region Equip

        /// <summary>
        /// 寻找工具栏
        /// </summary>
        /// <returns>The tool equip cell.</returns>
        /// <param name="item">Item.</param>
        private g_emEquipType GetToolEquipCell(ItemThing item)
        {
            // Scans Tool1 to Tool4. A slot holding a Tool-labelled item of the same def is
            // returned at once so the new one swaps with it; otherwise the first empty slot wins,
            // and None means all four are taken by other items. Example: Tool1 other, Tool2 empty,
            // Tool3 same def returns Tool3.
            g_emEquipType kind = g_emEquipType.None;
            for (g_emEquipType i = g_emEquipType.Tool1; i < g_emEquipType.Tool4 + 1; i++)
            {
                var v = Equip.GetEquip(i);
                //同类互换
                if (v != null && v.def == item.def && item.def.Item.Lable == g_emItemLable.Tool)
                {
                    return i;
                }
                else if (kind == g_emEquipType.None && v == null)
                {
                    kind = i;
                }
            }

            return kind;
        }

        private g_emEquipType GetFuEquipCell(ItemThing item)
        {
            // Returns the first empty slot from Fu1 to Fu3, or None when all three are filled.
            g_emEquipType kind = g_emEquipType.None;
            for (g_emEquipType i = g_emEquipType.Fu1; i < g_emEquipType.Fu3 + 1; i++)
            {
                var v = Equip.GetEquip(i);
                if (v == null)
                {
                    return i;
                }
            }

            return kind;
        }

        /// <summary>
        /// 寻找空闲装备栏
        /// </summary>
        public g_emEquipType CheckEquipCell(ItemThing item)
        {
            // None means no slot; EquipItem then reports failure.
            if (item == null || Equip == null)
            {
                return g_emEquipType.None;
            }

            g_emEquipType cell = g_emEquipType.None;

            if (cell == g_emEquipType.None)
            {
                // Fixed-slot labels map to one slot each; Esoterica and every unlisted label share
                // the tool slots, and spells use the Fu slots.
                switch (item.def.Item.Lable)
                {
                    case g_emItemLable.Weapon:
                        cell = g_emEquipType.Weapon;
                        break;
                    case g_emItemLable.Clothes:
                        cell = g_emEquipType.Clothes;
                        break;
                    case g_emItemLable.FightFabao:
                        cell = g_emEquipType.AtkFabao;
                        break;
                    case g_emItemLable.Hat:
                        cell = g_emEquipType.Hat;
                        break;
                    case g_emItemLable.Trousers:
                        cell = g_emEquipType.Trousers;
                        break;
                    case g_emItemLable.Esoterica:
                        cell = GetToolEquipCell(item);
                        break;
                    case g_emItemLable.Spell:
                        cell = GetFuEquipCell(item);
                        break;
                    default:
                        cell = GetToolEquipCell(item);
                        break;
                }
            }

            return cell;
        }

        public g_emNpcSex GetLogicSex()
        {
            // The opposite-sex flags swap the animation sex: a female with the F flag and a male
            // without the M flag animate as male. Any sex other than Female goes through the male
            // branch.
            int p = 0;
            if (Sex == g_emNpcSex.Female)
            {
                p = HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_F) ? 0 : 1;
            }
            else
            {
                p = HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M) ? 1 : 0;
            }

            return p == 1 ? g_emNpcSex.Female : g_emNpcSex.Male;
        }

        /// <summary>
        /// 装备指定类型
        /// </summary>
        public bool EquipItem(ItemThing item, g_emEquipType type = g_emEquipType.None)
        {
            if (item == null || Equip == null)
            {
                return false;
            }

            //不在背包，下放到背包
            if (!Bag.ItemInBag(item))
            {
                Bag.AddItem(item);
            }

            // None asks CheckEquipCell to pick the slot.
            if (type == g_emEquipType.None)
            {
                type = CheckEquipCell(item);
            }

            if (type == g_emEquipType.None)
            {
                return false;
            }
            Equip.EquipItem(item, type);

            return true;
        }

        public ItemThing GetEquip(g_emEquipType type)
        {
            if (Equip == null)
            {
                return null;
            }
            return Equip.GetEquip(type);
        }
        #endregion


        public NpcTitle GetCurTitle()
        {
            // 0 means no title is shown.
            if (CurTitlte == 0)
            {
                return null;
            }

            var v = Titles.Find((t) => { return t.Id == CurTitlte; });

            // A stale id, such as one whose title was removed, is reset to 0 so the next call
            // returns null without searching.
            if (v == null)
            {
                CurTitlte = 0;
            }
            return v;
        }

        public void SetTitle(int id)
        {
            // The id is not checked against Titles; GetCurTitle clears it later if it matches
            // nothing.
            CurTitlte = id;

			ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
		}
        /// <summary>
        /// 添加称号
        /// </summary>
        public int AddTitle(string name, int p = 0, g_emNpcTitleType tp = g_emNpcTitleType.Normal, int l = 4, string desc = null, bool removetype = false)
        {
            // With removetype, every title of that type goes first, so the new one replaces them.
            if (removetype)
            {
                RemoveTitleByType(tp);
            }
            // A named title already present with the same type is not added and 0 is returned;
            // nameless titles skip this check.
            if (!string.IsNullOrEmpty(name) && Titles.Find((t) => { return t.title == name && t.type == tp; }) != null)
            {
                return 0;
            }
            // Ids are pre-incremented, so the first title gets 1 and the return value equals the
            // new id.
            Titles.Add(new NpcTitle
            {
                title = name,
                type = tp,
                Id = ++TitleMID,
                param = p,
                level = l,
                desc = desc,
            });

            // The first title added while none is shown becomes the shown title.
            if (CurTitlte == 0)
            {
                SetTitle(TitleMID);
            }

            return TitleMID;

        }



        /// <summary>
        /// 移除全部 指定的类型 + 参数
        /// </summary>
        public void RemoveTitleByType(g_emNpcTitleType type, int? param = null)
        {
            // Without param every title of the type is removed; with param only those whose param
            // matches. The shown id is not cleared here; GetCurTitle handles the stale case.
            Titles.RemoveAll((t) =>
            {
                return t.type == type && (!param.HasValue || (t.param == param.Value && param.HasValue));
            });
        }

        /// <summary>
        /// 移除称号
        /// </summary>
        public void RemoveTitleByName(string name)
        {
            // Removes every title with that text whatever its type; null or empty text does
            // nothing.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            Titles.RemoveAll((t) =>
            {
                return t.title == name;
            });
        }

        /// <summary>
        /// 移除称号 参数控件
        /// </summary>
        public void RemoveTitleByID(int id)
        {
            // Ids are unique, so at most one title is removed.
            Titles.RemoveAll((t) =>
            {
                return t.Id == id;
            });
        }

        /// <summary>
        /// 初始化NPC
        /// </summary>
        public void InitNpc(RaceDef racedef, bool oncreate = false, bool justfight = false, bool random = false, g_emNpcSex sex = g_emNpcSex.None)
        {
            // Titles must exist before InitNpcReal, which may add a random title.
            if(Titles == null)
            {
                Titles = new List<NpcTitle>();
            }

            RaceDefName = racedef.Name;
            HealthState = g_emNpcHealthState.Normal;

            m_cFeeling = new NpcFeeling(this);
            // WorldMgr.Instance.IsLoading picks the path: a new npc gets new property, job and bag
            // managers, while a loaded one keeps its deserialized managers and only rebinds
            // PropertyMgr.
            if (!WorldMgr.Instance.IsLoading)
            {
                PropertyMgr = new NpcPropertyMgr(this, racedef);
                JobEngine = new JobNpcEngine(this);
                Bag = new ThingsBag(this);
            }
            else
            {
                PropertyMgr.AfterLoad(this, racedef);
            }
            // Equipment data is rebuilt on both paths; a loaded npc refills it from the save in
            // OnAfterLoad.
            Equip = new NpcEquipData();
            Equip.Init(this);

            // Zombies use a warning range of 8 instead of the race value; a loaded npc keeps its
            // FightBody and camp and is only re-initialised.
            if (!WorldMgr.Instance.IsLoading)
            {
                FightBody = new ObnoVo.Fight.FightBody();
                FightBody.Init(this, ObnoVo.Fight.g_emFightBodyType.Npc);

                FightBody.SetCamp(Camp, false);
                FightBody.SetWarningRange(IsZombie ? 8 : racedef.WarningRange);
            }
            else
            {
                if (FightBody != null)
                {
                    FightBody.Init(this, ObnoVo.Fight.g_emFightBodyType.Npc);
                    FightBody.SetWarningRange(IsZombie ? 8 : racedef.WarningRange);
                }
            }

            // justfight skips the fun setup.
            if (!justfight)
            {
                InitFun();
            }

            // With oncreate the needs, behaviours and full Hp of InitNpcReal are skipped, so the
            // creator must call InitNpcReal itself later.
            if (!oncreate)
            {
                InitNpcReal();
            }

            // Races whose HasGenders is 0 or below are always generated male.
            if (random)
                PropertyMgr.RandomAgeSexAndName(Race.HasGenders <= 0 ? g_emNpcSex.Male : sex);

            // The race's bound modifier is added only on creation; a loaded npc already has it in
            // its saved modifiers.
            if (WorldMgr.Instance.IsLoading)
            {
                JobEngine.AfterLoad();
            }
            else
            {
                if (!string.IsNullOrEmpty(def.BindModifier))
                {
                    AddModifier(def.BindModifier);
                }
            }
        }

        /// <summary>
        /// 开始攻击
        /// </summary>
        public void FightWith(Thing from, bool kill = false)
        {
            // Nothing happens without a FightBody or while downed, in a coma or dying; Demon still
            // fights.
            if (FightBody == null)
            {
                return;
            }

            if (HealthState != g_emNpcHealthState.Normal && HealthState != g_emNpcHealthState.Demon)
            {
                return;
            }
            // The kill mark is set only when a kill is requested against an npc that cannot act;
            // any other call clears it.
            if (from!= null && from.ThingType == g_emThingType.Npc && !(from as Npc).CanDoAction && kill)
            {
                KillNpc = from.ID;
            }
            else
            {
                KillNpc = 0;
            }

            FightBody.SetTarget(from);
            // A new fight job starts only if not already fighting and not running away; attackers
            // get an attack time of at least 30.
            if (!FightBody.IsFighting && FightBody.RunAway <= 0)
            {
                if (FightBody.IsAttacker)
                {
                    FightBody.AttackTime = Mathf.Max(30, FightBody.AttackTime);
                }
                JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFight"));
            }
        }

        /// <summary>
        /// 使用技能
        /// </summary>
        public void CastSkill(string skill, Thing who = null, int key = 0)
        {
            // Assumes a FightBody exists, unlike FightWith; a fight job is started if none is
            // running.
            FightBody.CastSkill(skill, who, key);


            if(!FightBody.IsFighting)
            {
                JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobFight"));
            }
        }

        /// <summary>
        /// 受伤
        /// </summary>
        /// <param name="v">V.</param>
        public override bool ReduceDamage(float v, Npc from = null, g_emElementKind element = g_emElementKind.None, g_emDamageSource source = g_emDamageSource.None, Vector3? hitpos = default(Vector3?))
        {
            // A disciple who targets and damages an ordinary non-disciple person takes a 0.02
            // practice penalty; puppets and zombies as victims are exempt.
            if (!IsPuppet && !IsZombie && from != null && from.IsDisciple && !IsDisciple && from.FightBody.Target == this)
            {
                from.PropertyMgr.Practice.AddPenalty(0.02f);
            }
            bool naibei = true;
            float left = v;
            #region 灵罩

            // The ling shield works only while LingV is above 1. Resistance lowers the damage, and
            // the conversion rate sets how much damage one point of ling absorbs.
            if (LingV > 1)
            {
                float mul = 1f;
                //判断抗性
                switch (element)
                {
                    case g_emElementKind.Jin:
                        mul -= GetProperty("NpcFight_ShieldResistanceToJin");
                        break;
                    case g_emElementKind.Mu:
                        mul -= GetProperty("NpcFight_ShieldResistanceToMu");
                        break;
                    case g_emElementKind.Shui:
                        mul -= GetProperty("NpcFight_ShieldResistanceToShui");
                        break;
                    case g_emElementKind.Huo:
                        mul -= GetProperty("NpcFight_ShieldResistanceToHuo");
                        break;
                    case g_emElementKind.Tu:
                        mul -= GetProperty("NpcFight_ShieldResistanceToTu");
                        break;

                    default:
                        break;
                }
                // Example: v 100 with Huo resistance 0.2 gives 80; at rate 2 that needs 40 ling.
                // With LingV 50 the shield takes 40 and the hit is fully absorbed; with LingV 30
                // all ling is spent and left = 100 − 30 × 2 = 40.
                float demage = (v * mul);
                float rate = GetProperty("NpcFight_ShieldConversionRate") * (1f + GetProperty("NpcFight_ShieldConversionRateAddP")) + GetProperty("NpcFight_ShieldConversionEquipAdd");//需要灵气转换

                demage /= rate;

                if (demage < LingV)
                {
                    AddLing(-demage);
                    left = 0;
                    naibei = false;
                }
                else
                {
                    // The overflow subtracts the raw absorbed amount from v, without the
                    // resistance factor.
                    left -= (LingV * rate);
                    AddLing(-LingV);
                }
            }
            #endregion
            // Only puppets take the remainder here, as Hp loss through AddPuppetHP; for other npcs
            // the return value tells the caller whether the shield failed to absorb the hit.
            if (left > 0 && IsPuppet)
            {
                AddPuppetHP(-left);
            }

            FightBody.OnBeReduceDamage(from);
            // Player npcs hit by another player npc lose favour toward the attacker, and every hit
            // from an npc source raises an attack message.
            if (IsPlayerThing && from != null)
            {
                if (from.IsPlayerThing)
                {
                    AddFavour(from, "BeAttack");
                }
                if (MessageMgr.UseOldMessage)
                    MsgMgr.Instance.AddMsg(35, this);
                else
                {
                    MessageMgr.Instance.AddMessage(7, new List<Thing>() { this });
                }
            }

            // A positive v triggers the hit reaction and the hit event; zero or negative v only
            // raises the will-be-hit event.
            if (v > 0)
            {
                BeHit();
                EventMgr.Instance.EventTrigger(g_emEvent.FightBodyBeHit, this, naibei, hitpos, from);
            }
            else
            {
                EventMgr.Instance.EventTrigger(g_emEvent.WillFightBodyBeHit, this, naibei, hitpos, from);
            }
            return naibei;
        }

        public void AddPuppetHP(float v)
        {
            // Build mode leaves puppet Hp unchanged.
            if (world.GameMode == g_emGameMode.Build)
            {
                return;
            }
            Hp += v;

            NpcBodyData.NpcDamage damage = null;
            // The core damage entry is created once with severity 0 and its ID kept; later calls
            // look it up by ID.
            if (PuppetCoreDamage == 0)
            {
                damage = AddDamage("TheWholeBody", "Puppet_Abrasion", 0f);
                PuppetCoreDamage = damage.ID;
            }
            else
            {
                damage = PropertyMgr.BodyData.GetDamage(PuppetCoreDamage);
            }

            // Severity tracks missing Hp: Hp 1500 of MaxHp 2000 gives 0.25. If the entry can no
            // longer be found the puppet is killed.
            if (damage != null)
            {
                PropertyMgr.BodyData.UpdateDamageP(damage, 1f - (Hp / MaxHp));
            }
            else
            {
                PropertyMgr.BodyData.Kill(TFMgr.Get("丢失核心"));
                GException.G_Assert(false, "Puppet Core Missiong!");
            }

            // A puppet reduced to 0 Hp or below is killed through its body data.
            if (Hp <= 0)
            {
                PropertyMgr.BodyData.Kill(TFMgr.Get("丢失核心"));
            }

            ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, this);
        }


        #region FSM
        /// <summary>
        /// Adds the state of the health.
        /// </summary>
        /// <param name="state">State.</param>
        public void AddHealthState(g_emNpcHealthState state)
        {
            // A state already present is ignored, so messages and interruptions happen once per
            // entry.
            if ((HealthState & state) > 0)
            {
                return;
            }

            // CanDoAction is sampled before and after the change so OnLostAct runs only on the
            // transition from able to unable.
            bool ok = CanDoAction;
            HealthState |= state;
            // Demon does not interrupt the job, and neither does any state while the npc is being
            // carried to bed by JobMoveToBed.
            if (JobEngine.CurJob != null && state != g_emNpcHealthState.Demon && JobEngine.CurJob.jobdef != JobMgr.Instance.GetDef("JobMoveToBed"))
            {
                JobEngine.InterruptJob("Health:" + state, true);
                if (IsPlayerThing)
                {
                    switch (state)
                    {
                        case g_emNpcHealthState.Downed:
                            if (MessageMgr.UseOldMessage)
                                MsgMgr.Instance.AddMsg(9, this);
                            else
                            {
                                MessageMgr.Instance.AddMessage(23, new List<Thing>() { this }, null, 0);
                            }
                            break;
                        case g_emNpcHealthState.Coma:
                            if (MessageMgr.UseOldMessage)
                                MsgMgr.Instance.AddMsg(10, this);
                            else
                            {
                                MessageMgr.Instance.AddMessage(23, new List<Thing>() { this }, null, 1);
                            }
                            break;
                        case g_emNpcHealthState.Dying:
                            if (MessageMgr.UseOldMessage)
                                MsgMgr.Instance.AddMsg(11, this);
                            else
                            {
                                MessageMgr.Instance.AddMessage(23, new List<Thing>() { this }, null, 2);
                            }
                            break;
                    }
                }
            }

            bool btok = CanDoAction;


            // Only a change from able to unable triggers the loss handling.
            if (btok != ok && !btok)
            {
                OnLostAct();
                if (IsPlayerThing)
                {
                    NpcMgr.Instance.CheckWorkFree();
                }
            }
        }

        //性命垂危，失去动力
        private void OnLostAct()
        {
            //卸载武器
            if (Equip != null)
            {
                // Losing the ability to act unequips the weapon and brings the npc down from
                // flight.
                Equip.UnEquipItem(g_emEquipType.Weapon);
            }
            //飞回来
            LeaveFlying();
            // Down plays unless the npc is in Demon state with none of Downed, Coma or Dying.
            if (!CheckHealthState(g_emNpcHealthState.Demon) || CheckHealthState(g_emNpcHealthState.Downed) || CheckHealthState(g_emNpcHealthState.Coma) || CheckHealthState(g_emNpcHealthState.Dying))
            {
                PlayAnimation("Down");
            }

            // Losing an npc mid-fight changes the base score: a player disciple multiplies it by 1
            // − 0.2 / DiscipleCount (0.95 with 4 disciples); an enemy attacker multiplies it by
            // 1.01.
            if (FightBody.IsFighting)
            {
                if (IsPlayerThing)
                {
                    if (Rank == g_emNpcRank.Disciple)
                    {
                        SchoolMgr.Instance.ChangeBaseScoreP(1f - 0.2f / SchoolMgr.Instance.DiscipleCount);
                    }
                }
                else
                {
                    if (FightBody.IsAttacker)
                    {
                        SchoolMgr.Instance.ChangeBaseScoreP(1.01f);
                    }
                }
            }

        }


        /// <summary>
        /// Removes the state of the health.
        /// </summary>
        /// <param name="state">State.</param>
        public void RemoveHealthState(g_emNpcHealthState state)
        {
            // The bit is known to be set, so XOR only clears it.
            if ((HealthState & state) > 0)
            {
                HealthState ^= state;

                // Back to Normal or Demon the npc can work again, so idle work is rechecked and
                // status messages are cleared.
                if (HealthState == g_emNpcHealthState.Normal || HealthState == g_emNpcHealthState.Demon)
                {
                    if (IsPlayerThing)
                    {
                        NpcMgr.Instance.CheckWorkFree();
                    }
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.RemoveMsgByType(g_emMsgKind.Zhuangtai, this);
                    else
                    {
                        MessageMgr.Instance.RemoveMessage(23, null);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the state of the health.
        /// </summary>
        /// <returns><c>true</c>, if health state was checked, <c>false</c> otherwise.</returns>
        /// <param name="state">State.</param>
        public bool CheckHealthState(g_emNpcHealthState state)
        {
            // True when any bit of state is set, so a combined mask matches on any member.
            return (HealthState & state) > 0;
        }

        #endregion

        protected override void OnPutToGround()
        {
            // Each placement records the grid as the return point for respawn and hibernation.
            BornGrid = Key;
            //创建游戏请勿初始化
            if (!WorldMgr.Instance.IsLoading)
            {
                if (!string.IsNullOrEmpty(Race.NormalAttack))
                {
                    ItemThing w = ThingMgr.Instance.GetNormalWeapon(Race.NormalAttack);
                    Equip.SetNormalAttackWeapon(w);
                }

                PropertyMgr.OnPutDown();
            }

            // Corpses do not rejoin combat.
            if (FightBody != null && !IsCorpse)
            {
                FightBody.OnPutDown();
            }

            ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.NpcPutDown, this);
        }


        /// <summary>
        /// Gets the property.
        /// </summary>
        public float GetProperty(string name)
        {
            return PropertyMgr.GetProperty(name);
        }

        public void InitNpcReal()
        {
            // Behaviours and needs are built on every call; full Hp and the chance of a random
            // title apply only to newly created npcs.
            InitBehaviour();
            InitNeeds();

            if (!WorldMgr.Instance.IsLoading)
            {
                Hp = MaxHp;

                // Non-player disciples roll for a random title with a chance taken from
                // NpcLevel2TitleRate at their gong state level.
                if (!IsPlayerThing && IsDisciple && World.RandomRate(GameDefine.NpcLevel2TitleRate[(int)PropertyMgr.Practice.GongStateLevel]))
                {
                    AddTitle(NpcMgr.Instance.RandomTitle(this), 0, g_emNpcTitleType.Normal, 4);
                }

            }
            if (view != null)
            {
                view.UpdateData();
            }
        }

        /// <summary>
        /// Gets the amount of can carry.
        /// </summary>
        /// <returns>The can carry count.</returns>
        /// <param name="def">Def.</param>
        public int GetCarryCount(ThingDef def)
        {
            // The same capacity of 500 is returned for any def.
            return 500;
        }


        /// <summary>
        /// 拎起另一个NPC
        /// </summary>
        /// <param name="who">Who.</param>
        public void PickNpc(Npc him)
        {
            // A null target is ignored, and anything already carried is put down first.
            if (him == null)
            {
                return;
            }

            if (NpcInHand != null)
            {
                PutDownNpc();
            }

            NpcInHand = him;
            // CarryKind 2 marks carrying a person, and the carried npc stores the carrier's ID in
            // FLAG_BEPICK; PutDownNpc resets both to 0.
            SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 2);
            him.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_BEPICK, ID);

            if (view != null)
            {
                view.OnPickUpNpc(him, false);
            }
        }

        /// <summary>
        /// 放下手里的人
        /// </summary>
        public void PutDownNpc()
        {
            if (NpcInHand == null)
            {
                return;
            }

            // Expects a view to exist while carrying.
            NpcInHand.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_BEPICK, 0);

            view.OnPickUpNpc(NpcInHand, true);

            NpcInHand = null;

            SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, 0);
        }


        /// <summary>
        /// 获取工作效率
        /// </summary>
        /// <returns>The work efficiency.</returns>
        public float GetWorkEfficiency(JobBase job)
        {
            // Quick-work mode returns a fixed 200. Otherwise the base 4 is scaled by the current
            // driver's bonus, so WorkAddp 0.25 gives 5.
            if (GameMain.Instance.QuickWork)
                return 200f;
            else
                return 4f * (1f + GameEventMgr.Instance.GetCurDriver().WorkAddp);
        }

        /// <summary>
        /// Jumps the in building.
        /// </summary>
        /// <param name="b">The blue component.</param>
        /// <param name="index">Index.</param>
        /// <param name="setpos">If set to <c>true</c> setpos.</param>
        public void JumpInBuilding(BuildingThing b, int index, bool setpos = true)
        {
            // The workspace index is kept so JumpOutFromBuilding can release the same slot and
            // OnDraw can restore the position.
            InBuilding = b;
            m_nWorkSpaceIndex = index;
            b.NpcJumpIn(this, m_nWorkSpaceIndex);
            // Placing the npc requires a view, since the view's position and facing are set
            // directly.
            if (setpos)
            {
                SetPostion(index, false, isflagkey: true);

                Pos = b.GetWorkSpacePos(index);
                view.SetPostion(Pos);
                view.Face2Pos(b.GetWorkSpaceAng(index));
            }
        }

        /// <summary>
        /// 从建筑里跳出
        /// </summary>
        public void JumpOutFromBuilding(bool movepos = false)
        {
            if (InBuilding == null)
            {
                return;
            }

			// The building releases the slot before the index is cleared.
			InBuilding.NpcJumpOut(this, m_nWorkSpaceIndex);
			m_nWorkSpaceIndex = -1;
            InBuilding = null;

            // With movepos, an npc left on an unwalkable grid is moved to a walkable one within 5
            // grids, if one is found.
            if (movepos)
            {
                if (!map.CheckGridWalkAble(Key))
                {
                    int key = WorldMgr.Instance.curWorld.map.GetWalkableAround(Key, 5, true);
                    if (key > 0)
                    {
                        SetPostion(key, false, isflagkey: true);
                    }
                }
            }
        }


        /// <summary>
        /// 获取移动速度
        /// </summary>
        public float GetSpeed()
        {
            // A locked npc has speed 0 whatever its properties.
            if (LockMove)
            {
                return 0;
            }
            float s = Mathf.Max(0f, PropertyMgr.GetProperty("MoveSpeed"));
            // Flying speed ignores MoveSpeed: 3 plus 5 times the meridian body value.
            if (IsFlying)
            {
                s = 3f+ 5 * PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Meridian);
            }
            else
            {
                // Ground speed drops 1.3% per walk-cost point, never below half. Example: cost 20
                // gives × 0.74; cost 50 would give 0.35 and is held at 0.5. The 16 added by a
                // standing npc slows others by about 21%.
                int cost = map.GetNodeWalkCost(Key);
                s *= Mathf.Max(1 - (cost * 1.3f / 100f), 0.5f);
                byte s1 = map.Snow.GetSnow(Key);
                // Snow of 200 or more on a water grid adds a flat 2.
                if (s1 >= 200f && map.Terrain.GetTerrain(Key).IsWater)
                {
                    s += 2f;
                }
            }
            return s;
        }


        /// <summary>
        /// Moves the item in hand2 bag.
        /// </summary>
        public void MoveItemInHand2Bag()
        {
            // The hand is emptied and the view cleared even when there was nothing to move.
            if (ItemInHand != null)
                Bag.AddItem(ItemInHand);
            ItemInHand = null;
            if (view != null)
                view.ChangeItemInHand(null);
        }

        public void ClearHand()
        {
            // An empty hand does nothing; otherwise the whole free count is dropped at the npc's
            // grid.
            if (ItemInHand == null)
            {
                return;
            }
            ItemThing item = PutDownItem();

            map.DropItem(item, Key, true, true, true, false, 60f);
        }
        /// <summary>
        /// Picks the item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void PickItem(ItemThing item, bool dropold = false)
        {
            // An item not on the ground is assumed to be in the bag and is taken out of it first.
            if (item != null && !item.AtG)
            {
                Bag.RemoveItem(item);
            }
            if (item != null)
            {
                item.PickUp();
            }

            if (ItemInHand != null)
            {
                // Picking up more of the same item merges it into the hand stack, and the picked
                // thing is removed. The hand stack's Carry keeps its count, as the picked share is
                // booked on its own command.
                if (item != null && ItemInHand.def == item.def)
                {
                    ItemInHand.ChangeCount(ItemInHand.Count + item.Count, false);
                    ThingMgr.Instance.RemoveThing(item);

                    view.ChangeItemInHand(ItemInHand.def);
                    return;
                }
                else
                {
                    // A different item replaces the held one, which either drops to the ground or
                    // goes into the bag.
                    if (dropold)
                    {
                        map.DropItem(ItemInHand, Key);
                    }
                    else
                    {
                        Bag.AddItem(ItemInHand);
                    }

                }
            }

            // Assigning through the property moves the destroy subscription to the new item.
            ItemInHand = item;

            if (view != null)
            {
                view.ChangeItemInHand(ItemInHand.def);
            }
        }

        private void ItemInHandDestroy(Thing t)
        {
            // Runs when the held item is destroyed; the setter unsubscribes this handler along
            // with clearing the hand.
            ItemInHand = null;
            view.ChangeItemInHand(null);
        }

        public ItemThing PutDownItem(int count = 0)
        {
            if (ItemInHand == null)
            {
                return null;
            }

            // A count of 0 means everything free in the hand.
            if (count == 0)
            {
                count = ItemInHand.FreeCount;
            }

            GException.G_Assert(count <= ItemInHand.FreeCount);

            ItemThing item;


            // A partial count splits off a new stack and the rest stays in hand. Example:
            // FreeCount 10 and count 4 returns 4 and keeps 6; count 10 hands over the held item
            // itself.
            if (count < ItemInHand.FreeCount)
            {
                item = ItemInHand.Split(count);
            }
            else
            {
                item = ItemInHand;
                ItemInHand = null;
            }

            // An empty or no longer valid hand is cleared and the view updated.
            if(ItemInHand == null || !ItemInHand.IsValid)
            {
                ItemInHand = null;
                view.ChangeItemInHand(null);
            }

            return item;
        }

        /// <summary>
        /// Inits the fun.
        /// </summary>
        private void InitFun()
        {
            Fun = new NpcFun(this);

            // Adds every fun def whose SexNeed is None or equals the npc's sex.
            foreach (var v in FunDefine.Instance.FunDefs)
            {
                if (v.Value.SexNeed != g_emNpcSex.None && v.Value.SexNeed != Sex)
                {
                    continue;
                }
                Fun.AddFun(v.Key);
            }
        }

        /// <summary>
        /// Inits the needs.
        /// </summary>
        private void InitNeeds()
        {
            Needs = new NpcNeeds(this);


            // Wisdom races get the full set of seven needs; every other race gets only the animal
            // food and rest needs.
            if (Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                //饥饿
                Needs.AddNeed(new FoodNeed(this));
                //渴
                Needs.AddNeed(new WaterNeed(this));
                //精神
                Needs.AddNeed(new RestNeed(this));
                //娱乐
                Needs.AddNeed(new FunNeed(this));
                //身份权益
                Needs.AddNeed(new DemonNeed(this));
                //杂念
                Needs.AddNeed(new MindStateNeed(this));
                //修行
                Needs.AddNeed(new PracticeNeed(this));
            }
            else
            {
                //饥饿
                Needs.AddNeed(new AnimalFoodNeed(this));

                //精神
                Needs.AddNeed(new AnimalRestNeed(this));
            }
        }

        /// <summary>
        /// 吃道具
        /// </summary>
        /// <returns><c>true</c>, if item was eated, <c>false</c> otherwise.</returns>
        /// <param name="item">Item.</param>
        public bool EatItem(ItemThing item)
        {
            // An item that is neither food nor elixir is not consumed: it takes 5 damage, upsets
            // the mood and has a 30% chance of causing pain, and the call returns false.
            if (item.def.Item.Food == null && item.def.Item.Elixir == null)
            {
                AddMood("Eat1", string.Empty);
                item.ReduceDamage(5f);
                if (World.RandomRate(0.3f))
                {
                    AddDamage("TheWholeBody", "AbdominalPain", 0.5f);
                }

                return false;
            }
            // Eating an item tagged _SHIT unlocks an achievement for player non-visitor npcs;
            // eating continues normally.
            if (item.TagData.CheckTag("_SHIT") > 0 && IsPlayerThing && !IsVistor)
            {
                GameWatch.Instance.Achievement.UnLockAchievement(2020);
                GameWatch.Instance.BuryingPoint(BuryingPointType.Eat, 1);

            }

            if (item.def.Item.Food != null)
            {
                FoodData food = item.def.Item.Food;
                // The overeating check applies only to foods without practice nutrition. Example:
                // nutrition 50 with a food need of 120 gives 170, above 160, so distention
                // follows; the nutrition is still added.
                if (food.PracticeNutrition<=0)
                {
                    //食物摄入时营养是否过量，过量的话防止营养继续被摄入。
                    if(food.Nutrition + Needs.GetNeedValue(g_emNeedType.Food) > 160 || food.Water+Needs.GetNeedValue(g_emNeedType.Water) > 160)
                    {
                        AddMood("Hungry4", string.Empty);
                        PropertyMgr.BodyData.AddDamage("TheWholeBody", "AbdominalDistention", 1);
                    }
                }
                
                // Each food value is scaled by the npc's recovery constant for that need; fun is
                // added unscaled.
                Needs.AddNeedValue(g_emNeedType.Food, food.Nutrition * GetProperty("NutritionRecoveryConstant"));
                Needs.AddNeedValue(g_emNeedType.Water, food.Water * GetProperty("WaterRecoveryConstant"));
                Needs.AddNeedValue(g_emNeedType.Practice, food.PracticeNutrition * GetProperty("PracticeFoodRecoveryConstant"));
                Needs.AddNeedValue(g_emNeedType.Fun, food.FunAddion);

                if (food.Moods != null)
                {
                    for (int i = 0; i < food.Moods.Count; i++)
                    {
                        AddMood(food.Moods[i], item.GetName());
                    }

                }

                if (food.Damages != null)
                {
                    GameDefine.RandomDamage(this, food.Damages, 1, string.Format(TFMgr.Get("食用了{0}"), item.GetName()));
                }

                if (!string.IsNullOrEmpty(food.Modifier))
                {
                    PropertyMgr.AddModifier(food.Modifier, 1f, false, 1);
                }
                // Foods not marked EatDirectable add an extra mood.
                if(item.def.Item.Food.EatDirectable == 0)
                {
                    AddMood("Eat4", item.GetName());
                }
            }

            float ling = 0;
            // The ling cap is read before elixir effects, so changes made by the elixir do not
            // affect the overflow check.
            float maxling = MaxLing;
            if (item.def.Item.Elixir != null)
            {
                // Disciple-only elixirs work only on disciples, and only elixirs marked Lingering
                // work on lingering npcs.
                if (item.def.Item.Elixir.DiscipleOnly <= 0 || IsDisciple)
                {
                    if (item.def.Item.Elixir.Lingering > 0 || !IsLingering)
                    {
                        float fo;

                        if (!ElixirFesistance.TryGetValue(item.def.Name, out fo))
                        {
                            fo = 1;
                        }

                        // Each YouPower point raises strength by 20%: fo 0.8 with YouPower 2 gives
                        // 0.8 × 1.44 = 1.152.
                        if (item.YouPower > 0)
                        {
                            fo *= Mathf.Pow(1.2f, item.YouPower);
                        }

                        ling = item.def.Item.Elixir.Ling * fo;

                        //附加Modifier
                        if (!string.IsNullOrEmpty(item.def.Item.Elixir.Modifier))
                        {
                            PropertyMgr.AddModifier(item.def.Item.Elixir.Modifier, fo);
                        }

                        //下降抗性
                        if (item.def.Item.Elixir.Fesistance != 1f)
                        {
                            if (!ElixirFesistance.ContainsKey(item.def.Name))
                            {
                                ElixirFesistance[item.def.Name] = item.def.Item.Elixir.Fesistance;
                            }
                            else
                            {
                                ElixirFesistance[item.def.Name] *= item.def.Item.Elixir.Fesistance;
                            }
                        }
                        //回复对应属性
                        if (item.def.Item.Elixir.RecoveryLable != null && item.def.Item.Elixir.RecoveryLable.Count > 0)
                        {
                            PropertyMgr.BodyData.AddElixir(item.def);
                        }

                        //炸丹机制
                        if (item.def.Item.Elixir.ZhuJi > 0)
                        {
                            // Rank, not IsDisciple, gates ZhuJi: only non-disciple ranks gain it.
                            if (Rank != g_emNpcRank.Disciple)
                            {
                                PropertyMgr.Practice.AddZhuJi(item.def.Item.Elixir.ZhuJi * fo);
                            }
                        }

                        if (!string.IsNullOrEmpty(item.def.Item.Elixir.Script))
                        {
                            LuaMgr.Instance.NpcDoLua(this, item.def.Item.Elixir.Script);
                        }

                        if (item.def.Item.Elixir.TreeExp > 0)
                        {
                            if (IsDisciple)
                            {
                                PropertyMgr.Practice.AddTreeExp(item.def.Item.Elixir.TreeExp * fo);
                            }
                        }


                        if (item.def.Item.Elixir.BodyType != 0)
                        {
                            if (Race.RaceType == g_emNpcRaceType.Wisdom)
                            {
                                g_emNpcBodyType old = BodyType;

                                // Wisdom races shift body type within 1 to 3.
                                BodyType = (g_emNpcBodyType)Mathf.Clamp((int)BodyType + item.def.Item.Elixir.BodyType, 1, 3);

                                if (old != BodyType)
                                {
                                    if (view != null)
                                        view.needUpdateMod = true;
                                }
                            }
                            else
                            {
                                // Other races age by BodyType × 10 instead, held between 1 and
                                // MaxAge − 1. Example: Age 5, MaxAge 20: −10 becomes −4 and +20
                                // becomes 14.
                                int va = item.def.Item.Elixir.BodyType * 10;
                                va = (int)Mathf.Clamp(va, -Age + 1, Mathf.Max(0, MaxAge - Age - 1));

                                if (va != 0)
                                {
                                    PropertyMgr.AddAge(va);
                                }
                            }
                        }

                        if (item.def.Item.Elixir.Reborn > 0)
                        {
                            NpcMgr.Instance.RebornNpc(this);
                        }
                    }
                }
            }

            //常规灵气吸收
            if (Rank == g_emNpcRank.Disciple)
            {
                float speed =  Mathf.Min(1f, GetProperty("LingAbsorbSpeed"));
 
                ling += item.LingV * speed;
            }


            // Ling beyond the cap injures: every full 40% of the cap in excess adds one spill
            // injury. Example: cap 100 and ling 190 give 90 / 40 = 2 injuries; the full amount is
            // still passed to AddLing.
            if (ling > maxling)
            {
                float max = ling - maxling;
                int count = Mathf.FloorToInt(max / (maxling * 0.4f));
                for (int i = 0; i < count; i++)
                {
                    var v = PropertyMgr.BodyData.AddDamage("TheWholeBody", "LingSpillsInjury");

                    if (v != null)
                    {
                        v.From = item.GetName() + TFMgr.Get("内灵气");
                    }
                }

            }

            AddLing(ling);
            return true;
        }

        /// <summary>
        /// Adds the dissatisfaction.
        /// </summary>
        /// <param name="count">Count.</param>
        public void AddDissatisfaction(int count = 0)
        {
            // Disciples never gain dissatisfaction; the stack defaults to 0.
            if(Rank == g_emNpcRank.Disciple)
            {
                return;
            }
            AddModifier("Dissatisfaction", stack: count);
        }

        /// <summary>
        /// Inits the work.
        /// </summary>
        private void InitDiscipleBehaviour()
        {
            // Disciple behaviours: bed, magic actions such as absorbing, teaching, exploring and
            // crafting, care work for others, and base practice as free activity.
            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));            
            JobEngine.AddBehaviour(new BehaviourRobBody(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourMasterHelp(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourReceiveApprentice(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourAbsorbLing(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourAbsorbGong(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourTeachHim(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourGoMapExplore(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));

            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3, g_emProduceKind.RefiningDan));
            JobEngine.AddBehaviour(new BehaviourRefiningFabao(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourMelting(g_emBehaviourKind.Magic, g_emBehaviourWorkKind.None, 3));

            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourTreatHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourBuryHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));

            JobEngine.AddBehaviour(new BehaviourBasePractice(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        private void InitDiscipleVistorBehaviour()
        {
            // Visiting disciples only rest, feed others and practise.
            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));


            JobEngine.AddBehaviour(new BehaviourBasePractice(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        private void InitVistorWorkerBehaviour()
        {
            // Each ChangeBehaviourBan follows the AddBehaviour calls of its work kind and applies
            // the ban stored in PropertyMgr to that kind.
            JobEngine.AddBehaviour(new BehaviourCleanFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Clean, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Clean, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Clean));

            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Rest, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Rest, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Rest));


            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Care, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Care, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Care));

            JobEngine.AddBehaviour(new BehaviourCarryWater(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Carry, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Carry));

            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        private void InitWorkerBehaviour()
        {
            // Worker behaviours are grouped by work kind, each group followed by its ban. Kinds
            // without a ChangeBehaviourBan line, such as the Sacrifice crafting added under
            // Handwork, share the ban applied with their kind's later group.
            JobEngine.AddBehaviour(new BehaviourBasePractice(g_emBehaviourKind.Need, g_emBehaviourWorkKind.Xiulian, 3));//3
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Xiulian, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Xiulian));

            JobEngine.AddBehaviour(new BehaviourCleanFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Clean, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Clean, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Clean));

            JobEngine.AddBehaviour(new BehaviourMoveToBed(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Rest, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Rest, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Rest));

            JobEngine.AddBehaviour(new BehaviourFeedHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Care, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Care, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Care));

            JobEngine.AddBehaviour(new BehaviourSlaughter(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Hunting, 3));
            JobEngine.AddBehaviour(new BehaviourHunting(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Hunting, 3));
            JobEngine.AddBehaviour(new BehaviourExplore(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Hunting, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Hunting, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Hunting));

            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, g_emProduceKind.Sacrifice));

            JobEngine.AddBehaviour(new BehaviourBuryHim(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourMoveNpc(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3, ThingsBag.emBegType.Drive));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3, ThingsBag.emBegType.None));
            JobEngine.AddBehaviour(new BehaviourCarryWater(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourCarry(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Carry, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Carry));

            JobEngine.AddBehaviour(new BehaviourTreatHim(g_emBehaviourKind.Need, g_emBehaviourWorkKind.Treat, 3));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Treat, 3, g_emProduceKind.DrugProduct));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Treat, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Treat, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Treat));

            JobEngine.AddBehaviour(new BehaviourMine(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Mine, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Mine, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Mine));

            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cooking, 3, g_emProduceKind.Cooking));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cooking, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cooking, 3, ThingsBag.emBegType.Drive));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Cooking, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Cooking));

            JobEngine.AddBehaviour(new BehaviourRemoveFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourDismantle(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourMoveBuilding(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourBuild(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3, ThingsBag.emBegType.Build));
            JobEngine.AddBehaviour(new BehaviourFixBuilding(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Build, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Build));

            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Smithing, 3, g_emProduceKind.Smithing));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Smithing, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Smithing, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Smithing));

            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Sew, 3, g_emProduceKind.Sew));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Sew, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Sew, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Sew));

            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, g_emProduceKind.StoneWork));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, g_emProduceKind.Handwork));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Handwork, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Handwork, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Handwork));

            JobEngine.AddBehaviour(new BehaviourHarvest(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Plant, 3));
            JobEngine.AddBehaviour(new BehaviourPlant(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Plant, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Plant, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Plant));

            JobEngine.AddBehaviour(new BehaviourMakeItem(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cutoff, 3, g_emProduceKind.CutWood));
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cutoff, 3, ThingsBag.emBegType.MakeItem));
            JobEngine.AddBehaviour(new BehaviourCutoff(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Cutoff, 3));
            JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.Cutoff, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.Cutoff));

            // The free behaviour comes last for every worker.
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }


        /// <summary>
        /// 加恶化
        /// </summary>
        public NpcBodyData.NpcDamage AddDamage(string partname, string name, float p = 1f, bool makemood = false)
        {
            return PropertyMgr.BodyData.AddDamage(partname, name, p, makemood);
        }

        /// <summary>
        /// Adds the mood.
        /// </summary>
        /// <returns>The mood.</returns>
        /// <param name="name">Name.</param>
        public NpcMoodMgr.NpcMood AddMood(string name, string ex = "")
        {
            // Non-Wisdom and dead npcs get no moods; null is returned.
            if (Race.RaceType != g_emNpcRaceType.Wisdom || IsDeath)
            {
                return null;
            }
            return PropertyMgr.MoodData.AddMood(name, ex);
        }

        /// <summary>
        /// 杀死目标
        /// </summary>
        public void DoSlaughter(Npc worker)
        {
            if (Race.SlaughterItems != null)
            {

                // Yield combines the butcher's efficiency with the driver bonus and is scaled for
                // a young animal. Example: efficiency 1 and DropAddp 0.2 give 1.2; age 4 of adult
                // age 8 halves it to 0.6.
                float ef = worker.GetProperty("ButcherYieldEfficiency") * (1f + GameEventMgr.Instance.GetCurDriver().DropAddp);

                if (Age < Race.AdultAge)
                {
                    ef *= (Age / Race.AdultAge);
                }

                float soulv = LingV * 0.4f;

                var ls = map.DropItems(Race.SlaughterItems, worker, Key, ef, true, true, 0, 0, true);

                if (ls != null)
                {
                    foreach (ItemThing item in ls)
                    {
                        // Slaughter drops get a carry priority of 1 and a reset create time.
                        var cmd = item.CheckCommandSingle("Carry");
                        if (cmd != null)
                        {
                            cmd.Priority = 1;
                            cmd.ClearCreateTime();
                        }
                    }
                }
            }

            // The animal is destroyed whether or not its race defines slaughter items.
            DestroySelf();
        }

        /// <summary>
        /// 加好感
        /// </summary>
        public NpcRelation.NpcRelationData.FavourLable AddFavour(Npc him, string name, string extxt = null)
        {
            return PropertyMgr.RelationData.AddFavour(him, name, extxt);
        }

        /// <summary>
        /// 加modifier
        /// </summary>
        public ModifierBase AddModifier(string name, float scale = 1f, bool makedesc = false, int stack = 1)
        {
            // Dead npcs get no modifiers and null is returned, so callers must check the result.
            if (IsDeath)
            {
                return null;
            }
            return PropertyMgr.AddModifier(name, scale, makedesc, stack);
        }


		public void RemoveModifier(string name)
        {
            PropertyMgr.RemoveModifier(name);
        }

        /// <summary>
        /// 初始化行为列表
        /// </summary>
        public void InitBehaviour()
        {
            // The old list is cleared only outside loading.
            if (!WorldMgr.Instance.IsLoading)
            {
                JobEngine.ClearBehaviour(!WorldMgr.Instance.IsLoading);
            }

            // The race is looked up by the saved name, and the rank, visitor flag and camp choose
            // the list. Wisdom npcs that are neither puppet nor zombie get the rank lists, zombies
            // a free list, and all others race-specific lists.
            RaceDef def = NpcMgr.Instance.GetRaceDef(RaceDefName);
            if (def.RaceType == g_emNpcRaceType.Wisdom && !IsPuppet && !IsZombie)
            {
                // Joiners only rest and leave the map.
                if (Rank == g_emNpcRank.Joiner)
                {
                    JobEngine.AddBehaviour(new BehaviourTakeRest(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
                }
                else
                {
                    if(!IsVistor)
                    {
                        if (Rank == g_emNpcRank.Disciple)
                        {
                            JobEngine.AddBehaviour(new BehaviourIamDemon(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        }

                        JobEngine.AddBehaviour(new BehaviourEatItem(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        JobEngine.AddBehaviour(new BehaviourEquipItem(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    }


                    //非入祭点得NPC
                    if (Camp != ObnoVo.Fight.g_emFightCamp.Enemy)
                    {
                        if(!IsVistor)
                        {
                            JobEngine.AddBehaviour(new BehaviourZhenAction(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        }
                        if (Rank != g_emNpcRank.Disciple)
                        {
                            JobEngine.AddBehaviour(new BehaviourAlarmbell(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                        }

                        JobEngine.AddBehaviour(new BehaviourOutFire(g_emBehaviourKind.Need, g_emBehaviourWorkKind.OutFire, 2));
                        JobEngine.ChangeBehaviourBan(g_emBehaviourWorkKind.OutFire, PropertyMgr.IsJobBan(g_emBehaviourWorkKind.OutFire));

                        JobEngine.AddBehaviour(new BehaviourCarryToBed(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 1));
                    }
                    JobEngine.AddBehaviour(new BehaviourDrinkWater(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    JobEngine.AddBehaviour(new BehaviourEatFood(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    if (Rank == g_emNpcRank.Disciple)
                    {
                        JobEngine.AddBehaviour(new BehaviourEatPractice(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    }
                    JobEngine.AddBehaviour(new BehaviourTakeRest(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));
                    JobEngine.AddBehaviour(new BehaviourGetFun(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None, 3));

                    //敌对非入祭点得NPC
                    if (Camp == ObnoVo.Fight.g_emFightCamp.Enemy)
                    {
                        JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
                    }
                    else
                    {

                        if (!IsVistor)
                        {
                            //帮助
                            JobEngine.AddBehaviour(new BehaviourWalkHelp(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));

                            JobEngine.AddBehaviour(new BehaviourSimpleAction(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));

                            JobEngine.AddBehaviour(new BehaviourSeach(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
                        }

                        if (Rank == g_emNpcRank.Worker)
                        {
                            if (IsVistor)
                            {
                                InitVistorWorkerBehaviour();
                            }
                            else
                            {
                                InitWorkerBehaviour();
                            }
                        }
                        if (Rank == g_emNpcRank.Disciple)
                        {
                            if (IsVistor)
                            {
                                InitDiscipleVistorBehaviour();
                            }
                            else
                            {
                                InitDiscipleBehaviour();
                            }
                        }
                    }
                }
            }
            else if (IsZombie)
            {
                InitZombieBehaviour();
            }
            else
            {
                //非入祭点得NPC
                if (Camp == ObnoVo.Fight.g_emFightCamp.Enemy)
                {
                    JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
                }

                if (def.RaceType == g_emNpcRaceType.Animal)
                {
                    InitAnimalBehaviour();
                }
                else if (IsPuppet)
                {
                    InitPuppetBehaviour();
                }
                else if (def.RaceType == g_emNpcRaceType.Special)
                {
                    InitSpecialBehaviour();
                }
            }
            // Marks the engine ready once the list is built, whichever branch ran.
            JobEngine.Inited = true;
        }

        /// <summary>
        /// Inits the zombie behaviour.
        /// </summary>
        private void InitZombieBehaviour()
        {
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        /// <summary>
        /// 新年动物行为
        /// </summary>
        private void InitSpecialBehaviour()
        {
            // The race's Flag string selects the list; an unlisted flag gets no behaviours.
            switch (Race.Flag)
            {
                case "Zhuyao":
                    JobEngine.AddBehaviour(new BehaviourNY_Zhuyao(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None));
                    JobEngine.AddBehaviour(new BehaviourLeaveMap(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None));
                    break;
                case "Jingguai":
                    JobEngine.AddBehaviour(new BehaviourNY_Jingguai(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 初始化人偶
        /// </summary>
        private void InitPuppetBehaviour()
        {
            JobEngine.AddBehaviour(new BehaviourMoveNpc(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));

            // Build mode gives puppets extra action, harvest and building tasks.
            if (world.GameMode == g_emGameMode.Build)
            {
                JobEngine.AddBehaviour(new BehaviourZhenAction(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None));
                JobEngine.AddBehaviour(new BehaviourSimpleAction(g_emBehaviourKind.Work, g_emBehaviourWorkKind.None, 3));
                JobEngine.AddBehaviour(new BehaviourHarvest(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Plant, 3));
                JobEngine.AddBehaviour(new BehaviourRemoveFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
                JobEngine.AddBehaviour(new BehaviourMoveBuilding(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Build, 3));
            }
            JobEngine.AddBehaviour(new BehaviourBagBeg(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3, ThingsBag.emBegType.None));
            JobEngine.AddBehaviour(new BehaviourCarry(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Carry, 3));
            JobEngine.AddBehaviour(new BehaviourCleanFloor(g_emBehaviourKind.Work, g_emBehaviourWorkKind.Clean));

            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None, 3));
        }

        private void InitAnimalBehaviour()
        {
            JobEngine.AddBehaviour(new BehaviourEatItem(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None));
            JobEngine.AddBehaviour(new BehaviourAnimalEatFood(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None));
            JobEngine.AddBehaviour(new BehaviourAnimalTakeRest(g_emBehaviourKind.Need, g_emBehaviourWorkKind.None));
            JobEngine.AddBehaviour(new BehaviourFree(g_emBehaviourKind.Free, g_emBehaviourWorkKind.None));
        }


        /// <summary>
        /// 转为人偶
        /// </summary>
        public void Change2Puppet()
        {
            // Only a corpse that is neither puppet nor zombie can convert.
            if (IsPuppet || IsZombie || !IsCorpse)
            {
                return;
            }
            BodyPuppet = true;
            IsCorpse = false;
            CorpseTime = 0f;
            // The former camp is stored before the camp is cleared, and needs are topped up by 100
            // each.
            SetSpecialFlag(g_emNpcSpecailFlag.PuppetFrom, (int)Camp);
            Needs.AddNeedValue(g_emNeedType.Food, 100);
            Needs.AddNeedValue(g_emNeedType.Water, 100);
            Needs.AddNeedValue(g_emNeedType.Rest, 100);
            Camp = Fight.g_emFightCamp.None;
            FightBody.SetCamp(Fight.g_emFightCamp.None, true);

            SetCamp(Fight.g_emFightCamp.Player);


            PropertyMgr.MoodData.RemoveAllMood();
            PropertyMgr.RelationData.RemoveAllFavour();

            MemeriesList.Clear();
            AutoWear = false;

            // Stats scale with practice stage, at least 1. Example: stage 3 gives MaxHp 2000 + 200
            // × 9 = 3800 and +6 MoveSpeed; with OnStep's drain of 1 Hp per second that lasts about
            // 63 minutes.
            int v30 = Mathf.Max(1, PropertyMgr.Practice.LogicStage);
            Rate = v30;
            AddLing(-LingV);
            PropertyMgr.SetPropertyOverwrite("MaxHp", 2000 + 200 * v30 * v30);
            PropertyMgr.ModifierProperty("MoveSpeed", v30 * 2f, 0f, 0f, 0f);
            PropertyMgr.BodyData.Revive2PuppetBody();

            BodyColor = 4;
            // Hp is filled after MaxHp is overwritten, and InitBehaviour runs after BodyPuppet is
            // set so the puppet list is chosen.
            RestHp();
            InitBehaviour();

            HealthState = g_emNpcHealthState.Normal;
            Nick = TFMgr.Get("傀·") + GetName();

            AddModifier("SysNpcPuppet");

            if (view != null)
            {
                view.fogunit.enabled = true;
                view.needUpdateMod = true;
            }
            // Listeners remove messages tied to the npc's old identity.
            InvokeMessageRemoveEven();
        }

        /// <summary>
        /// 转为尸人
        /// </summary>
        public void Change2Zombie()
        {
            // Same entry rule as Change2Puppet: a plain corpse only.
            if (IsZombie || IsPuppet || !IsCorpse)
            {
                return;
            }

            BodyZombie = true;


            IsCorpse = false;
            CorpseTime = 0f;
            SetSpecialFlag(g_emNpcSpecailFlag.PuppetFrom, (int)Camp);
            Needs.AddNeedValue(g_emNeedType.Food, 100);
            Needs.AddNeedValue(g_emNeedType.Water, 100);
            Needs.AddNeedValue(g_emNeedType.Rest, 100);
            Camp = Fight.g_emFightCamp.None;
            FightBody.SetCamp(Fight.g_emFightCamp.None, true);

            // Unlike a puppet, the zombie joins the enemy camp and keeps its MaxHp; it gets a
            // short warning range, its natural zombie attack and a 10-second attack wait, and
            // loses its weapon.
            SetCamp(Fight.g_emFightCamp.Enemy);


            PropertyMgr.MoodData.RemoveAllMood();
            PropertyMgr.RelationData.RemoveAllFavour();

            MemeriesList.Clear();
            AutoWear = false;

            int lv = Mathf.Max(1, PropertyMgr.Practice.LogicStage);
            Rate = lv;
            AddLing(-LingV);
            PropertyMgr.BodyData.Revive2PuppetBody();

            BodyColor = 4;
            RestHp();
            InitBehaviour();

            HealthState = g_emNpcHealthState.Normal;
            Nick = TFMgr.Get("尸·") + GetName();

            AddModifier("Sys_Zombie");

            FightBody.SetWarningRange(8);

            ItemThing w = ThingMgr.Instance.GetNormalWeapon("Zombie_NormalAttack");
            Equip.SetNormalAttackWeapon(w);
            Equip.UnEquipItem(g_emEquipType.Weapon);
            FightBody.AttackWait = 10f;

            if (view != null)
            {
                view.needUpdateMod = true;
            }

            InvokeMessageRemoveEven();
        }


        /// <summary>
        /// Raised on conversion, destruction, death with new-style messages and corpse expiry.
        /// </summary>
        public event NpcEven MessageRemoveEven;

        /// <summary>
        /// 通知更换人事
        /// </summary>
        public void InvokeMessageRemoveEven()
        {
            if (MessageRemoveEven != null)
            {
                MessageRemoveEven.Invoke(this);
            }
        }


        #region Lua
        private NpcLuaHelper _LuaHelper;

        public NpcLuaHelper LuaHelper
        {
            get
            {
                // Created on first use; OnDestroy destroys it and clears the field.
                if (_LuaHelper == null)
                {
                    _LuaHelper = new NpcLuaHelper(this);
                }
                return _LuaHelper;
            }
        }
        #endregion

        protected override void OnDestroy()
        {
            // Clears the bag, modifiers, Lua helper and job engine.
            ThingMgr.Instance.CleanNpcMask(this);
            if (Bag != null)
            {
                Bag.RemoveBeg();
                Bag.DelAll();
            }
            PropertyMgr.RemoveAllModifier();

            if (_LuaHelper != null)
            {
                _LuaHelper.Destroy();
                _LuaHelper = null;
            }

            JobEngine.Destroy();

            // A puppet bound to this npc (its ID in NpcBindPuppet) is killed when the npc is
            // destroyed, and the flag is reset.
            int pkey = CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);
            if (pkey > 0)
            {
                Npc n = ThingMgr.Instance.FindThingByID(pkey) as Npc;
                if (n != null)
                {
                    n.PropertyMgr.BodyData.Kill(TFMgr.Get("失去控制"));
                }

                SetSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet, 0);
            }

            InvokeMessageRemoveEven();
        }

        protected override void OnStep(float dt)
        {
            // Frozen npcs skip everything, including removal.
            if (LockStep)
            {
                return;
            }
            // Removal requested by DestroySelf happens here.
            if (SelfDestroyFlag)
            {
                JobEngine.InterruptJob("SelfDestroy");
                map.Things.RemoveNpc(this);
                ThingMgr.Instance.RemoveThing(this, true, false);
                return;
            }

            // Off-map or hidden npcs do not step.
            if (!AtG || IsHide)
            {
                return;
            }

            if (IsCorpse)
            {
                // Heat speeds corpse decay by 3% per degree; below 0 or with ling of 500 or more
                // it runs at real time. Example: at 20 degrees CorpseTime drops 1.6 per second, so
                // 1800 seconds lasts 1125.
                if (CorpseTime > 0)
                {
                    float temperture = map.GetTemperature(Key);
                    float lingdata = map.GetLing(Key);
                    float k = temperture;
                    if (temperture < 0 || lingdata >= 500)
                    {
                        k = 0;
                    }

                    CorpseTime -= dt * (1f + k * 0.03f); //地表温度决定尸体存储时间

                    // On expiry Wisdom player corpses upset the colony (puppets and zombies only
                    // when PuppetFrom is 1), dust is added, and non-puppet races fertilize grids
                    // within 2. The corpse is then taken off the map, and only non-player corpses
                    // are removed.
                    if (CorpseTime <= 0)
                    {
                        if (IsPlayerThing && Race.RaceType == g_emNpcRaceType.Wisdom)
                        {
                            if (!(IsPuppet || IsZombie) || CheckSpecialFlag(g_emNpcSpecailFlag.PuppetFrom) == 1)
                                world.AddMood2AllPlayerNpc("NotBury", GetName());
                        }

                        ThingMgr.Instance.AddDust(Key);
                        if (Race.RaceType != g_emNpcRaceType.Puppet)
                        {
                            GridMgr.Inst.DoAroundKey(Key, 2, delegate (int i, int k2) { map.AddFertilityAddtion(k2, 0.2f); return true; });
                        }
                        PickUp();

                        InvokeMessageRemoveEven();

                        if (!IsPlayerThing)
                        {
                            ThingMgr.Instance.RemoveThing(this);
                        }
                    }
                }
                return;
            }

            // A lingering disciple counts down to ChangeToCorpse, and its job engine keeps
            // stepping meanwhile.
            if (IsDeath)
            {
                if (CorpseTime > 0)
                {
                    CorpseTime -= dt;

                    if (CorpseTime <= 0)
                    {
                        ChangeToCorpse();
                        return;
                    }
                }

                if (JobEngine != null)
                {
                    JobEngine.Step(dt);
                }

                return;
            }

            // Non-player animals that are not attackers rest in darkness when they have no job.
            if ((!IsPlayerThing) && Race.RaceType == g_emNpcRaceType.Animal && (!FightBody.IsAttacker) && InDark && JobEngine.CurJob == null)
            {
                return;
            }


            //冬眠
            if (Race.WinterHide > 0 && !IsPlayerThing && world.Weather.GetSeason() == g_emSeason.Winter && world.Weather.GetSeasonV() < 0.7f && World.RandomRate(0.1f) && !map.IsInLight(this.Key))
            {
                map.AddAnimalCall(Race.Name, BornGrid);
                DestroySelf();
                return;
            }
            if (Fun != null)
                Fun.Step(dt);


            // After standing 1 second the grid's walk cost rises by 16, slowing others;
            // OnChangeKey reverses it.
            if (staykey == 0 && !IsMoving)
            {
                stayt += dt;
                if (stayt >= 1)
                {
                    staykey = this.Key;
                    map.AddNodeWalkCost(Key, 16);
                }
            }

            // Example: DynamicLing 0.25 adds ling after a bit over 4 seconds, then starts again.
            if (DynamicLing > 0 && !HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOLING))
            {
                addling += DynamicLing * dt;
                if (addling > 1)
                {
                    AddLing(addling);
                    addling = 0;
                }
            }

            if (Equip != null)
            {
                Equip.Step(dt);
            }

            m_cFeeling.Step(dt);
            PropertyMgr.Step(dt);

            if (Needs != null && !GameMain.Instance.NoNeed)
                Needs.Step(dt);

            if (JobEngine != null)
                JobEngine.Step(dt);

            // Stuck detection runs only on an unmoved npc that can act and is in a connected room
            // or none. A missing job, an unwalkable grid or more than 60 seconds of idling outside
            // buildings counts up; after 3 seconds a walk-away job starts, or the npc is moved to
            // its last walkable grid.
            if (Key == LastRenderKey && CanDoAction)
            {
                if (AtRoom == null || AtRoom.IsConnected)
                {
                    if (InBuilding == null)
                    {
                        //检测NPC无事发呆时间
                        if (JobEngine.CurJob == null || (JobEngine.CurJob.jobdef != null && JobEngine.CurJob.jobdef.Name == "JobFree"))
                        {
                            m_fStopTime2 += dt;
                        }
                    }

                    //卡住检测，1 检测到没有任务 2 没有在建筑物内 3，长时间空闲但是不动
                    if (JobEngine.CurJob == null
                        || (InBuilding == null && (!map.CheckGridWalkAble(Key) || m_fStopTime2 > 60)))
                    {
                        m_fStopTime += dt;
                        if (m_fStopTime >= 3)
                        {
                            if (GridMgr.Inst.KeyVaild(Key))
                            {
                                JobEngine.BeginJob(new JobGoToWalkable());
                            }
                            else
                            {
                                //最终兜底
                                if (LastWalkable == 0)
                                {
                                    LastWalkable = map.GetRandomWalkAbleKeyinLifeArea();
                                }
                                SetPostion(LastWalkable);
                            }
                        }
                    }
                }
            }

            // The carried npc follows this npc's position.
            if (NpcInHand != null)
            {
                NpcInHand.SetPostion(Pos, true);
            }

            // A waiting defector has a 0.5% chance each step during sleep time; the flag becomes 2
            // first so it defects only once.
            if (CheckSpecialFlag(g_emNpcSpecailFlag.WaitDefection) == 1)
            {
                if (SchoolMgr.Instance.GetTimePlanning() == g_emTimePlanning.Sleep)
                {
                    if (World.RandomRate(0.005f))
                    {
                        SetSpecialFlag(g_emNpcSpecailFlag.WaitDefection, 2);
                        NpcDefection();
                    }
                }
            }

            // Puppets lose 1 Hp per second unless freed.
            if (IsPuppet && !HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ISFREE))
            {
                AddPuppetHP(-1 * dt);
            }
        }

        /// <summary>
        /// 判断是否在格子上等5S
        /// </summary>
        public bool CheckKeyStayOK(int key)
        {
            // Keys of 0 or below are refused; otherwise the grid's temperature must lie within the
            // npc's tolerance, bounds included.
            if (key <= 0)
            {
                return false;
            }
            float temperture = map.GetTemperature(key);
            if (temperture > GetProperty("ToleranceTMax") || temperture < GetProperty("ToleranceTMin"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// NPC叛逃
        /// </summary>
        public void NpcDefection()
        {
            // The event fires before the change; ChangeRank still sees a player npc and removes it
            // from the school tallies.
            EventMgr.Instance.EventTrigger(g_emEvent.NpcDefection, this);
            ChangeRank(g_emNpcRank.Joiner, true, false);
            SetCamp(Fight.g_emFightCamp.Friend);
            SetBed(null);
            SetPracticePlace(null);
            JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobLeaveMap"));

            // Expects a view; the npc loses fog reveal and the school loses 50 base score.
            view.fogunit.enabled = false;
            SchoolMgr.Instance.BaseScore -= 50;

            GameEventMgr.Instance.TriggerEvent(10010, this);
            EventMgr.Instance.EventTrigger(g_emEvent.UpdateSchool, null);
        }

        /// <summary>
        /// 增加寿命
        /// </summary>
        public void AddMaxAge(float v)
        {
            PropertyMgr.ModifierProperty("MaxAge", v, 0f, 0f, 0f);
        }

        /// <summary>
        /// 死亡
        /// </summary>
        public void DoDeath(bool god = false)
        {


            #region 受伤腾飞处理
            // Flight ends and the current job is interrupted before the body is handled.
            LeaveFlying();
            #endregion
            if (JobEngine.CurJob != null)
            {
                JobEngine.InterruptJob("DoDeath");
            }

            // Disciples without a pending countdown linger for 300 seconds before becoming a
            // corpse; everyone else becomes a corpse immediately.
            if (IsDisciple && CorpseTime <= 0f && !IsPuppet && !IsZombie)
            {
                CorpseTime = 300f;
            }
            else
            {
                ChangeToCorpse();
            }

            ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
            if (IsPlayerThing)
            {
                RemoveCommand("TreatHim");

                if (!god)
                {
                    if (MessageMgr.UseOldMessage)
                        MsgMgr.Instance.AddMsg(28, this);
                    else
                    {
                        MessageMgr.Instance.AddMessage(25, new List<Thing>() { this });
                    }
                }
                // The disciple count drops at death here, whatever ChangeToCorpse later does.
                if (Rank == g_emNpcRank.Disciple && !IsVistor && !IsPuppet && !IsZombie)
                {
                    SchoolMgr.Instance.DiscipleCount -= 1;
                }
            }

            // Non-player animals whose race revives are registered to return at BornGrid.
            if (Race.RaceType == g_emNpcRaceType.Animal && (!IsPlayerThing) && Race.Revive > 0)
            {
                map.AddAnimalCall(Race.Name, BornGrid);
            }

            DropAllAwardItem();

            PlayAnimation("Die", false);

            if (view != null)
            {
                view.CloseShield();
            }

            // A bound puppet dies with its controller.
            int pkey = CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);
            if (pkey > 0)
            {
                Npc n = ThingMgr.Instance.FindThingByID(pkey) as Npc;
                if (n != null)
                {
                    n.PropertyMgr.BodyData.Kill(TFMgr.Get("失去控制"));
                }

                SetSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet, 0);
            }

            if (IsPlayerThing)
            {
                SchoolMgr.Instance.CheckSchoolKill();
            }

            if (MessageMgr.UseOldMessage)
            {
                MsgMgr.Instance.RemoveMsg(16, this);
                MsgMgr.Instance.RemoveMsg(8, this);
                MsgMgr.Instance.RemoveMsg(4, this);
                MsgMgr.Instance.RemoveMsg(5, this);
            }
            else
            {
                InvokeMessageRemoveEven();
                if (IsPlayerThing && (!IsVistor))
                {
                    MessageMgr.Instance.AddMessage(25, new List<Thing>() { this });
                }
            }
        }

        /// <summary>
        /// 转为尸体
        /// </summary>
        public void ChangeToCorpse(bool isgod = false)
        {
            // A second call does nothing.
            if (IsCorpse)
            {
                return;
            }

            // The god path leaves IsCorpse and CorpseTime alone, skips death tallies and raises
            // NpcGod instead of NpcDeath.
            IsGod = isgod;
            if (FightBody != null)
            {
                FightBody.OnPickUp();
            }

            if (IsPlayerThing && !IsVistor && !IsPuppet && !IsZombie)
            {

                // The worker count is reduced only for workers without the work-broken flag,
                // matching ChangeRank, which does not count broken workers. Disciples reduce
                // the disciple count.
                if (Rank == g_emNpcRank.Worker && !HasSpecialFlag(g_emNpcSpecailFlag.WorkBroken))
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumWorker, -1);
                }
                else if (Rank == g_emNpcRank.Disciple)
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDisciple, -1);
                }

                if (!isgod)
                {
                    SchoolMgr.Instance.AddSchoolData(g_emSchoolData.NumDie);
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Die_Count);
                }



                if (IsDisciple)
                {
                    if (!isgod)
                    {
                        GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.DiscipleDie_Count);
                    }
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Die, 2);
                }
                else
                {
                    GameWatch.Instance.BuryingPoint(BuryingPointType.Die, 1);
                }
            }

            // Kill tallies count only non-player npcs that took a last hit; attackers add (stage +
            // 1) × 2 base score for disciples (stage 4 gives 10) and 2 otherwise.
            if ((!IsPlayerThing) && FightBody != null)
            {
                if (FightBody.LastHit > 0)
                {
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Kill_Count);
                    if (IsDisciple)
                    {
                        SchoolMgr.Instance.AddSchoolData(g_emSchoolData.KillDisciple);
                        GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.KillDisciple_Count);
                        GameWatch.Instance.BuryingPoint(BuryingPointType.Kill, 2);
                    }
                    else
                    {
                        if (Race.RaceType == g_emNpcRaceType.Wisdom)
                        {
                            SchoolMgr.Instance.AddSchoolData(g_emSchoolData.KillNormal);
                            GameWatch.Instance.BuryingPoint(BuryingPointType.Kill, 1);
                        }
                        else if (Race.RaceType == g_emNpcRaceType.Animal)
                        {
                            GameWatch.Instance.BuryingPoint(BuryingPointType.Kill, 3);

                        }
                    }

                    if (EnemyType == ObnoVo.Fight.g_emEnemyType.Attacker)
                    {
                        SchoolMgr.Instance.BaseScore += ((Rank == g_emNpcRank.Disciple ? PropertyMgr.Practice.LogicStage : 0) + 1) * 2;
                    }
                }
            }

            if (!isgod)
            {
                IsCorpse = true;
            }
            SetBed(null);
            SetPracticePlace(null);
            JobEngine.ClearJob();

            PlayAnimation("Die", false);
            // A corpse lasts 1800 seconds of OnStep decay time.
            if (!isgod)
                CorpseTime = 30 * 60;
            //掉落魂晶
            if (Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                if (AtRoom != null)
                {
                    g_emFengshuiRank frank = AtRoom.FengShui;
                    if (frank >= g_emFengshuiRank.Bad && !HasSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL) && !isgod)
                    {
                        //灵气魂晶
                        float r50 = 0f;
                        // The three crystal kinds roll independently: 10% each in a Bad room, 50%
                        // in VeryBad and 100% in Worst. Any drop sets the flag that stops later
                        // drops.
                        if (frank == g_emFengshuiRank.Bad)
                        {
                            r50 = 0.1f;
                        }
                        if (frank == g_emFengshuiRank.VeryBad)
                        {
                            r50 = 0.5f;
                        }
                        if (frank == g_emFengshuiRank.Worst)
                        {
                            r50 = 1f;
                        }

                        if (World.RandomRate(r50 * 1f))
                        {
                            SetSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL);
                            var item = ItemRandomMachine.RandomItem("Item_SoulCrystalYou");
                            if (item != null)
                            {
                                item.Author = this.GetName();
                                map.DropItem(item, this.Key, true, true, true, true, 0f);
                            }
                        }

                        if (World.RandomRate(r50 * 1f))
                        {
                            SetSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL);
                            var item = ItemRandomMachine.RandomItem("Item_SoulCrystalLing");
                            if (item != null)
                            {
                                item.Author = this.GetName();
                                map.DropItem(item, this.Key, true, true, true, true, 0f);
                            }
                        }

                        if (World.RandomRate(r50 * 1f))
                        {
                            SetSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL);
                            var item = ItemRandomMachine.RandomItem("Item_SoulCrystalNing");
                            if (item != null)
                            {
                                item.Author = this.GetName();
                                map.DropItem(item, this.Key, true, true, true, true, 0f);
                            }
                        }
                    }
                }
            }

            if (IsDisciple || IsZombie)
            {
                if (Race.RaceType == g_emNpcRaceType.Wisdom && (!isgod))
                {
                    // Chance is stage squared over 1000: stage 10 gives 0.1, and zombies always
                    // drop.
                    float v1 = PropertyMgr.Practice.LogicStage * PropertyMgr.Practice.LogicStage / 1000f;
                    if (IsZombie || World.RandomRate(v1))
                    {
                        DropSoulCrystal();
                    }
                }
            }

            if (view != null)
            {
                view.OnChangeToCorpse();
            }

            // Normal modifiers are cleared from the corpse.
            PropertyMgr.ClearNormalModifier();

            ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);

            if (!isgod)
            {
                ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.NpcDeath, this);
            }
            else
            {
                ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.NpcGod, this);
            }

            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }
        }

        public void DropSoulCrystal()
        {
            // At most one soul crystal drop per npc.
            if (HasSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL))
            {
                return;
            }

            SetSpecialFlag(g_emNpcSpecailFlag.FLAG_DROPSOULCRYSTAL);
            float v = PropertyMgr.MoodData.RealMoodValue;
            // Mood picks the kind: mood 60 gives a 40% chance of You; mood 150 gives 0 for You,
            // then 50% for Ling. Otherwise Ning drops, so mood exactly 100 always gives Ning.
            float rate1 = Mathf.Max(0, 100f - v) * 0.01f;
            float rate2 = Mathf.Max(0, v - 100f) * 0.01f;

            if (World.RandomRate(rate1))
            {
                var item = ItemRandomMachine.RandomItem("Item_SoulCrystalYou");
                if (item != null)
                {
                    item.Author = this.GetName();
                    map.DropItem(item, this.Key, true, true, true, true, 0f);
                }
            }
            else if (World.RandomRate(rate2))
            {
                var item = ItemRandomMachine.RandomItem("Item_SoulCrystalLing");
                if (item != null)
                {
                    item.Author = this.GetName();
                    map.DropItem(item, this.Key, true, true, true, true, 0f);
                }
            }
            else
            {
                var item = ItemRandomMachine.RandomItem("Item_SoulCrystalNing");
                if (item != null)
                {
                    item.Author = this.GetName();
                    map.DropItem(item, this.Key, true, true, true, true, 0f);
                }
            }
        }

        public override void OnClearDraw()
        {
            if (view != null)
            {
                // The view is taken off the map and destroyed, and the reference is dropped.
                view.PickUp();
                Object.Destroy(view.gameObject);
            }

            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }

            view = null;
        }

        protected override void OnMoved()
        {
            // Moving resets both stuck timers.
            m_fStopTime = 0;
            m_fStopTime2 = 0;
        }

        /// <summary>
        /// Gets the value of my room satisfied.
        /// </summary>
        /// <returns>The my room satisfied value.</returns>
        public float GetMyRoomSatisfiedValue()
        {
            // Returns 1 with any room and 0 without one.
            AreaRoom room = MyRoom;

            if (room == null)
            {
                return 0f;
            }

            return 1f;
        }

        /// <summary>
        /// Steps the job.
        /// </summary>
        /// <returns><c>true</c>, if job was stepped, <c>false</c> otherwise.</returns>
        public bool JobStep(float dt)
        {
            // A frozen npc reports true without doing anything.
            if (LockStep)
            {
                return true;
            }

            // Dead, corpse or off-map npcs never start jobs.
            if (IsCorpse || !AtG || IsDeath)
            {
                return false;
            }

            if ((!IsPlayerThing) && Race.RaceType == g_emNpcRaceType.Animal && (!FightBody.IsAttacker) && InDark && JobEngine.CurJob == null)
            {
                return false;
            }

            // Returns true only when a job search ran because none was active.
            if (JobEngine != null && JobEngine.CurJob == null)
            {
                JobEngine.FindAndStartJob();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Plaies the animation.
        /// </summary>
        /// <param name="name">Name.</param>
        public void PlayAnimation(string name, bool checkact = true)
        {
            // checkact false skips the CanDoAni check, which dead npcs need for the Die pose.
            if (view != null && AtG && IsValid && !string.IsNullOrEmpty(name))
            {
                if ((!checkact) || CanDoAni)
                {
                    view.PlayAnimation(name);
                    CurAni = name;
                }
            }
        }


        /// <summary>
        /// On draw.
        /// </summary>
        /// <param name="frist">If set to <c>true</c> frist.</param>
        public override void OnDraw(bool frist)
        {
            // On the first draw the view is created from the "Npc" resource and the saved
            // animation replayed.
            if (frist)
            {
                if (view == null)
                {
                    view = GameObject.Instantiate<GameObject>(Resources.Load("Npc") as GameObject).GetComponent<NpcView>();
                    view.Init(this);

                    if (CurAni != null)
                    {
                        PlayAnimation(CurAni);
                    }
                }
                //这段代码解决，人在计算参考系
                if (InBuilding != null && m_nWorkSpaceIndex > 0 && !GameMain.Instance.TeachMode)
                {
                    Pos = InBuilding.GetWorkSpacePos(m_nWorkSpaceIndex);
                }
            }

            view.SetPostion(Pos);

            if (SelectObj != null)
            {
                SelectObj.transform.position = Pos;
            }
        }


        /// <summary>
		/// Render the specified dt.
		/// </summary>
		/// <param name="dt">Dt.</param>
		public override void Render(float dt)
        {
            // Hidden or off-map npcs are not rendered.
            if (view != null && AtG && !IsHide)
                view.Render(dt);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns>The name.</returns>
        public override string GetName()
        {
            string n = string.Empty;
            // The stored nickname wins; otherwise the generated name from PropertyMgr.
            if (!string.IsNullOrEmpty(m_szName))
            {
                n = m_szName;
            }
            else
            {
                n = PropertyMgr.Name;
            }
            return n;
        }

        /// <summary>
        /// Bes the rob body.
        /// </summary>
        /// <param name="from">From.</param>
        public void BeRobBody(Npc from, int level = 0)
        {
            // The attacker's data takes over this body, reviving it if it was a corpse.
            if (IsCorpse)
            {
                IsCorpse = false;
            }

            PropertyMgr.BeRobBody(from.PropertyMgr);

            //更换肉体等级的处理，当IsWisdom时才具备美化剧情表现
            if (Race.RaceType == g_emNpcRaceType.Wisdom)
            {
                // Level 0 and other levels show different stories (100000 and 100001).
                if (level == 0)
                {
                    PropertyMgr.EffectStory(NpcMgr.Instance.GetStory(100000));
                }
                else
                {
                    PropertyMgr.EffectStory(NpcMgr.Instance.GetStory(100001));
                }

                SetCamp(from.Camp);
                //如果有本命剑，须收回处理
                if (FightBody.IsAttacker)
                {
                    FightBody.IsAttacker = false;
                    EventMgr.Instance.EventTrigger(g_emEvent.NpcPutDown, this);
                }
            }

            //更换相关阵营操作
            SetCamp(from.Camp);
            // The body becomes a disciple in the attacker's camp.
            ChangeRank(g_emNpcRank.Disciple, true, false);

            if (level == 0)
            {
                // Level 0 carries over the attacker's snatch stack plus one: a stack of 2 gives 3.
                int bug = 0;
                if (level == 0)
                {
                    var m = from.PropertyMgr.FindModifier("Gong_SnatchBody");
                    if (m != null)
                    {
                        bug = m.Stack;
                    }
                    AddModifier("Gong_SnatchBody", stack: 1 + bug);
                }
            }

            //游历
            SubSpecialFlag(g_emNpcSpecailFlag.FLAG_ISVISTOR);
            var M = PropertyMgr.FindModifier("SysVistorModifier") as Modifier.Modifier_Vistor;

            if (M != null)
            {
                M.Join = true;
            }
            RemoveModifier("SysVistorModifier");

            SetCamp(from.Camp);

            // The attacker's old body becomes a corpse.
            from.ChangeToCorpse();

            ObnoVo.EventMgr.Instance.EventTrigger(g_emEvent.ThingUpdate, this);
        }

        public void DestroySelf()
        {
            // The held item is removed outright.
            if (ItemInHand != null)
            {
                ThingMgr.Instance.RemoveThing(ItemInHand);
                ItemInHand = null;
            }
            // Actual removal waits for the next OnStep.
            SelfDestroyFlag = true;

            Equip.UnEquipAll();
            Bag.RemoveBeg();
            Bag.DelAll();
        }

        protected override void OnPickUp()
        {
            // Being taken off the map interrupts the job and removes the view and minimap marker.
            JobEngine.InterruptJob("PickUp");

            if (view != null)
            {
                view.PickUp();
            }
            if (IsPlayerThing)
            {
                NpcMgr.Instance.CheckWorkFree();
            }

            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }
        }

        public void EnterMapExplore()
        {
            // Hides the npc from the map: the view is cleared, work stopped, space slot released
            // and fight body removed.
            AddSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE);

            ClearDraw();

            DoStopWorking();

            if (SpaceThing != null)
            {
                if (Count > 0)
                {
                    SpaceThing.PickOutThing(Count);
                }

                SpaceThing = null;
            }

            if (FightBody != null)
            {
                FightBody.OnPickUp();
            }
            Hide = true;
            // Resets the first-render state so the npc redraws when it returns.
            m_bFrishRender = false;

            if (Wnd_GameMain.Instance != null && Wnd_GameMain.Instance.MiniMap != null)
            {
                Wnd_GameMain.Instance.MiniMap.RemoveNpc(ID);
            }
        }

        public void Reborn(Npc from, bool memery = false)
        {
            // Targeting resets to non-disciple targets.
            TargetMode = 0;

            // Both npcs then hold the same dictionary object, so a flag change on one shows on the
            // other.
            SpecialFlag = from.SpecialFlag;

            ElixirFesistance.Clear();
            FightBody.RecallFaBao(true);
            FightBody.Skills.Clear();
            PropertyMgr.Reborn(from);

            // Memories are cleared only when memery is true.
            if (memery)
            {
                MemeriesList.Clear();
            }
            DieCause = null;
            IsCorpse = false;
            CorpseTime = 0;

            HealthState = g_emNpcHealthState.Normal;
        }

        public void LeaveMapExplore()
        {
            // Brings the npc back, finishes its current toil and disables fog reveal.
            Hide = false;
            RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_FIGHTHIDE);

            SetPostion(Key, true);

            if (JobEngine.CurJob != null && JobEngine.CurJob.GetCurToil() != null)
            {
                JobEngine.CurJob.GetCurToil().FinishToil();
            }

            view.fogunit.enabled = false;

            // Gold-level npcs get the gold title story once; otherwise there is a 0.1% chance of a
            // random title story.
            if (this.PropertyMgr.Practice.GoldLevel > 0 && CheckSpecialFlag(g_emNpcSpecailFlag.FLAG_GLODTITLE) == 0)
            {
                SetSpecialFlag(g_emNpcSpecailFlag.FLAG_GLODTITLE);
                MapStoryMgr.Instance.TriggerStorySelection("Story_TitleGold", this);
            }
            else if (World.RandomRate(0.001f))
            {
                MapStoryMgr.Instance.TriggerStorySelection("Story_TitleRandom", this);
            }
        }

        protected override void OnChangeKey(int old)
        {
            // Loading moves do nothing.
            if (WorldMgr.Instance.IsLoading)
            {
                return;
            }

            if (EventOnChangeKey != null)
            {
                EventOnChangeKey(Key);
            }


            // Moving into darkness skips the rest, including the reset of the stand-still timer.
            if (!map.IsInLight(Key))
            {
                return;
            }

            stayt = 0;

            if (staykey > 0)
            {
                map.AddNodeWalkCost(staykey, -16);
                staykey = 0;
            }

            // Water and snow effects play only above the lowest quality setting.
            if (!IsFlying && QualitySettings.GetQualityLevel() > 0)
            {
                //雪地
                byte snow = map.Snow.GetSnow(Key);
                if (snow < 200 && map.Terrain.GetTerrain(Key).IsWater)
                {
                    EffectPool.Instance.GetEffect(100001, Pos, 3f, false);
                }
                else if (snow >= 120)
                {
                    EffectPool.Instance.GetEffect(100002, Pos, 5f, false);
                }
            }

            // On dusty terrain there is a 10% chance of picking up that terrain's dust; on floors
            // each step has a 60% chance of shedding one unit, or a 0.1% chance of new dust when
            // clean.
            if (!IsFlying)
            {
                TerrainDef def = map.Terrain.GetTerrain(Key);
                if (def.DustPower > 0)
                {
                    if (World.RandomRate(0.1f))
                    {
                        Dust = def.DustPower;
                    }

                    if (World.RandomRate(0.0001f))
                    {
                        ThingMgr.Instance.AddDust(Key);
                    }
                }
                else
                {
                    if (def.IsFloor > 0)
                    {
                        if (Dust > 0)
                        {
                            if (World.RandomRate(0.6f))
                            {
                                Dust -= 1;
                                ThingMgr.Instance.AddDust(Key);
                            }
                        }
                        else if (World.RandomRate(0.001f))
                        {
                            ThingMgr.Instance.AddDust(Key);
                        }
                    }
                }


                // The move-lock effect is set on the old grid with the last argument true and on
                // the new grid with false.
                if (old > 0)
                {
                    map.Effect.AddEffect(old, g_emMapEffectKind.MoveLock, 1f, 0f, true);
                }

                map.Effect.AddEffect(Key, g_emMapEffectKind.MoveLock, 1f, 0f, false);
            }


            // Player npcs in their life area record the grid in the map's walkable cache.
            if (!IsFlying && IsPlayerThing && IsInAreaLife)
            {
                map.AddWalkAbleCache(Key);
            }
        }

        public override string GetDebugLog()
        {
            // Expects Needs to exist.
            return base.GetDebugLog() + string.Format("\n Needs: Food.{0}\nRest.{1}\nFun.{2}", Needs.GetNeedValue(g_emNeedType.Food), Needs.GetNeedValue(g_emNeedType.Rest), Needs.GetNeedValue(g_emNeedType.Fun));
        }
    }
}
