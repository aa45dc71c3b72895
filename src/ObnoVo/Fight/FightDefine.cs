/*
 * Holds static combat tables and helpers used across fight code: target-selection modes, base and
 * display values for fabao properties, and hit sound paths per weapon kind. FitFightRelation
 * filters a candidate target by death, validity and camp. GetHitSound picks a random clip for a
 * weapon kind. GetSkillDesc builds a skill's tooltip from its definition, fetched through
 * FightMgr.Instance.SkillTemplate, together with its entry in SelectHelpers. The tables are
 * static, so their TFMgr.Get lookups run once when the type is initialized, not on each call.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ObnoVo.Fight
{
    public class FightDefine
    {
        /// <summary>
        /// Selection modes keyed by the string a skill stores as SelectType. GetSkillDesc indexes
        /// this map directly, so a SelectType missing here throws KeyNotFoundException. The manual
        /// modes carry no Con. In the automatic modes, Con(m, t) scores candidate t for caster m.
        /// AllNpc gives 1 only to targets valid for m's npc. LowLing and Nearest subtract from
        /// 999999 so that a lower value scores higher: ling 200 scores 999799 and ling 500 scores
        /// 999499. Targets that are neither fighting nor of the Wisdom race score 0.
        /// </summary>
        public static Dictionary<string, SelectHelper> SelectHelpers = new Dictionary<string, SelectHelper>()
        {
            {"Self", new SelectHelper() { Type = g_emFightSkillTargetType.Self, Desc = TFMgr.Get("自己")}},
            {"Target", new SelectHelper() { Type = g_emFightSkillTargetType.Target, Desc = TFMgr.Get("默认目标")}},
            {"SelectThing", new SelectHelper() { Type = g_emFightSkillTargetType.Thing, Desc =  TFMgr.Get("手选单位"), }},
            {"SelectPoint", new SelectHelper() { Type = g_emFightSkillTargetType.Point, Desc = TFMgr.Get("手选目标点"), }},
            {"SelectArea", new SelectHelper() { Type = g_emFightSkillTargetType.Area, Desc = TFMgr.Get("手选目标范围"), }},

            {"AllNpc", new SelectHelper(){Type = g_emFightSkillTargetType.AllNpc, Desc = TFMgr.Get("所有可见目标"), Con = (m, t) => { return t.FB_IsVaild(m.Npc) && (t.IsFighting || t.Npc?.Race.RaceType == g_emNpcRaceType.Wisdom) ? 1 : 0; }}},
            {"LowLing", new SelectHelper(){Type = g_emFightSkillTargetType.AutoThing, Desc = TFMgr.Get("灵气最低的目标"), Con = (m, t) => {return t.IsFighting || t.Npc.Race.RaceType == g_emNpcRaceType.Wisdom ? 999999 - t.BindThing.LingV : 0; }}},
            {"Nearest", new SelectHelper(){Type = g_emFightSkillTargetType.AutoThing, Desc = TFMgr.Get("距离最近的目标"), Con = (m, t) => { return t.IsFighting || t.Npc.Race.RaceType == g_emNpcRaceType.Wisdom ? 999999 - GridMgr.Inst.sqrDistance(m.BindThing.Key, t.BindThing.Key) : 0; }}},

        };

        /// <summary>
        /// One selection mode: the localized label shown in tooltips, the target type, and an
        /// optional scoring function that is null for the manual modes.
        /// </summary>
        public class SelectHelper
        {
            public String Desc;
            public g_emFightSkillTargetType Type;
            /// <summary>
            /// Scoring function that takes the caster's body first and the candidate's body second.
            /// </summary>
            public Func<FightBody, FightBody, float> Con;
        }

        public const float MISSILE_KEEPTIME = 60.0f;
        public const float FABAO_ATTACKRANGE = 50.0f;
        public const float FIGHTSKILL_ATTACKRANGE = 50.0f;
        public const int FABAO_BEATTCKCOUNT = 2;

        //战斗仙宠基础属性
        public static Dictionary<g_emFaBaoP, float> FightFaBaoBaseP = new Dictionary<g_emFaBaoP, float>()
        {
            {g_emFaBaoP.AttackPower, 30.0f},
            {g_emFaBaoP.LingRecover, 80.0f },
            {g_emFaBaoP.MaxLing, 350 },
            {g_emFaBaoP.FlySpeed, 8.0f },
            {g_emFaBaoP.RotSpeed, 120.0f },
            {g_emFaBaoP.KnockBackResistance, 0.5f },
            {g_emFaBaoP.KnockBackAddition, 0.5f },
            { g_emFaBaoP.TailLenght, 7.0f},
            { g_emFaBaoP.Scale, 1.0f},
            { g_emFaBaoP.AttackRate, 0.5f }
        };

        //飞行属性
        public static Dictionary<g_emFaBaoP, float> FlyFaBaoBaseP = new Dictionary<g_emFaBaoP, float>()
        {
            { g_emFaBaoP.Scale, 1.0f },
            { g_emFaBaoP.MoveSpeed, 1.0f }
        };

        //法宝属性
        public static Dictionary<g_emFaBaoP, float> TreasureFabaoBaseP = new Dictionary<g_emFaBaoP, float>()
        {
            { g_emFaBaoP.Scale, 1.0f }
        };

        //展示属性
        public static Dictionary<g_emFaBaoP, String> TxtFabaoP = new Dictionary<g_emFaBaoP, String>()
        {
            {g_emFaBaoP.AttackPower, TFMgr.Get("法宝威力 : {0:N0}")},
            {g_emFaBaoP.MaxLing, TFMgr.Get("灵气容量 : {0:N0}")},
            {g_emFaBaoP.LingRecover, TFMgr.Get("回灵速度 : {0:N1}/秒") },
            {g_emFaBaoP.FlySpeed, TFMgr.Get("飞行速度 : {0:N1}米/秒")},
            {g_emFaBaoP.RotSpeed, TFMgr.Get("转弯速度 : {0:N0}度/秒")},
            {g_emFaBaoP.AttackRate, TFMgr.Get("攻击间隔 : {0:N1}秒")},
            {g_emFaBaoP.KnockBackResistance, TFMgr.Get("击退抵抗 : {0:P0}")},
            {g_emFaBaoP.KnockBackAddition, TFMgr.Get("击退强度 : {0:P0}")},
            { g_emFaBaoP.Scale, TFMgr.Get("体积 : {0:P0}")},
            { g_emFaBaoP.TailLenght, TFMgr.Get("拖尾长度 : {0:N1}米")},
            { g_emFaBaoP.MoveSpeed, TFMgr.Get("飞行速度 : {0:P1}")}
        };

        /// <summary>
        /// Resource paths of hit clips for each weapon kind. GetHitSound picks one uniformly, so
        /// each of Glove's four entries has a 1 in 4 chance. Kinds absent from this map play no
        /// sound.
        /// </summary>
        public static Dictionary<g_emWeaponKind, string[]> WeaponHitSound = new Dictionary<g_emWeaponKind, string[]>()
        {
            {g_emWeaponKind.None, new string[] { "Sound/Fight/ks1", "Sound/Fight/ks2", "Sound/Fight/ks3" }},
            {g_emWeaponKind.Sword, new string[] { "Sound/Fight/dao1", "Sound/Fight/dao2", "Sound/Fight/dao3" }},
            {g_emWeaponKind.Spear, new string[] { "Sound/Fight/qiang1", "Sound/Fight/qiang2", "Sound/Fight/qiang3" }},
            {g_emWeaponKind.Glove, new string[] { "Sound/Fight/ks1", "Sound/Fight/ks2", "Sound/Fight/ks3", "Sound/Fight/shoutao1"}},
            {g_emWeaponKind.Double, new string[] { "Sound/Fight/chui1", "Sound/Fight/chui2", "Sound/Fight/chui3" }},
        };


        /// <summary>
        /// Checks whether t may be targeted by c's skill. Dead or invalid targets always fail.
        /// Enemy skills reject targets in c's own camp. Friendly skills reject targets in other
        /// camps, and also reject friendly bodies that are not fighting. Any other TargetCamp value
        /// accepts every live, valid target regardless of camp.
        /// </summary>
        public static bool FitFightRelation(Thing c, Thing t, FightSkillDef skill)
        {
            if(t.IsDeath || !t.IsValid)
            {
                return false;
            }

            if(skill.TargetCamp == g_emFightSkillTargetTeam.Enemy && c.Camp == t.Camp)
            {
                return false;
            }
            else if(skill.TargetCamp == g_emFightSkillTargetTeam.Friendly && c.Camp != t.Camp)
            {
                return false;
            }
            else if(skill.TargetCamp == g_emFightSkillTargetTeam.Friendly)
            {
                if(!t.FightBody.IsFighting)
                {
                    return false;
                }
            }
            return true;
        }

        public static String GetHitSound(g_emWeaponKind kind)
        {
            String[] sound = null;
            if(!WeaponHitSound.TryGetValue(kind, out sound))
            {
                return null;
            }

            // Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
            // Length - 1.
            return sound[UnityEngine.Random.Range(0, sound.Length)];
        }

        /// <summary>
        /// Builds tooltip text. With an npc, cost and cooldown are multiplied by 1 + property
        /// here, as GetSkillCD does.
        /// </summary>
        public static String GetSkillDesc(String name, Npc npc = null)
        {
            String desc = String.Empty;
            FightSkillDef def = FightMgr.Instance.SkillTemplate.GetDef(name);
            SelectHelper helper = SelectHelpers[def.SelectType];
            // The placeholders are filled out of order: {0} display name, {1} ling cost, {2}
            // cooldown, {3} selection label, {4} camp label. Any TargetCamp other than Friendly is
            // labeled as enemy. Example: CD 10 with NpcFight_SpellCoolDownAddP 0.2 shows 12.0.
            desc = String.Format(TFMgr.Get("{0}\n目标阵营：{4}\n目标类型：{3}\n消耗灵气：{1:N0}点\n施法间隔：{2:F1}秒\n"), def.DisplayName, npc == null ? def.LingCost : def.LingCost * (1 + npc.GetProperty("NpcFight_SpellLingCostAddP")), npc == null ? def.CD : def.CD * (1 + npc.GetProperty("NpcFight_SpellCoolDownAddP")), helper.Desc, (def.TargetCamp != g_emFightSkillTargetTeam.Friendly ? TFMgr.Get("敌方") : TFMgr.Get("友方")));
            // The radius and duration lines appear only when their values are positive.
            if (def.Radius > 0)
                desc += String.Format(TFMgr.Get("作用半径：{0:F1}米\n"), def.Radius);

            if (def.Value2 > 0)
                desc += String.Format(TFMgr.Get("持续时间：{0:F1}秒\n"), def.Value2);

            // Damage and Health amounts use F0 and are scaled by the npc's NpcFight_SpellPowerAddP
            // value itself, not by 1 plus it. The buff kinds show Value as a percent, so 0.25
            // reads 25%. A kind without a case adds no effect line.
            switch (def.Kind)
            {
                case g_emFightSkillKind.Damage:
                    desc += String.Format(TFMgr.Get("对目标造成{0:F0}点灵气伤害"), def.Value * (npc == null ? 1.0f : npc.GetProperty("NpcFight_SpellPowerAddP")));
                    break;
                case g_emFightSkillKind.Fabao:
                    desc += String.Format(TFMgr.Get("增强法宝威力{0:P0}"), def.Value);
                    break;
                case g_emFightSkillKind.Health:
                    desc += String.Format(TFMgr.Get("回复目标{0:F0}点灵气"), def.Value * (npc == null ? 1.0f : npc.GetProperty("NpcFight_SpellPowerAddP")));
                    break;
                case g_emFightSkillKind.Sheild:
                    desc += String.Format(TFMgr.Get("提高护体金光强度{0:P0}"), def.Value);
                    break;
                case g_emFightSkillKind.Skill:
                    desc += String.Format(TFMgr.Get("强化术法伤害{0:P0}"), def.Value);
                    break;
            }

            return desc;
        }
    }
}
