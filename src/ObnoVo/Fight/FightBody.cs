/*
 * Holds the combat state of a character or building: camp, target, skill cooldowns, the queued and
 * current cast, and the fabao it has out. Init binds it to its Thing and registers it with
 * FightMgr once it has a camp; SetCamp, OnPickUp and OnPutDown keep that registration in step
 * through m_bAdded. Timers are saved as end times on the world clock and read back as seconds
 * left. Targets come from FightMgr's bodies of the opposing camps, and a cast flows CastSkill,
 * CheckSkillCast, GetSkillCastTarget, OnSkillCast.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo.Fight
{
    /// <summary>
    /// 人物(或建筑)的战斗体：阵营、目标、战技与冷却、待施放的技能、出战的法宝
    /// 计时量(逃跑、攻击欲望、撤退等待)记为结束时刻，读的时候换算成剩余秒数
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FightBody : IFaBaoTarget
    {
        [JsonProperty] public g_emFightBodyType BodyType;
        [JsonProperty] public g_emFightCamp Camp = g_emFightCamp.None;
        [JsonProperty] public float WarningRange = 5f;
        [JsonProperty] public bool IsAttacker;
        [JsonProperty] public bool AutoNext = true;
        [JsonProperty] public bool CantStop;
        [JsonProperty] public string NormalAttack = "NormalAttack";
        /// <summary>
        /// Skill name to the world time of its last cast; a skill absent from it never gets a
        /// cooldown here.
        /// </summary>
        [JsonProperty] public Dictionary<string, float> Skills = new Dictionary<string, float>();
        [JsonProperty] public int LastHit;
        [JsonProperty] public int FabaoID;
        /// <summary>
        /// Saved in place of m_Target, which isn't serialized; Target resolves it again after a
        /// load and caches it.
        /// </summary>
        [JsonProperty] private int TargetID;
        /// <summary>
        /// End times on World.TolSecond, not durations, so nothing has to count them down each
        /// frame.
        /// </summary>
        [JsonProperty] private float m_fRunAwayEnd;
        [JsonProperty] private float m_fAttackTimeEnd;
        [JsonProperty] private float m_fAttackWaitEnd;

        public SkillCastData WaitCast;
        public SkillCastData Casting;

        public Thing BindThing { get; private set; }
        public Npc Npc { get { return BindThing as Npc; } }
        public bool IsFighting { get; private set; }
        public int FB_LockCount { get; set; }

        private Thing m_Target;
        /// <summary>
        /// True while registered with FightMgr; stops Init and OnPutDown from adding the body
        /// twice.
        /// </summary>
        private bool m_bAdded;

        private static float Now
        {
            get { return World.Instance == null ? 0 : World.Instance.TolSecond; }
        }

        public float RunAway
        {
            // At Now 100, setting 5 stores 105; it reads 2 at 103 and 0 from 105 on, never
            // negative.
            get { return Mathf.Max(0, m_fRunAwayEnd - Now); }
            set { m_fRunAwayEnd = Now + value; }
        }

        public float AttackTime
        {
            get { return Mathf.Max(0, m_fAttackTimeEnd - Now); }
            set { m_fAttackTimeEnd = Now + value; }
        }

        public float AttackWait
        {
            get { return Mathf.Max(0, m_fAttackWaitEnd - Now); }
            set { m_fAttackWaitEnd = Now + value; }
        }

        public Thing Target
        {
            get
            {
                if (m_Target == null && TargetID > 0)
                    m_Target = ThingMgr.Instance.FindThingByID(TargetID);
                return m_Target;
            }
        }

        public void Init(Thing thing, g_emFightBodyType type)
        {
            BindThing = thing;
            BodyType = type;
            // A body with no camp stays unregistered until SetCamp.
            if (!m_bAdded && Camp != g_emFightCamp.None)
            {
                FightMgr.Instance.AddFightBody(this);
                m_bAdded = true;
            }
        }

        public void SetCamp(g_emFightCamp camp, bool force)
        {
            if (m_bAdded)
            {
                // Same camp without force does nothing; otherwise the body is removed and re-added
                // so FightMgr files it under the new camp. An unregistered body is added even for
                // camp None.
                if (camp == Camp && !force)
                    return;
                FightMgr.Instance.RemoveFightBody(this);
            }
            Camp = camp;
            FightMgr.Instance.AddFightBody(this);
            m_bAdded = true;
        }

        public void SetWarningRange(float r)
        {
            WarningRange = r;
        }

        public void SetTarget(Thing t)
        {
            m_Target = t;
            TargetID = t == null ? 0 : t.ID;
        }

        public void SetNormalAttack(string skill)
        {
            NormalAttack = string.IsNullOrEmpty(skill) ? "NormalAttack" : skill;
        }

        public void SetLastHit(Npc npc)
        {
            LastHit = npc == null ? 0 : npc.ID;
        }

        public void AddSkill(string skill)
        {
            // A new skill starts at -99999 so its first cooldown check passes.
            if (!string.IsNullOrEmpty(skill) && !Skills.ContainsKey(skill))
                Skills[skill] = -99999f;
        }

        #region 战斗
        /// <summary>
        /// 开始战斗：装备了攻击法宝且能施法就放出法宝
        /// </summary>
        public void FightBegin()
        {
            IsFighting = true;
            Npc npc = Npc;
            // Nothing is sent when a fabao is already out, the body isn't an npc, or it can't do
            // magic; only an equipped attack fabao goes out.
            if (npc == null || FabaoID != 0 || !npc.CanDoMagic())
                return;
            ItemThing fabao = npc.Equip.GetEquip(g_emEquipType.AtkFabao);
            if (fabao != null)
            {
                FabaoID = FightMgr.Instance.FabaoMgr.CreateFaBao(fabao, npc).ID;
            }
        }

        public void FightEnd()
        {
            IsFighting = false;
            WaitCast = null;
            Casting = null;
            SetTarget(null);
            RecallFaBao(false);
        }

        public void InterruptFight()
        {
            if (!IsFighting)
                return;
            Npc npc = Npc;
            if (npc != null)
                npc.JobEngine.InterruptJob();
            FightEnd();
        }

        public void RecallFaBao(bool now)
        {
            if (FabaoID == 0)
                return;
            FabaoBase fb = FightMgr.Instance.FabaoMgr.GetFaBao(FabaoID);
            if (fb != null)
                fb.Recall(now);
            // A slow recall keeps FabaoID, to be cleared through RemoveFabaoID; it is cleared here
            // only for an immediate recall or a fabao that no longer exists.
            if (now || fb == null)
                FabaoID = 0;
        }

        public void RemoveFabaoID(int id)
        {
            if (FabaoID == id)
                FabaoID = 0;
        }

        private List<g_emFightCamp> EnemyCamps()
        {
            List<g_emFightCamp> camps = new List<g_emFightCamp>();
            // Player and Friend fight NPC and Enemy; every other camp, None included, fights
            // Player and Friend.
            if (Camp == g_emFightCamp.Player || Camp == g_emFightCamp.Friend)
            {
                camps.Add(g_emFightCamp.NPC);
                camps.Add(g_emFightCamp.Enemy);
            }
            else
            {
                camps.Add(g_emFightCamp.Player);
                camps.Add(g_emFightCamp.Friend);
            }
            return camps;
        }

        /// <summary>
        /// 找最近的可攻击目标
        /// </summary>
        public Thing FindNextTarget()
        {
            return FindTarget(Mathf.Max(WarningRange, FightDefine.FIGHTSKILL_ATTACKRANGE));
        }

        /// <summary>
        /// 敌方的进攻：等待(AttackWait)过后，进攻者在进攻时间内找全图最近的敌人，其余只在警戒范围内找
        /// </summary>
        public Thing FindAttackTarget()
        {
            // Only an idle Enemy-camp body with both the attack wait and run-away timers expired
            // searches; an attacker within its attack time searches the whole map.
            if (Camp != g_emFightCamp.Enemy || IsFighting || AttackWait > 0 || RunAway > 0)
                return null;
            return FindTarget(IsAttacker && AttackTime > 0 ? float.MaxValue : WarningRange);
        }

        private Thing FindTarget(float range)
        {
            if (BindThing == null)
                return null;
            Thing best = null;
            float bestd = float.MaxValue;
            foreach (var camp in EnemyCamps())
            {
                // Self and bodies failing FB_IsVaild are skipped; since && binds before ||, the
                // Normal-or-Demon health test applies only to npc bodies.
                foreach (FightBody fb in FightMgr.Instance.GetFightBodyByRadius(camp, BindThing.ViewPos, range))
                {
                    // 倒地的人不再自动当作目标，要杀须另下令
                    if (fb == this || !fb.FB_IsVaild(Npc) || fb.Npc != null && fb.Npc.HealthState != g_emNpcHealthState.Normal && fb.Npc.HealthState != g_emNpcHealthState.Demon)
                        continue;
                    // Squared distance on Pos keeps the order without a square root, though the
                    // radius query uses ViewPos; ties keep the first found.
                    float d = (fb.BindThing.Pos - BindThing.Pos).sqrMagnitude;
                    if (d < bestd)
                    {
                        bestd = d;
                        best = fb.BindThing;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// 要施放技能：排进等待
        /// </summary>
        public void CastSkill(string skill, Thing who, int key)
        {
            WaitCast = new SkillCastData() { Skill = skill, Thing = who, TargetKey = key };
        }

        /// <summary>
        /// 冷却已好、灵气够才能放
        /// </summary>
        public bool CheckSkillCast(SkillCastData wait)
        {
            FightSkillDef def = FightMgr.Instance.GetSkillDef(wait.Skill);
            if (def == null)
                return false;
            float last;
            // A skill is still cooling while the time since its last cast is under FightMgr's
            // cooldown for this npc.
            if (Skills.TryGetValue(def.Name, out last) && Now - last < FightMgr.Instance.GetSkillCD(def, Npc))
                return false;
            // An npc's cost is scaled: LingCost 10 with a factor 0.8 needs LingV of at least 8.
            float cost = Npc == null ? def.LingCost : def.LingCost * Npc.GetProperty("NpcFight_SpellLingCostAddP");
            return BindThing.LingV >= cost;
        }

        /// <summary>
        /// 技能施放出去了：记下冷却起点
        /// </summary>
        public void OnSkillCast(string skill)
        {
            if (Skills.ContainsKey(skill))
                Skills[skill] = Now;
        }

        /// <summary>
        /// 技能的目标：自己、当前目标、指定的单位或点；返回单位(没有为null)，key为目标格
        /// </summary>
        public Thing GetSkillCastTarget(SkillCastData wait, out int key)
        {
            FightSkillDef def = FightMgr.Instance.GetSkillDef(wait.Skill);
            Thing t = null;
            // An unknown skill is aimed like a Target skill: the cast's thing, else the current
            // target.
            g_emFightSkillTargetType type = def == null ? g_emFightSkillTargetType.Target : FightDefine.SelectHelpers[def.SelectType].Type;
            switch (type)
            {
                case g_emFightSkillTargetType.Self:
                    t = BindThing;
                    break;
                case g_emFightSkillTargetType.Thing:
                case g_emFightSkillTargetType.Point:
                case g_emFightSkillTargetType.Area:
                    t = wait.Thing;
                    break;
                default:
                    t = wait.Thing != null ? wait.Thing : Target;
                    break;
            }
            // The key falls back from the chosen unit to TargetKey when positive, then to the
            // body's own key: a Point cast with no thing and TargetKey 1234 gives null and 1234.
            key = t != null ? t.Key : (wait.TargetKey > 0 ? wait.TargetKey : BindThing.Key);
            return t;
        }

        /// <summary>
        /// 被打：记下打手；有阵营的人没在战斗就还手
        /// </summary>
        public void OnBeReduceDamage(Thing from)
        {
            if (from != null && from != BindThing)
            {
                Npc npc = Npc, fromnpc = from as Npc;
                if (fromnpc != null)
                    LastHit = from.ID;
                // An idle npc with a camp that can act strikes back at a valid enemy npc;
                // otherwise the source becomes the target only if none is set.
                if (npc != null && fromnpc != null && !IsFighting && Camp != g_emFightCamp.None && npc.CanDoAction && npc.CheckEnemyVaild(fromnpc))
                    npc.FightWith(from);
                else if (Target == null)
                    SetTarget(from);
            }
        }

        public void OnPickUp()
        {
            if (m_bAdded)
            {
                FightMgr.Instance.RemoveFightBody(this);
                m_bAdded = false;
            }
            // A picked-up body leaves FightMgr and calls its fabao back at once.
            RecallFaBao(true);
        }

        public void OnPutDown()
        {
            if (!m_bAdded && Camp != g_emFightCamp.None)
            {
                FightMgr.Instance.AddFightBody(this);
                m_bAdded = true;
            }
        }
        #endregion

        #region IFaBaoTarget
        /// <summary>
        /// These read BindThing directly, so Init must have run first.
        /// </summary>
        public int FB_ID { get { return BindThing.ID; } }
        public int FB_Key { get { return BindThing.Key; } }
        public g_emFaBaoTargetType FB_Type { get { return g_emFaBaoTargetType.FightBody; } }
        public Vector3 FB_TargetPos { get { return BindThing.ViewPos; } }

        public float FB_TargetHeight
        {
            get { return Npc != null && Npc.IsFlying ? 1.5f : 0.5f; }
        }

        public bool FB_IsVaild(Npc from, bool checkmod = true)
        {
            if (BindThing == null || !BindThing.IsValid || BindThing.IsDeath || !BindThing.AtG)
                return false;
            // With checkmod and both sides npcs, the attacker's CheckEnemyVaild decides; otherwise
            // any valid, living body with AtG set passes.
            if (checkmod && from != null && Npc != null)
                return from.CheckEnemyVaild(Npc);
            return true;
        }

        /// <summary>
        /// 被法宝打中：按法宝威力扣血，伤到身体时再按法宝伤势表随机受伤
        /// </summary>
        public bool FB_BeHit(FabaoBase fabao)
        {
            bool hurt = BindThing.ReduceDamage(fabao.GetPower(), fabao.OwnerNpc, g_emElementKind.None, g_emDamageSource.None);
            // This makes the fabao's owner LastHit and may start a fight back; the random injury
            // follows only when hurt and still alive.
            OnBeReduceDamage(fabao.OwnerNpc);
            if (hurt && Npc != null && !Npc.IsDeath)
            {
                GameDefine.RandomDamage(Npc, FightMgr.Instance.GetFightDamages_Fabao(), 1f, fabao.FromItem.GetName());
            }
            return hurt;
        }
        #endregion
    }
}
