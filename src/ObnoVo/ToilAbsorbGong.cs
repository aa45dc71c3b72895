/*
 * Runs one spell cast by `npc` on a target NPC as a single toil step. `OnEnterToil` loads the
 * spell definition named by the command's `WorkParam3`, tags both NPCs with special flags and pays
 * the spell's costs. `OnStepToil` then applies, each frame, the effect selected by
 * `Job.CMD.def.Param`, and sets progress and the end of the toil. `OnLeaveToil` removes the same
 * flag counts and any property bonus that `OnEnterToil` added, then records moods, school data and
 * achievement counters. Only `targetid` and `param` are serialized, so `OnAfterLoad` rebuilds the
 * target and spell references from them and from the command.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Modifier;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// Uses opt-in JSON serialization, so only the fields marked `JsonProperty` go into a save. The
    /// target NPC and the spell definition live only in memory and are rebuilt after loading.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilAbsorbGong : ToilBase
    {
        // 存档
        [JsonProperty]
        private int targetid;

        /// <summary>
        /// Holds a different value depending on the spell. For Param 5 it is the recovery bonus
        /// added on enter and subtracted on leave. For Param 4 it is the time accumulated toward
        /// the next cycle. Because it is saved, a loaded toil subtracts the same bonus and resumes
        /// the same cycle timer.
        /// </summary>
        [JsonProperty]
        private float param;

        // 内存数据
        private Npc target = null;
        private MagicDef magic = null;

        /// <summary>
        /// Parameterless constructor used when the toil is built from saved data. The target is
        /// then restored later in `OnAfterLoad`.
        /// </summary>
        public ToilAbsorbGong()
        {
        }

        /// <summary>
        /// Stores both the reference and its ID, so the target can be found again after a save and
        /// load.
        /// </summary>
        public ToilAbsorbGong(Npc t)
        {
            target = t;
            targetid = t.ID;
        }

        /// <summary>
        /// Restores in-memory state after deserialization. It looks up the target by its saved ID
        /// and the spell by the name in the command's `WorkParam3`.
        /// </summary>
        protected override void OnAfterLoad(SL_Toil data)
        {
            // A `targetid` of 0 or less leaves `target` null. In that case `OnStepToil` ends the
            // toil on its first step, through the invalid-target check.
            if (targetid > 0) target = ThingMgr.Instance.FindThingByID(targetid) as Npc;
            magic = PracticeMgr.Instance.GetMagicDef(Job.CMD.WorkParam3 as string);

            if (target != null)
            {
                // Re-links the target's `WantSee` command and its caster, in the same way
                // `OnEnterToil` does when the toil first starts.
                target.WantSee = Job.CMD as CommandCanSeeBase;
                target.WantSee.Caster = npc;
            }
        }

        /// <summary>
        /// Chooses the animation in order of priority: the spell's own animation if it has one,
        /// otherwise `"dazuo"` when there is no target, otherwise `"chuangong1"`.
        /// </summary>
        public override string ToilAnimation
        {
            get
            {
                if (magic != null && !string.IsNullOrEmpty(magic.Ani)) return magic.Ani;

                if (target == null) return "dazuo";

                return "chuangong1";
            }
        }

        /// <summary>
        /// Runs the cast setup in this order. First it applies the Param 5 bonus and the special
        /// flags. Next it checks and pays the costs, adds the school scores, and links `WantSee`.
        /// Last it plays the animation.
        /// </summary>
        protected override void OnEnterToil(KStateQUnit unit)
        {
            // The spell name must be in `WorkParam3`, and the definition must resolve. Most later
            // steps read `magic` without a null check.
            GException.G_Assert(Job.CMD.WorkParam3 != null);
            magic = PracticeMgr.Instance.GetMagicDef(Job.CMD.WorkParam3 as string);
            GException.G_Assert(magic != null);

            // Example: with `MaxLing` 10000, k = min(100, 50) = 50, so `param` = 0.5 + 0.05 × 50 =
            // 3.0. The cap of 100 on k keeps `param` at no more than 5.5.
            if (Job.CMD.def.Param == 5) // 治疗魔伤增幅
            {
                // 0.5+(100*0.05)=5.5
                float k = Mathf.Min(100, npc.MaxLing * 0.005f);
                param = 0.5f + 0.05f * k;
                target.PropertyMgr.ModifierProperty("MagicDamageRecoveryPowerAddV", param);
            }
            // These flags are added before the cost check, so they are set even when the cast
            // fails. `OnLeaveToil` subtracts the same counts: 1 for `FLAG_NONEED`, 1 for
            // `FLAG_NOCOMMUNICATE`, 2 for `LostEye`, and 1 for `FLAG_MAGICING` on a target other
            // than the caster.
            target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED, 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.AddSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);

            // `FLAG_MAGICING` goes only on a target other than the caster. The same check guards
            // its removal in `OnLeaveToil`.
            if (target != npc)
            {
                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING, 1);
            }

            // The cost check fails if any one resource is short: current ling, remaining lifespan
            // (`MaxAge - Age`) or the current stage value. Example: `MaxAge` 120 and `Age` 100
            // leave 20, so a `CostAge` of 30 fails. A failed cast ends the toil at once with
            // `m_bDid` false and takes no cost.
            if (npc.LingV < magic.CostLing ||
                (npc.MaxAge - npc.Age) < magic.CostAge ||
                npc.PropertyMgr.Practice.StageValue < magic.CostGong)
            {
                m_bDid = false;
                unit.IsFinished = true;
                return;
            }
            // Deducts the costs only after all three checks pass, so a failed cast takes nothing.
            npc.AddLing(-magic.CostLing);
            npc.PropertyMgr.AddMaxAge(-magic.CostAge);
            npc.PropertyMgr.Practice.AddPractice(-magic.CostGong);
            npc.PropertyMgr.Practice.AddPenalty(magic.Penalty);

            // Every cast that passes the cost check adjusts all three school scores by the spell's
            // configured amounts. Those amounts can be negative.
            SchoolMgr.Instance.BaseScore += magic.ScoreBase;
            SchoolMgr.Instance.BadScore += magic.ScoreBad;
            SchoolMgr.Instance.GoodScore += magic.ScoreGood;

            npc.view.Face2Pos(target.ViewPos);

            // Links the command, which can be seen, to the target and records the caster on it.
            // `OnLeaveToil` clears both when `WantSee` is set.
            target.WantSee = Job.CMD as CommandCanSeeBase;
            target.WantSee.Caster = npc;

            // 施法动作
            if (magic != null && !string.IsNullOrEmpty(magic.Ani))
            {
                // workloop
                npc.PlayAnimation(magic.Ani, true);
            }
        }

        /// <summary>
        /// Returns the gain multiplier for practice and tree experience in Params 1, 2, 3 and 12.
        /// The multiplier is 1 unless the caster's room has a fengshui rank at or above `Funny`. In
        /// that case rank `Bad` gives 1.1, `VeryBad` gives 1.2 and `Worst` gives 1.5, and any other
        /// rank keeps 1.
        /// </summary>
        private float GetAddP()
        {
            float addp = 1f;
            if (npc.AtRoom != null && npc.AtRoom.FengShui >= g_emFengshuiRank.Funny)
            {
                g_emFengshuiRank tl = npc.AtRoom.FengShui;
                if (tl == g_emFengshuiRank.Bad) addp = 1.1f;
                if (tl == g_emFengshuiRank.VeryBad) addp = 1.2f;
                if (tl == g_emFengshuiRank.Worst) addp = 1.5f;
            }

            return addp;
        }

        /// <summary>
        /// Runs once per frame. `bend` marks that the cast has finished its work, which ends the
        /// toil with `m_bDid` true. The timed spells compare `unit.keeptime` with `magic.Param1` as
        /// the cast duration, and report `keeptime / Param1` as progress.
        /// </summary>
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            bool bend = false;
            bool btean = false;

            // The toil ends if the target is missing or invalid. It also ends on a dead target,
            // except for the spells whose Param equals `m23`, `m24` or `m25`, which may act on the
            // dead.
            if (target == null || !target.IsValid ||
                (Job.CMD.def.Param != (int)g_emMagic.m23 &&
                 Job.CMD.def.Param != (int)g_emMagic.m24 &&
                 Job.CMD.def.Param != (int)g_emMagic.m25
                 && target.IsDeath)) // 目标失效
            {
                bend = true;
            }
            else
            {
                switch (Job.CMD.def.Param)
                {
                    // Runs continuously: each second it drains one unit of the target's `MaxAge`,
                    // and pays out practice and tree experience in proportion to `dt`. Param2 and
                    // Param4 apply when caster and target share a race, and Param3 and Param5
                    // otherwise. Example: stage value 2, target Physique 5, Param2 0.1 and dt 0.5
                    // give n = 0.5, multiplied by `GetAddP`.
                    case 1: // 吸人阳寿
                        {
                            float addp = GetAddP();

                            target.FightBody.SetLastHit(npc);
                            target.PropertyMgr.AddMaxAge(-1f * dt);
                            GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.RobAge_Count, dt);
                            float n = 0f;
                            float n2 = 0f;
                            if (npc.Race == target.Race)
                            {
                                n = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Physique * magic.Param2 * dt;
                                n2 = npc.PropertyMgr.Physique * magic.Param4 * dt;
                            }
                            else
                            {
                                n = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Physique * magic.Param3 * dt;
                                n2 = npc.PropertyMgr.Physique * magic.Param5 * dt;
                            }

                            npc.PropertyMgr.Practice.AddPractice(n * addp);
                            npc.PropertyMgr.Practice.AddTreeExp(n2 * addp);

                            // Penalty builds up at `Param1` per second for as long as the drain
                            // runs.
                            npc.PropertyMgr.Practice.AddPenalty(magic.Param1 * dt);
                            break;
                        }
                    // Works like Param 1 but uses Charisma, with a single coefficient set (Param2
                    // and Param3) and no check on race.
                    case 2: // 吸人神智
                        {
                            target.FightBody.SetLastHit(npc);
                            target.PropertyMgr.AddMaxAge(-1f * dt);
                            float addp = GetAddP();

                            float n = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Charisma * magic.Param2 * dt;
                            float n2 = npc.PropertyMgr.Charisma * magic.Param3 * dt;

                            npc.PropertyMgr.Practice.AddPractice(n * addp);
                            npc.PropertyMgr.Practice.AddTreeExp(n2 * addp);
                            npc.PropertyMgr.Practice.AddPenalty(magic.Param1 * dt);
                            break;
                        }
                    // A one-shot spell that fires once `keeptime` reaches `Param1`. It grants
                    // practice in proportion to the target's Intelligence, then kills the target
                    // with a death cause built from the caster's name and the spell's name.
                    case 3: // 吸人智力(点杀）
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            float addp = GetAddP();

                            target.FightBody.SetLastHit(npc);

                            float n = npc.PropertyMgr.Practice.CurStage.Value * target.PropertyMgr.Intelligence * magic.Param2;
                            npc.PropertyMgr.Practice.AddPractice(n * addp);
                            float n2 = npc.PropertyMgr.Intelligence * magic.Param3;
                            npc.PropertyMgr.Practice.AddTreeExp(n2 * addp);

                            target.PropertyMgr.BodyData.Kill(string.Format(TFMgr.Get("{0}的{1}"), npc.GetName(), magic.DisplayName));
                        }
                        break;
                    // Repeats in cycles: `param` adds up `dt`, and every `Param1` seconds one
                    // cycle applies the modifier and the caster's mood, then resets `param` to 0.
                    // It runs until the target is dead or no longer in `Normal` health. That check
                    // happens only when a cycle completes, and the `break` there leaves the
                    // switch.
                    case 4: // 汲取精魂
                        target.FightBody.SetLastHit(npc);
                        param += dt;
                        SetProgress(param / magic.Param1);
                        if (param >= magic.Param1)
                        {
                            if (target.IsDeath || target.HealthState != g_emNpcHealthState.Normal)
                            {
                                bend = true;
                                break;
                            }

                            target.AddModifier("Gong_DevilBlood_LianHun", 1f);
                            npc.AddMood("DevilBlood_Satisfy");
                            param = 0;
                        }
                        break;
                    // Drains the caster's ling at n per second while adding practice at 0.05 × n
                    // per second. Here n is min(100, `MaxLing` × 0.005). Example: `MaxLing` 10000
                    // gives n = 50, so 50 ling are lost and 2.5 practice gained per second. It
                    // ends once ling drops to 5 or below, or the target loses `FLAG_MAGICDAMAGE`.
                    case 5: // 榨取魔能
                        {
                            if (npc.LingV <= 5 || !target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICDAMAGE))
                            {
                                bend = true;
                                break;
                            }

                            float n = Mathf.Min(100, npc.MaxLing * 0.005f);

                            npc.PropertyMgr.Practice.AddPractice(n * dt * 0.05f);
                            npc.AddLing(-n * dt);
                            break;
                        }
                    // Params 6 to 9 share the timer, and each raises one base stat of the target
                    // toward a random roll. The raise is floor(max(roll − stat, 0) × 0.7), so a
                    // stat at or above the roll gains nothing. Example: a roll of 8 against
                    // Physique 3 gives floor(3.5) = 3. A healing flag marks which stat was
                    // changed.
                    case 6: // 毁其体型
                    case 7: // 用心锻炼
                    case 8: // 玩世不恭
                    case 9: // 心定神清
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (Job.CMD.def.Param == 6)
                            {
                                int v1 = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Physique, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Physique, v1);

                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Physique, 1);
                            }
                            else if (Job.CMD.def.Param == 7)
                            {
                                int v1 = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Intelligence, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Intelligence, v1);

                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Intelligence, 1);
                            }
                            else if (Job.CMD.def.Param == 8)
                            {
                                int v1 = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Charisma, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Charisma, v1);

                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Charisma, 1);
                            }
                            else if (Job.CMD.def.Param == 9)
                            {
                                int v1 = Mathf.FloorToInt(Mathf.Max(World.RandomRange(6, 10) - target.PropertyMgr.Perception, 0) * 0.7f);
                                target.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Perception, v1);

                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_Healing_Perception, 1);
                                // Perception affects the vision radius, so Param 9 also fires a
                                // change event for `VisionRadius` so that listeners can update.
                                EventMgr.Instance.EventTrigger(g_emEvent.NpcPracticeChange, target, "VisionRadius");     // 视野改变
                            }
                            // Every stat-shaping cast also grants the caster 5% of its current
                            // stage value as practice.
                            float n = npc.PropertyMgr.Practice.CurStage.Value * 0.05f;

                            npc.PropertyMgr.Practice.AddPractice(n);
                            bend = true;
                        }
                        break;
                    // Works as a toggle: if the target already carries the matching flag, the
                    // modifier is removed. Otherwise the modifier is added, tagged with the
                    // caster's ID, and its description gets the caster's name added.
                    case 10: // 惑人
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_5))
                            {
                                target.RemoveModifier("Sys_AbsorbGong_5");
                            }
                            else
                            {
                                Modifier_AbsorbGong_5 m = target.AddModifier("Sys_AbsorbGong_5", 1f) as Modifier_AbsorbGong_5;
                                if (m != null)
                                {
                                    m.npcid = npc.ID;
                                    m.Desc = m.GetDesc() + string.Format(TFMgr.Get("\n来自：{0}"), npc.GetName());
                                }
                            }

                            bend = true;
                        }
                        break;
                    // Works the same way as the Param 10 toggle, using the `_6` flag and modifier.
                    case 11: // 寄生
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (target.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_AbsorbGong_6))
                            {
                                target.RemoveModifier("Sys_AbsorbGong_6");
                            }
                            else
                            {
                                Modifier_AbsorbGong_6 m = target.AddModifier("Sys_AbsorbGong_6", 1f) as Modifier_AbsorbGong_6;
                                if (m != null)
                                {
                                    m.npcid = npc.ID;
                                    m.Desc = m.GetDesc() + string.Format(TFMgr.Get("\n来自：{0}"), npc.GetName());
                                }
                            }

                            bend = true;
                        }
                        break;
                    // Cuts from 1 to a few random body parts. Each pick is a Physique part with a
                    // 60% chance, otherwise an Intelligence part. Cutting stops as soon as the
                    // target dies, and `n2` counts the parts actually cut. Rewards scale with `n2`
                    // and the sum of the target's three stats. Example: stage value 2, Param2 0.1,
                    // stat sum 15 and `n2` = 3 give n = 9 before `GetAddP`.
                    case 12: // 血祭
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            float addp = GetAddP();

                            target.FightBody.SetLastHit(npc);

                            int n1 = World.RandomRange(1, 6);
                            int n2 = 0;
                            for (int i = 0; i < n1; i++)
                            {
                                NpcBodyData.NpcBodyPart part = target.PropertyMgr.BodyData.RandomPart(World.RandomRate(0.6f) ? g_emBodyPartKind.Physique : g_emBodyPartKind.Intelligence);
                                if (part != null && !target.IsDeath)
                                {
                                    target.PropertyMgr.BodyData.CutPart(part, true);
                                    n2++;

                                    if (target.IsDeath) break;
                                }
                            }

                            if (target.IsDeath)
                            {
                                // The death cause is set only when the cuts killed the target. It
                                // names the caster and the spell.
                                target.DieCause = string.Format(TFMgr.Get("{0}对其施展的{1}"), npc.GetName(), magic.DisplayName);
                            }

                            float n = npc.PropertyMgr.Practice.CurStage.Value * magic.Param2 * (target.PropertyMgr.Physique + target.PropertyMgr.Intelligence + target.PropertyMgr.Charisma) * n2;
                            npc.PropertyMgr.Practice.AddPractice(n * addp);
                            float n3 = magic.Param3 * (target.PropertyMgr.Physique + target.PropertyMgr.Intelligence + target.PropertyMgr.Charisma) * n2;
                            npc.PropertyMgr.Practice.AddTreeExp(n3 * addp);
                            bend = true;
                        }
                        break;
                    case 13: // 魔念迷神
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            target.AddMood("Magic1");
                            bend = true;
                        }
                        break;

                    // Applies the life-burning modifier and then adds 60% of the target's
                    // `MaxLing` to its current ling.
                    case 14: // 生命燃烧
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            target.AddModifier("Gong_LifeBurning", 1f);

                            target.AddLing(target.MaxLing * 0.6f);

                            bend = true;
                        }
                        break;
                    case 15: // 删其情绪
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            target.PropertyMgr.MoodData.RemoveTimeMood();

                            bend = true;
                        }
                        break;
                    // Params 16 and 17 differ only in which item drops at the caster's position: a
                    // ling stone for 16, a ling crystal for 17.
                    case 16: // 窥天地
                    case 17: // 窥人心
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            if (Job.CMD.def.Param == 16)
                            {
                                npc.map.DropItems("Item_LingStone", null, 1, npc.Key, true);
                            }
                            else
                            {
                                npc.map.DropItems("Item_LingCrystal", null, 1, npc.Key, true);
                            }

                            bend = true;
                        }
                        break;
                    // Reports a random upcoming event through event 10013. `data[0]` is the event
                    // ID and `data[1]` its scheduled time in seconds. The message shows the time
                    // left until then, found by subtracting the current total world seconds. A
                    // null result sends the fixed message instead.
                    case 18: // 观命魔法
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            float[] data = GameEventMgr.Instance.GetRandomWillHappen();
                            if (data == null)
                            {
                                GameEventMgr.Instance.TriggerEvent(10013, npc, TFMgr.Get("似乎什么都不会发生"));
                            }
                            else
                            {
                                GameEventMgr.EventData ed = GameEventMgr.Instance.GetEventData((int)data[0]);
                                GameEventMgr.Instance.TriggerEvent(10013, npc, string.Format(TFMgr.Get("{0}可能会出现 {1}"), GameUlt.Second2String(data[1] - World.Instance.TolSecond), ed.Name));
                            }

                            bend = true;
                        }
                        break;
                    // Picks a random place and its forecast kind, and reports the result through
                    // event 10013. The kinds `None` and `Free` produce the fixed message. Other
                    // kinds go through `ExploreKind2Desc`, and the place's display name is shown
                    // only if the place is unlocked.
                    case 19: // 观世魔法
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            // 打印到日志里
                            string keyPlace = PlacesMgr.Instance.RandomPlace(1);
                            g_emExploreKind kind = PlacesMgr.Instance.RandomPlaceForecast(keyPlace);
                            if (kind == g_emExploreKind.None || kind == g_emExploreKind.Free)
                            {
                                GameEventMgr.Instance.TriggerEvent(10013, npc, TFMgr.Get("似乎没有什么特殊的事情发生"));
                            }
                            else
                            {
                                PlaceDef pd = PlacesMgr.Instance.GetPlaceDef(keyPlace);
                                PlacesMgr.PlaceData pdt = PlacesMgr.Instance.GetPlaceData(keyPlace);

                                GameEventMgr.Instance.TriggerEvent(10013, npc, string.Format(TFMgr.Get("门派近期派人前往{0}可能{1}"), pdt.UnLock ? pd.DisplayName : TFMgr.Get("某地"), ExploreKind2Desc(kind)));
                            }

                            bend = true;
                        }
                        break;
                    // Starts one weather chosen at random from the comma-separated names in
                    // `sParam1`. Because `Split` returns at least one element, the length check
                    // never blocks the call. An empty `sParam1` yields a single empty name.
                    case 20:
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            string[] weathers = magic.sParam1.Split(',');
                            if (weathers != null && weathers.Length > 0)
                            {
                                World.Instance.map.World.Weather.BeginWeather(weathers[World.RandomRange(0, weathers.Length)], true, 0, false);
                            }

                            bend = true;
                        }
                        break;
                    // Revives only the top-most removed parts: those whose parent is not also
                    // removed. Meridian parts are skipped. Collecting them into `keys` first means
                    // the loop does not walk `RemovedParts` while `RevivePart` works on that data.
                    // A health-changed event follows so that listeners can refresh.
                    case 22: // 重塑身体
                        SetProgress(unit.keeptime / magic.Param1);
                        if (unit.keeptime >= magic.Param1)
                        {
                            List<NpcBodyData.NpcBodyPart> cutlist = target.PropertyMgr.BodyData.RemovedParts;
                            List<NpcBodyData.NpcBodyPart> keys = new List<NpcBodyData.NpcBodyPart>();
                            foreach (NpcBodyData.NpcBodyPart p in cutlist)
                            {
                                if (p.Parent != null && cutlist.Contains(p.Parent)) continue;
                                if (p.def.Kind == g_emBodyPartKind.Meridian) continue;
                                keys.Add(p);
                            }

                            foreach (NpcBodyData.NpcBodyPart p in keys)
                            {
                                target.PropertyMgr.BodyData.RevivePart(p);
                            }

                            EventMgr.Instance.EventTrigger(g_emEvent.NpcHealthChanged, target);
                            bend = true;
                        }
                        break;
                    // This spell may act on a dead target, as allowed by the validity check. It
                    // flags the target, credits the caster with the last hit when a fight body
                    // exists, starts a story selection that binds the target's ID and the caster's
                    // ID, and then kills the target.
                    case 23: // 搜魂
                        {
                            SetProgress(unit.keeptime / magic.Param1);
                            if (unit.keeptime >= magic.Param1 && target != null)
                            {
                                target.AddSpecialFlag(g_emNpcSpecailFlag.FLAG_SeachSoul, 1);

                                if (target.FightBody != null) target.FightBody.SetLastHit(npc);

                                MapStoryMgr.Instance.TriggerStorySelection("Story_SoulSeach", npc, "_InMap", new SecretData() { Bind = target.ID, DoBind = npc.ID });
                                target.PropertyMgr.BodyData.Kill(string.Format(TFMgr.Get("{0}的{1}"), npc.GetName(), magic.DisplayName));
                                bend = true;
                            }
                            break;
                        }
                    // The caster keeps at most one bound puppet. Its ID is stored in the caster's
                    // `NpcBindPuppet` flag, and any previous puppet is killed first. The target is
                    // then turned into a puppet, made idle for 20 seconds, and linked both ways
                    // through the bind flags.
                    case 24: // 夺舍
                        {
                            SetProgress(unit.keeptime / magic.Param1);
                            if (unit.keeptime >= magic.Param1 && target != null)
                            {
                                int oldpp = npc.CheckSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet);
                                if (oldpp > 0)
                                {
                                    Npc key = ThingMgr.Instance.FindThingByID(oldpp) as Npc;
                                    if (key != null) key.PropertyMgr.BodyData.Kill(TFMgr.Get("被替换"));
                                }
                                EffectPool.Instance.GetEffect(49, target.Pos, 5f);

                                target.Change2Puppet();

                                if (target != null)
                                {
                                    target.JobEngine.BeginJobImmediately(JobMgr.Instance.CreateJob("JobIdle", null, 20f, "Bodybuilding", TFMgr.Get("激活中")));

                                    npc.SetSpecialFlag(g_emNpcSpecailFlag.NpcBindPuppet, target.ID);
                                    target.SetSpecialFlag(g_emNpcSpecailFlag.PuppetBindNpc, npc.ID);
                                    target.Author = npc.GetName();
                                }
                                bend = true;
                            }
                            break;
                        }
                    // Drops the target's soul crystal and then kills the target, with the same
                    // death cause format used by Params 3 and 23.
                    case 25: // 专用
                        {
                            SetProgress(unit.keeptime / magic.Param1);
                            if (unit.keeptime >= magic.Param1 && target != null)
                            {
                                target.DropSoulCrystal();
                                target.PropertyMgr.BodyData.Kill(string.Format(TFMgr.Get("{0}的{1}"), npc.GetName(), magic.DisplayName));
                                bend = true;
                            }
                            break;
                        }
                    // Any Param that this switch does not handle fails the assertion.
                    default:
                        GException.G_Assert(false);
                        break;
                }
            }

            // Finishing by this path always marks the cast as done.
            if (bend || (btean && npc.PropertyMgr.Practice.TouchNeck))// 神念满
            {
                m_bDid = true;
                unit.IsFinished = true;
            }
        }

        /// <summary>
        /// Maps a forecast kind to its localized result phrase. Related kinds share one phrase, and
        /// any kind not listed gets the default phrase.
        /// </summary>
        public string ExploreKind2Desc(g_emExploreKind kind)
        {
            switch (kind)
            {
                case g_emExploreKind.Join:
                    return TFMgr.Get("遇到有缘人");
                case g_emExploreKind.Story:
                case g_emExploreKind.Story_Cold:
                    return TFMgr.Get("有所奇遇");
                case g_emExploreKind.GoodFight:
                case g_emExploreKind.BadFight:
                    return TFMgr.Get("与人发生争斗");
                case g_emExploreKind.Visit:
                    return TFMgr.Get("与当地门派有所交流");
                case g_emExploreKind.Find:
                case g_emExploreKind.Find_Cold:
                    return TFMgr.Get("有所收获");
                case g_emExploreKind.Treasure:
                case g_emExploreKind.HighFind:
                case g_emExploreKind.HighFind_Cold:
                    return TFMgr.Get("大有收获");
                case g_emExploreKind.Secret:
                case g_emExploreKind.Secret_Cold:
                    return TFMgr.Get("探听到重要消息");
                default:
                    return TFMgr.Get("小有收获");
            }
        }

        /// <summary>
        /// Reverses the target-side effects of `OnEnterToil`, but only while `target` is set. The
        /// caster's own flags are always removed.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if (target != null)
            {
                // This undoes the bonus added in OnEnterToil by the same param, so the two must
                // stay paired.
                if (Job.CMD.def.Param == 5)
                {
                    target.PropertyMgr.ModifierProperty("MagicDamageRecoveryPowerAddV", -param);
                }

                target.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NONEED, 1);
                if (target != npc)
                {
                    target.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_MAGICING, 1);
                }

                if (target.WantSee != null)
                {
                    target.WantSee.Caster = null;
                    target.WantSee = null;
                }
            }

            // Subtracts the same counts added in `OnEnterToil`. That includes a failed cast,
            // because the flags were added before the cost check.
            npc.SubSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE, 1);
            npc.SubSpecialFlag(g_emNpcSpecailFlag.LostEye, 2);

            // The mood reads `m_bDid` before it is reset just below. So only a cast that finished,
            // and not one that failed its cost check, adds the spell mood to a target that can
            // still act.
            if (m_bDid && target != null && target.CanDoAction)
            {
                PracticeMgr.Instance.AddMagicMood(magic, target, npc);
            }

            // Every exit, including a failed cast, counts one more magic use in the school data.
            SchoolMgr.Instance.AddSchoolData(g_emSchoolData.Magic, 1);

            // 施法统计
            m_bDid = true;
            // Adds to the matching achievement counter only for the listed spells. All other
            // Params add to none.
            switch (Job.CMD.def.Param)
            {
                case (int)g_emMagic.m23:
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.SeachSoul_Count);
                    break;
                case (int)g_emMagic.m4:
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.RefiningSoul_Count);
                    break;
                case (int)g_emMagic.m3:
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Ghost_Count);
                    break;
                case (int)g_emMagic.m11:
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Parasitic_Count);
                    break;
                case (int)g_emMagic.m12:
                    GameWatch.Instance.Achievement.AddCount(g_emAchievementCountKind.Sacrifice_Count);
                    break;
            }

            // Achievement and tracking calls about the spell's name happen only for the player's
            // own NPCs that are not visitors.
            if (magic != null && npc.IsPlayerThing && !npc.IsVistor)
            {
                GameWatch.Instance.Achievement.CheckAchievement(g_emAchievementCountKind.UseMagic, 0f, magic.Name);
                GameWatch.Instance.BuryingPoint(BuryingPointType.Magic, magic.Name);
            }
        }

        /// <summary>
        /// Uses `magic.DisplayName` without a null check, so it relies on `magic` having been
        /// resolved in `OnEnterToil` or `OnAfterLoad`.
        /// </summary>
        protected override void OnNpcStoryTrigger()
        {
            NpcMgr.Instance.TriggerNpcStory("CastMagic", npc, null, magic.DisplayName, false, false);
        }

        public override string GetToilKey()
        {
            return "absorbgong";
        }

        /// <summary>
        /// Falls back to a generic localized label while no spell definition is loaded.
        /// </summary>
        public override string GetDesc()
        {
            return magic != null ? magic.Desc : TFMgr.Get("施法");
        }
    }
}
