/*
 * Per-NPC skill table keyed by skill type, with entries created on demand by the setters. Readers
 * return 0 for a missing or banned skill. AddSkillExp turns experience into levels up to MaxLevel
 * and reports each level through the Mgr back-reference, which is not serialized and is reset by
 * NpcPropertyMgr.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 人物技能：等级、经验、兴趣(0无 1喜欢 2热爱)与禁用
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class NpcSkillData
    {
        [JsonObject(MemberSerialization.OptIn)]
        public class NpcSkillUnit
        {
            [JsonProperty] public g_emNpcSkillType Type;
            [JsonProperty] public int Level;
            [JsonProperty] public int AddLevel;
            [JsonProperty] public float Exp;
            [JsonProperty] public float ExpAddP;
            [JsonProperty] public int Love;
            [JsonProperty] public bool Ban;

            /// <summary>
            /// 升到下一级所需经验
            /// </summary>
            public float MaxExp
            {
                // Example: Level 0 needs 100, Level 3 needs 100*4^1.5 = 800.
                get { return 100f * Mathf.Pow(Level + 1, 1.5f); }
            }
        }

        public const int MaxLevel = 50;

        [JsonProperty] private Dictionary<g_emNpcSkillType, NpcSkillUnit> m_mapSkills = new Dictionary<g_emNpcSkillType, NpcSkillUnit>();

        /// <summary>
        /// Can be null; AddSkillExp then levels up without firing events.
        /// </summary>
        public NpcPropertyMgr Mgr;

        public NpcSkillData()
        {
        }

        public NpcSkillData(NpcPropertyMgr mgr)
        {
            Mgr = mgr;
        }

        public NpcSkillUnit GetSkill(g_emNpcSkillType type)
        {
            NpcSkillUnit unit;
            m_mapSkills.TryGetValue(type, out unit);
            return unit;
        }

        private NpcSkillUnit GetOrAdd(g_emNpcSkillType type)
        {
            NpcSkillUnit unit = GetSkill(type);
            if (unit == null)
            {
                unit = new NpcSkillUnit() { Type = type };
                m_mapSkills[type] = unit;
            }
            return unit;
        }

        /// <summary>
        /// 保证每种技能都有数据
        /// </summary>
        public void FixSkillData()
        {
            for (int i = 0; i < (int)g_emNpcSkillType.Count; i++)
            {
                GetOrAdd((g_emNpcSkillType)i);
            }
        }

        public int GetSkillLevel(g_emNpcSkillType type)
        {
            NpcSkillUnit unit = GetSkill(type);
            if (unit == null || unit.Ban)
                return 0;
            // AddLevel can be negative; the sum is clamped to 0 to MaxLevel.
            return Mathf.Clamp(unit.Level + unit.AddLevel, 0, MaxLevel);
        }

        public int GetSkillLove(g_emNpcSkillType type)
        {
            NpcSkillUnit unit = GetSkill(type);
            return unit == null || unit.Ban ? 0 : unit.Love;
        }

        /// <summary>
        /// x为等级，y为等级加上当前经验进度
        /// </summary>
        public Vector2 GetSkillEvaluate(g_emNpcSkillType type)
        {
            NpcSkillUnit unit = GetSkill(type);
            if (unit == null || unit.Ban)
                return Vector2.zero;
            float lv = GetSkillLevel(type);
            // Example: Level 3 with Exp 400 of 800 gives (3, 3.5); x includes AddLevel, while the
            // progress uses the base level's MaxExp.
            return new Vector2(lv, lv + Mathf.Clamp01(unit.Exp / unit.MaxExp));
        }

        public void BanSkill(g_emNpcSkillType type, bool ban)
        {
            GetOrAdd(type).Ban = ban;
        }

        public void AddSkillLove(g_emNpcSkillType type, int love, bool add = true)
        {
            NpcSkillUnit unit = GetOrAdd(type);
            // Love always stays between 0 and 2.
            unit.Love = Mathf.Clamp(add ? unit.Love + love : love, 0, 2);
        }

        public void AddSkillBaseLevel(g_emNpcSkillType type, int level, bool add = true)
        {
            NpcSkillUnit unit = GetOrAdd(type);
            unit.Level = Mathf.Clamp(add ? unit.Level + level : level, 0, MaxLevel);
        }

        public void AddSkillAddion(g_emNpcSkillType type, int level, float expaddp)
        {
            NpcSkillUnit unit = GetOrAdd(type);
            // Summed without clamping; the level cap applies only when read.
            unit.AddLevel += level;
            unit.ExpAddP += expaddp;
        }

        /// <summary>
        /// 加经验，兴趣越高涨得越快，满经验升级
        /// </summary>
        public void AddSkillExp(g_emNpcSkillType type, float exp)
        {
            NpcSkillUnit unit = GetOrAdd(type);
            if (unit.Ban || exp <= 0)
                return;
            // Example: ExpAddP 0.2 and Love 2 give a rate of 2.4, so 10 exp adds 24.
            float rate = 1f + unit.ExpAddP;
            if (unit.Love == 1)
                rate *= 1.5f;
            else if (unit.Love == 2)
                rate *= 2f;
            unit.Exp += exp * rate;
            // A loop so one large gain can cross several levels, firing an event for each.
            while (unit.Level < MaxLevel && unit.Exp >= unit.MaxExp)
            {
                unit.Exp -= unit.MaxExp;
                unit.Level++;
                if (Mgr != null && Mgr.me != null)
                {
                    EventMgr.Instance.EventTrigger(g_emEvent.NpcPropertyChange, Mgr.me, type.ToString());
                }
            }
            if (unit.Level >= MaxLevel)
            {
                // At MaxLevel the surplus is capped at the MaxExp of that level instead of
                // carrying on.
                unit.Exp = Mathf.Min(unit.Exp, unit.MaxExp);
            }
        }
    }
}
