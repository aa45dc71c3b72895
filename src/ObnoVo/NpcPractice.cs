/*
 * Holds one npc's cultivation state and the rules that move it. This covers practice value within
 * a stage, neck checks and breakthroughs, stage promotion, and breakthrough odds built from mood,
 * pills, fengshui, element, weather, light and season terms. It also covers master and apprentice
 * links, tree learning and esoterica. Only [JsonProperty] members are serialized; the owning
 * NpcPropertyMgr is not, so AfterLoad must set it after loading before anything reads Mgr. The
 * Gong, stage and neck accessors resolve definitions on every read from GongName, StageIndex and
 * NeckIndex, and AddPractice, BrokenNeck and NextLevel advance those indices.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 人物的修行：功法与境界、修为、瓶颈、筑基、参悟、秘籍、神通、符咒、丹方、师徒
    /// 境界的修为到达瓶颈位置时停住(TouchNeck)，突破后继续，修满进入下一境界
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NpcPractice
    {
        /// <summary>
        /// Cap for ZhuJiValue; IsZhuJi is true only once the value reaches it.
        /// </summary>
        public const float ZhuJiMax = 25000f;

        [JsonProperty] public string GongName;
        [JsonProperty] public string PreGongName;
        [JsonProperty] public int StageIndex;
        [JsonProperty] public float StageValue;
        [JsonProperty] public int NeckIndex;
        [JsonProperty] public bool TouchNeck;
        [JsonProperty] public float NeckTime;
        [JsonProperty] public int FailedCount;
        [JsonProperty] public float StoryBroken;
        [JsonProperty] public float ZhuJiValue;
        [JsonProperty] public float TreeExp;
        [JsonProperty] public bool TreeActived;
        [JsonProperty] public int DaoHang;
        [JsonProperty] public float Penalty;
        /// <summary>
        /// Multiplier used by GetFiveBaseEfficiency. It is 1 by default and rolled through
        /// World.RandomRange(0.5, 1.5) when built for an npc.
        /// </summary>
        [JsonProperty] public float Potential = 1f;
        [JsonProperty] public float UnderstandV;
        [JsonProperty] public int GodCount;
        [JsonProperty] public g_emElementKind GodElement;
        [JsonProperty] public int GoldLevel;
        [JsonProperty] public float GoldLing;
        [JsonProperty] public int ShieldID;
        [JsonProperty] public int JieCloudID;
        [JsonProperty] public int MasterID;
        [JsonProperty] public int PreMasterID;
        [JsonProperty] public int MasterRank;
        [JsonProperty] public List<int> ApprenticeList = new List<int>();
        [JsonProperty] public List<string> EsotericaList = new List<string>();
        [JsonProperty] public List<string> LearnedTree = new List<string>();
        [JsonProperty] public List<string> Magics = new List<string>();
        [JsonProperty] public List<string> Spells = new List<string>();
        [JsonProperty] public List<string> DanFormulas = new List<string>();
        [JsonProperty] public g_emPracticeBehaviourKind PracticeMode;
        [JsonProperty] public g_emPracticeBehaviourKind BehaviourKind;

        private NpcPropertyMgr Mgr;

        /// <summary>
        /// Leaves Mgr null and Potential at 1; AfterLoad supplies Mgr.
        /// </summary>
        public NpcPractice()
        {
        }

        public NpcPractice(NpcPropertyMgr mgr)
        {
            Mgr = mgr;
            Potential = World.RandomRange(0.5f, 1.5f);
        }

        public void AfterLoad(NpcPropertyMgr mgr)
        {
            Mgr = mgr;
        }

        #region 功法境界
        public GongDef Gong
        {
            get { return string.IsNullOrEmpty(GongName) ? null : PracticeMgr.Instance.GetGongDef(GongName); }
        }

        public GongStage CurStage
        {
            get
            {
                GongDef g = Gong;
                if (g == null || g.Stages.Count == 0)
                    return null;
                // StageIndex is clamped, so an index past the last stage still yields the last
                // stage instead of throwing.
                return g.Stages[Mathf.Clamp(StageIndex, 0, g.Stages.Count - 1)];
            }
        }

        public GongStage NextStage
        {
            get
            {
                GongDef g = Gong;
                if (g == null || StageIndex + 1 >= g.Stages.Count)
                    return null;
                return g.Stages[StageIndex + 1];
            }
        }

        public GongStageNeck CurNeck
        {
            get
            {
                GongStage s = CurStage;
                // A NeckIndex equal to the neck count means every neck of the stage has been
                // passed, so this returns null.
                if (s == null || NeckIndex >= s.Necks.Count)
                    return null;
                return s.Necks[NeckIndex];
            }
        }

        public g_emGongStageLevel GongStateLevel
        {
            get
            {
                GongStage s = CurStage;
                return s == null ? g_emGongStageLevel.None : s.Level;
            }
        }

        /// <summary>
        /// 境界序号，没有功法为0
        /// </summary>
        public int LogicStage
        {
            // For example, StageIndex 2 with a gong gives 3.
            get { return Gong == null ? 0 : StageIndex + 1; }
        }

        public bool IsZhuJi
        {
            get { return ZhuJiValue >= ZhuJiMax; }
        }

        public void AddZhuJi(float v)
        {
            ZhuJiValue = Mathf.Clamp(ZhuJiValue + v, 0, ZhuJiMax);
        }

        /// <summary>
        /// 加修为；碰到瓶颈就停在瓶颈处，修满且没有瓶颈时进入下一境界
        /// </summary>
        public void AddPractice(float v)
        {
            // Without a gong stage, practice goes to ZhuJiValue through AddZhuJi, clamped to
            // 0–ZhuJiMax.
            GongStage stage = CurStage;
            if (stage == null)
            {
                AddZhuJi(v);
                return;
            }
            // While stuck at a neck, positive gains are ignored, but zero or negative v still
            // applies.
            if (TouchNeck && v > 0)
                return;
            StageValue = Mathf.Max(0, StageValue + v);
            GongStageNeck neck = CurNeck;
            // The neck sits at Location times the stage value. With stage.Value 1000 and Location
            // 0.6, StageValue 580 + 50 = 630 is cut back to 600 and TouchNeck is set, so the
            // excess is lost.
            if (neck != null && StageValue >= neck.Location * stage.Value)
            {
                StageValue = neck.Location * stage.Value;
                TouchNeck = true;
                NeckTime = 0;
                Mgr.me.AddMood("TouchNeck", neck.DisplayName);
                return;
            }
            // Promotion happens only after the stage's last neck is passed and the value is full.
            if (neck == null && StageValue >= stage.Value)
            {
                NextLevel();
            }
        }

        private void NextLevel()
        {
            if (NextStage == null)
            {
                // At the final stage, the value stays pinned at the stage maximum instead of
                // advancing.
                StageValue = CurStage.Value;
                return;
            }
            // Resetting NeckIndex and TouchNeck makes the new stage start before its first neck.
            StageIndex++;
            StageValue = 0;
            NeckIndex = 0;
            TouchNeck = false;
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, Mgr.me);
        }

        public float GetNeckCountdown()
        {
            GongStageNeck neck = CurNeck;
            if (neck == null || neck.NeckCountdown <= 0)
                return 0;
            // NeckCountdown is scaled by 600 seconds and compared with NeckTime from Step. For
            // example, countdown 2 and NeckTime 500 leave 700.
            return Mathf.Max(0, neck.NeckCountdown * 600f - NeckTime);
        }

        public bool CheckResource(g_emPracticeResourceType kind, float value)
        {
            switch (kind)
            {
                case g_emPracticeResourceType.Ling:
                    // Only Ling is checked; any other kind reports false.
                    return Mgr.me.LingV >= value;
            }
            return false;
        }

        /// <summary>
        /// 开始突破：给自己下突破命令
        /// </summary>
        public void BeginBroken()
        {
            // Any existing BrokenNeck command is removed before a new one is added at the npc's
            // own Key.
            Mgr.me.RemoveCommand("BrokenNeck", false);
            Mgr.me.AddCommand("BrokenNeck", Mgr.me.Key, null);
        }

        /// <summary>
        /// 突破结算：成功则越过瓶颈，失败加天谴并掉一些修为
        /// </summary>
        public void BrokenNeck(bool god)
        {
            GongStageNeck neck = CurNeck;
            if (neck == null)
                return;
            // A god breakthrough skips the roll; otherwise the chance is GetBrokenRate at the
            // npc's Key.
            if (god || World.RandomRate(GetBrokenRate(0, Mgr.me.Key)))
            {
                TouchNeck = false;
                NeckIndex++;
                FailedCount = 0;
                NeckTime = 0;
                StoryBroken = 0;
                DaoHang++;
                if (god)
                    GodCount++;
                Mgr.me.AddMood("BrokenNeckSucceed", neck.DisplayName);
                // If that was the stage's last neck and the value is already full, the stage
                // advances at once.
                if (CurNeck == null && StageValue >= CurStage.Value)
                    NextLevel();
                // Ascend runs after any promotion, and only for a god breakthrough.
                if (god)
                    Ascend();
            }
            else
            {
                // A failure raises FailedCount, which lifts the next chance by 0.1 per failure up
                // to 0.3, and adds 1 to Penalty, which lowers it by 0.01. StageValue also drops by
                // a tenth, for example from 620 to 558, so the npc must reach the neck again.
                FailedCount++;
                AddPenalty(1);
                StageValue *= 0.9f;
                TouchNeck = false;
                Mgr.me.AddMood("BrokenNeckFailed", neck.DisplayName);
            }
        }
        /// <summary>
        /// 飞升：肉身留作遗蜕(可供奉的建筑，记下飞升者)，人离开地图
        /// </summary>
        private void Ascend()
        {
            Npc me = Mgr.me;
            // The YiTui building uses the npc's Key and map, so it is created before
            // ChangeToCorpse and PickUp. Its helper records the npc's ID.
            BuildingThing yitui = ThingMgr.Instance.AddBuildingThing(me.Key, "YiTui", me.map, null, g_emThingDir.Down, Fight.g_emFightCamp.Player, null, true);
            ((BuildingHelperYiTui)yitui.Helper).NpcID = me.ID;
            me.ChangeToCorpse(true);
            me.PickUp();
        }
        #endregion

        #region 突破与修炼的影响
        public float GetBrokenRate(int kind, int key)
        {
            // The mood and pill factors multiply only the 0.5 base, and the other terms add. For
            // example, mood 1.0, pill 1.2, two failures, Penalty 3 and other terms 0 give
            // 0.5*1*1.2 + 0.2 - 0.03 = 0.77, which is then clamped to 0–1.
            float r = 0.5f * MindStateEffectBroken() * DanEffectBroken() + FengshuiEffectBroken() + ElementEffectBroken(key)
                + LingEffectBroken(key) + GetWeatherEffectBroken() + GetLightEffectBroken() + GetSeasonEffectBroken() + FailedEffectBroken(1)
                - GetPenalty() * 0.01f;
            return Mathf.Clamp01(r);
        }

        public float FailedEffectBroken(int n)
        {
            return Mathf.Min(FailedCount * 0.1f * n, 0.3f);
        }

        public float MindStateEffectBroken()
        {
            // A mood of 0 or below gives 0.5, 60 gives 1.0, and 120 or above gives 1.5.
            return Mathf.Clamp(0.5f + Mgr.MoodData.RealMoodValue / 120f, 0.5f, 1.5f);
        }

        public float MindStateEffectGold()
        {
            return MindStateEffectBroken();
        }

        public float DanEffectBroken()
        {
            return 1f + Mgr.GetProperty("BrokenNeckAddP");
        }

        public float FengshuiEffectBroken()
        {
            return Mgr.GetProperty("FengshuiBrokenAddV");
        }

        private g_emElementRelation ElementRelation(int key)
        {
            GongDef g = Gong;
            if (g == null || Mgr.me.map == null)
                return g_emElementRelation.None;
            // Compares the element at the given map key with the gong's element; no gong or no map
            // gives None.
            return GameDefine.CheckElementRelation(Mgr.me.map.GetElement(key), g.ElementKind);
        }

        public float ElementEffectBroken(int key)
        {
            var r = ElementRelation(key);
            return r == g_emElementRelation.Born ? 0.04f : (r == g_emElementRelation.Contrary ? -0.04f : 0f);
        }

        public float ElementEffectGold(int key)
        {
            var r = ElementRelation(key);
            // The same relations that add ±0.04 to the breakthrough chance instead scale gold
            // speed by 1.2 or 0.8.
            return r == g_emElementRelation.Born ? 1.2f : (r == g_emElementRelation.Contrary ? 0.8f : 1f);
        }

        public float LingEffectBroken(int key)
        {
            // The LingV to MaxLing ratio, clamped to 0–1, is worth up to 0.1; for example, 300 of
            // 600 adds 0.05. A MaxLing of 0 or less adds nothing and avoids dividing by zero.
            return Mgr.me.MaxLing <= 0 ? 0 : Mathf.Clamp01(Mgr.me.LingV / Mgr.me.MaxLing) * 0.1f;
        }

        public float BaseAbsorbEffectGold()
        {
            return Mgr.GetProperty("LingAbsorbSpeed");
        }

        public float GoldEffectSpeed(int key)
        {
            // For example, element 1.2, mood 1.0, weather 1, light 1.04 and season 1.06 give about
            // 1.32.
            return ElementEffectGold(key) * MindStateEffectGold() * WeatherEffectGold() * LightEffectGold() * SeasonEffectGold();
        }

        public float GetWeatherEffectBroken()
        {
            // This and the light and season variants turn a multiplier's distance from 1 into an
            // additive term a fifth that size; for example, light 1.04 adds 0.008.
            return (WeatherEffectGold() - 1f) * 0.2f;
        }

        public float WeatherEffectGold()
        {
            return 1f + GameEventMgr.Instance.GetCurDriver().PracticeAddp;
        }

        public float GetLightEffectBroken()
        {
            return (LightEffectGold() - 1f) * 0.2f;
        }

        public float LightEffectGold()
        {
            return Mgr.me.map != null && Mgr.me.map.IsInLight(Mgr.me.Key) ? 1.04f : 1f;
        }

        public float GetSeasonEffectBroken()
        {
            return (SeasonEffectGold() - 1f) * 0.2f;
        }

        public float SeasonEffectGold()
        {
            // None and -1 select the gong's element and the default step of 0.06.
            return Season2Practice(g_emElementKind.None, -1f);
        }

        /// <summary>
        /// 季节对修炼的影响：当季五行与功法相同加快，相克减慢；element为None用功法的五行
        /// </summary>
        public float Season2Practice(g_emElementKind element, float v)
        {
            if (element == g_emElementKind.None && Gong != null)
                element = Gong.ElementKind;
            if (element == g_emElementKind.None || Mgr.me.world == null)
                return 1f;
            g_emElementKind season = g_emElementKind.None;
            // Each of the four seasons maps to one element; any other value leaves None.
            switch (Mgr.me.world.Weather.GetSeason())
            {
                case g_emSeason.Spring: season = g_emElementKind.Mu; break;
                case g_emSeason.Summer: season = g_emElementKind.Huo; break;
                case g_emSeason.Autumn: season = g_emElementKind.Jin; break;
                case g_emSeason.Winter: season = g_emElementKind.Shui; break;
            }
            // With v -1, a Same or Born relation gives 1.06 and Contrary gives 0.94; with v 0.1,
            // they give 1.1 and 0.9.
            float k = v < 0 ? 0.06f : v;
            var r = GameDefine.CheckElementRelation(season, element);
            if (r == g_emElementRelation.Same || r == g_emElementRelation.Born)
                return 1f + k;
            if (r == g_emElementRelation.Contrary)
                return 1f - k;
            return 1f;
        }

        public float GetFiveBaseEfficiency()
        {
            // For example, Physique, Perception and Intelligence summing to 15 with Potential 1.2
            // give 0.5 + 15/30*1.2 = 1.1.
            return 0.5f + (Mgr.Physique + Mgr.Perception + Mgr.Intelligence) / 30f * Potential;
        }

        public float GetMasterEffect()
        {
            Npc master = Master;
            if (master == null)
                return 0;
            // Adds 0.05 per step of the master's stage level enum value; no master gives 0.
            return 0.05f * (int)master.PropertyMgr.Practice.GongStateLevel;
        }

        public float GetPenalty()
        {
            return Penalty;
        }

        public void AddPenalty(float v)
        {
            // Penalty never drops below 0.
            Penalty = Mathf.Max(0, Penalty + v);
        }

        public bool HaveCloud()
        {
            // Requires both a non-zero ID and a FaBao found for it.
            return JieCloudID != 0 && Fight.FightMgr.Instance.FabaoMgr.GetFaBao(JieCloudID) != null;
        }

        public void SetBehavourKind(g_emPracticeBehaviourKind kind)
        {
            BehaviourKind = kind;
        }

        public void ChangeMode(g_emPracticeBehaviourKind kind)
        {
            PracticeMode = kind;
            // Unlike SetBehavourKind, changing the mode raises NpcPracticeChange.
            EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, Mgr.me);
        }
        #endregion

        #region 入门 师徒
        /// <summary>
        /// 选好功法(或师父)后等待入门
        /// </summary>
        public void PreApprentice(string gong, Npc master = null)
        {
            // With a master, only PreMasterID is set and the master gets a ReceiveApprentice
            // command; gong is ignored and no job starts.
            if (master != null)
            {
                PreMasterID = master.ID;
                master.AddCommand("ReceiveApprentice", Mgr.me);
                return;
            }
            PreGongName = gong;
            // Without a master, the chosen gong is stored for Up2Disciple and JobPracticeFeeling
            // starts at once.
            Mgr.me.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobPracticeFeeling", null));
        }

        public bool IsWaitReceive()
        {
            // True while a master request from PreApprentice is pending; Apprentice and
            // CancelApprentice clear it.
            return PreMasterID > 0;
        }

        public void CancelApprentice()
        {
            Npc master = ThingMgr.Instance.FindThingByID(PreMasterID) as Npc;
            if (master != null)
                master.RemoveCommand("ReceiveApprentice");
            PreMasterID = 0;
        }

        /// <summary>
        /// 成为内门弟子，习得所选功法
        /// </summary>
        public void Up2Disciple()
        {
            // If PreGongName finds no gong, a random one is used; if neither gives a gong, nothing
            // changes.
            GongDef g = PracticeMgr.Instance.GetGongDef(PreGongName);
            if (g == null)
                g = PracticeMgr.Instance.RandomGongDef();
            if (g == null)
                return;
            GongName = g.Name;
            PreGongName = null;
            // The new gong starts at its first stage, with no practice and no neck reached.
            StageIndex = 0;
            StageValue = 0;
            NeckIndex = 0;
            TouchNeck = false;
            Mgr.me.ChangeRank(g_emNpcRank.Disciple);
            // Only player-owned npcs that are not visitors are counted as school disciples.
            if (Mgr.me.IsPlayerThing && !Mgr.me.IsVistor)
                SchoolMgr.Instance.AddDiscipleCount(Mgr.me);
        }

        public Npc Master
        {
            // Looked up by ID on every read; an ID of 0 or below means no master.
            get { return MasterID > 0 ? ThingMgr.Instance.FindThingByID(MasterID) as Npc : null; }
        }

        public void Apprentice(Npc master)
        {
            MasterID = master.ID;
            PreMasterID = 0;
            // The rank is one deeper than the master's; for example, a master of rank 2 makes this
            // npc rank 3.
            MasterRank = master.PropertyMgr.Practice.MasterRank + 1;
            Mgr.RelationData.AddRelationShip(master, "Master");
        }

        public void ReceiveApprentice(Npc target)
        {
            // ApprenticeList holds each ID once, but the relationship is added on every call.
            if (!ApprenticeList.Contains(target.ID))
                ApprenticeList.Add(target.ID);
            Mgr.RelationData.AddRelationShip(target, "Apprentice");
        }
        #endregion

        #region 参悟 秘籍
        public void AddTreeExp(float v, bool msg = true)
        {
            if (Gong == null)
                return;
            // TreeExpAddP scales gains and losses alike; for example, v 100 with 0.5 adds 150. The
            // total never goes below 0.
            TreeExp = Mathf.Max(0, TreeExp + v * (1f + Mgr.GetProperty("TreeExpAddP")));
            // Activation needs the difficulty-1 amount of 1000 and stays on until RefuseTreeActive
            // clears it.
            if (!TreeActived && TreeExp >= GetTreeExpNeed(1))
            {
                TreeActived = true;
            }
        }

        public void RefuseTreeActive()
        {
            TreeActived = false;
        }

        public float GetTreeExpNeed(int difficulty)
        {
            // The cost grows with the square of difficulty, and anything below 1 counts as 1:
            // difficulty 3 needs 9000, and 0 needs 1000.
            return 1000f * Mathf.Max(1, difficulty) * Mathf.Max(1, difficulty);
        }

        public float GetTreeExpNeed(NpcSkillTreeDef unit)
        {
            EsotericaData data = EsotericaMgr.Instance.GetSysEsoterica(unit.Esoteriac);
            // The esoterica's Difficulty takes precedence; a unit without one uses its Level.
            return GetTreeExpNeed(data == null ? unit.Level : data.Difficulty);
        }

        public int GetDaoHang()
        {
            return DaoHang;
        }

        public bool CheckDaoHang(int difficulty)
        {
            // For example, difficulty 3 needs DaoHang 10, and difficulty 1 or less needs 0.
            return DaoHang >= (difficulty - 1) * 5;
        }

        /// <summary>
        /// 0已学会，负数不能学(-1互斥 -2前置未学 -3境界不够 -4道行不够 -5参悟值不够)，1可以学
        /// </summary>
        public int CheckTreeUnitCanLearn(string name, bool ignoreexp)
        {
            // Checks run in order and the first failure decides the code, so a unit failing
            // several checks reports only the earliest.
            if (LearnedTree.Contains(name))
                return 0;
            NpcSkillTreeDef unit = PracticeMgr.Instance.SkillTree.GetDef(name);
            // A name missing from the skill tree reports -2, the same code as a missing
            // prerequisite.
            if (unit == null)
                return -2;
            if (unit.MutexUnit != null && unit.MutexUnit.Exists(m => LearnedTree.Contains(m)))
                return -1;
            if (unit.Need != null && !unit.Need.TrueForAll(m => LearnedTree.Contains(m)))
                return -2;
            // For example, a unit of Level 3 needs a stage level enum value of at least 2.
            if (unit.Level > (int)GongStateLevel + 1)
                return -3;
            EsotericaData data = EsotericaMgr.Instance.GetSysEsoterica(unit.Esoteriac);
            if (data != null && !CheckDaoHang(data.Difficulty))
                return -4;
            if (!ignoreexp && TreeExp < GetTreeExpNeed(unit))
                return -5;
            return 1;
        }

        public string GetTreeUnitCanLearnString(string name)
        {
            switch (CheckTreeUnitCanLearn(name, false))
            {
                case -1: return TFMgr.Get("与已参悟的领悟不能共存");
                case -2: return TFMgr.Get("需要先参悟前置领悟");
                case -3: return TFMgr.Get("境界不足");
                case -4: return TFMgr.Get("道行不足");
                case -5: return TFMgr.Get("参悟值不足");
            }
            return string.Empty;
        }

        /// <summary>
        /// costrate scales the price, so a difficulty-2 unit at 0.5 costs 2000; if TreeExp is
        /// short, nothing happens.
        /// </summary>
        public void LearnTreeNode(NpcSkillTreeDef unit, float costrate, bool msg)
        {
            if (TreeExp < GetTreeExpNeed(unit) * costrate)
                return;
            TreeExp -= GetTreeExpNeed(unit) * costrate;
            LearnedTree.Add(unit.Name);
            if (!string.IsNullOrEmpty(unit.Esoteriac))
            {
                EsotericaData data = EsotericaMgr.Instance.GetSysEsoterica(unit.Esoteriac);
                DaoHang += data.Difficulty;
                LearnEsoterica(data.Name, msg);
            }
        }

        public void LearnTreeSkillNode(g_emNpcSkillType skill, int lv)
        {
            int cur = Mgr.SkillData.GetSkillLevel(skill);
            // The cost rises one difficulty step per five skill levels. At level 7, (7+1)/5 = 1.6
            // rounds up to 2, giving 4000, which falls to 2840 for love 1 or 1320 for love 2.
            float exp = GetTreeExpNeed((int)Mathf.Ceil((cur + 1) / 5.0f));
            int love = Mgr.SkillData.GetSkillLove(skill);
            if (love == 1)
                exp *= 0.71f;
            if (love == 2)
                exp *= 0.33f;
            // Unlike LearnTreeNode, this charges even when TreeExp is short, flooring it at 0.
            TreeExp = Mathf.Max(0, TreeExp - exp);
            Mgr.SkillData.AddSkillBaseLevel(skill, lv, true);
        }

        /// <summary>
        /// 领悟装备着的秘籍，秘籍本身消耗掉
        /// </summary>
        public void LearnTreeEquptNode(ItemThing thing)
        {
            EsotericaData data = EsotericaMgr.Instance.GetEsoterica(thing.EsotericaID);
            if (data == null)
                return;
            TreeExp = Mathf.Max(0, TreeExp - GetTreeExpNeed(data.Difficulty));
            DaoHang += data.Difficulty;
            LearnEsoterica(data.Name, true);
            // The item is unequipped before being removed from the world.
            Mgr.me.Equip.UnEquipItem(thing, false);
            ThingMgr.Instance.RemoveThing(thing, false, false);
        }

        private void LearnEsoterica(string id, bool msg)
        {
            // Known ids are skipped, so through this method EsotericaFinish runs at most once per
            // id.
            if (EsotericaList.Contains(id))
                return;
            EsotericaMgr.Instance.EsotericaFinish(Mgr.me, id, msg);
            EsotericaList.Add(id);
        }

        /// <summary>
        /// 师父传授：参悟经验消耗减半，不足时返回-1
        /// </summary>
        public float GetTeachNeed(string id)
        {
            EsotericaData data = EsotericaMgr.Instance.GetSysEsoterica(id);
            if (data == null || !CanBeTeach(id))
                return -1;
            // For example, difficulty 2 costs 2000 instead of 4000.
            return GetTreeExpNeed(data.Difficulty) / 2f;
        }

        public void LearnByTeach(string id)
        {
            float need = GetTeachNeed(id);
            if (need < 0 || TreeExp < need)
                return;
            TreeExp -= need;
            // DaoHang grows by the esoterica's difficulty, as with tree learning.
            DaoHang += EsotericaMgr.Instance.GetSysEsoterica(id).Difficulty;
            LearnEsoterica(id, true);
        }

        public bool LearnedEsoterical(string id)
        {
            return EsotericaList.Contains(id);
        }

        public bool CheckIsLearnedEsoteric(string name)
        {
            return EsotericaList.Contains(name);
        }

        public bool CanBeTeach(string id)
        {
            return !EsotericaList.Contains(id) && EsotericaMgr.Instance.CanLearnEsoterica(id, Mgr.me);
        }

        public string GetRandomLearnedEsoterica()
        {
            if (EsotericaList.Count == 0)
                return null;
            return EsotericaList[World.RandomRange(0, EsotericaList.Count)];
        }

        /// <summary>
        /// 参悟装备着的秘籍，参悟满时学会并返回true
        /// </summary>
        public bool AddEsotericaExp(float v, Npc npc, g_emEsotericaType type)
        {
            ItemThing item = npc.Equip.GetEquip(g_emEquipType.Esoterica);
            // True means there is nothing left to study: no esoterica is equipped, it is unknown,
            // or it is already learned.
            if (item == null || !item.IsEsoterica)
                return true;
            EsotericaData data = EsotericaMgr.Instance.GetEsoterica(item.EsotericaID);
            if (data == null || EsotericaList.Contains(data.Name))
                return true;
            float cur;
            // Progress is kept in the esoterica's NpcExp map keyed by npc ID, not in this object.
            data.NpcExp.TryGetValue(npc.ID, out cur);
            // Gains scale with GetFiveBaseEfficiency; for example, 10 at efficiency 1.1 adds 11.
            cur += v * GetFiveBaseEfficiency();
            data.NpcExp[npc.ID] = cur;
            if (cur < data.Exp)
                return false;
            LearnEsoterica(data.Name, true);
            npc.Equip.UnEquipItem(item);
            return true;
        }

        public bool CheckMagic(string name)
        {
            return Magics.Contains(name);
        }

        public void AddMagic(string name)
        {
            if (!Magics.Contains(name))
                Magics.Add(name);
        }

        public void LearnSpell(string name)
        {
            if (!Spells.Contains(name))
                Spells.Add(name);
        }

        public void LearnDanFormulas(string name)
        {
            if (!DanFormulas.Contains(name))
                DanFormulas.Add(name);
        }
        #endregion

        public void Step(float dt)
        {
            // Time toward the neck countdown accrues only while stuck at a neck whose countdown is
            // positive.
            if (TouchNeck && CurNeck != null && CurNeck.NeckCountdown > 0)
            {
                NeckTime += dt;
            }
        }
    }
}
