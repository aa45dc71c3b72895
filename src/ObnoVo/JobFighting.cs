/*
 * Drives a fight as a loop: its toil list holds only a short idle, and each time a toil finishes
 * OnToilFinish appends the next one. That decision first steps off an unwalkable grid, then drops
 * a dead, invalid or unreachable flying target and, with AutoNext, picks another. It then chooses
 * a skill into WaitCast if none is waiting, sometimes lands a flying worker, and finally either
 * casts, moves into range and sight, or idles briefly. OnStepJob runs alongside, firing a one-off
 * "Fighting" NPC story and retargeting when not casting. Any exception in the decision is caught
 * and logged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.Fight;

namespace ObnoVo
{
    //战斗的Job  不会直接创建实例 而由JoBFight的ToilDoJob创建
    //因为武装改变 比如换了武器 或者使用了渡劫 等 会产生Toil断裂
    //这些打断方式都在 OnForceInterrupt 里检查 强制JobFighting 打断自身 而上层JobFight会重新创建

    [JsonObject(MemberSerialization.OptIn)]
    public class JobFighting : JobBase
    {
        /// <summary>
        /// Delay before the "Fighting" story fires, random between 10 and 100 in the units of
        /// keeptime; set to zero once fired so it fires at most once per entry.
        /// </summary>
        [JsonProperty]
        float NpcStoryT;

        public JobFighting()
        {

        }

        protected override void OnInit(params object[] objs)
        {
        }

        protected override void OnPreStart(Npc npc)
        {

        }

        protected override bool OnCheckFaildCondition()
        {
            // Returns false when the worker is dead or cannot act.
            if (Worker.IsDeath || !Worker.CanDoAction)
            {
                return false;
            }
            return true;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            NpcStoryT = World.RandomRange(10f, 100f);
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            //第一条 必要 回去调用StepFightStand 会影响动画机动画过渡 如果没有Toil控制 战前准备会无效
            toils.Add(new ToilIdle(0.1f));
            return toils;
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            if ( NpcStoryT > 0 && unit.keeptime >= NpcStoryT)
            {
                NpcStoryT = 0;
                NpcMgr.Instance.TriggerNpcStory("Fighting", Worker);
            }
            // While AutoNext is on and no cast toil is running, a missing target or one whose
            // fight body is not an NPC body is replaced by the result of FindNextTarget, if any.
            if (Worker.FightBody.AutoNext && GetCurToil().Flag != "Cast")
            {
                if (Worker.FightBody.Target == null || Worker.FightBody.Target.FightBody.BodyType != g_emFightBodyType.Npc)
                {
                    Thing target = Worker.FightBody.FindNextTarget();
                    if (target != null)
                    {
                        Worker.FightBody.SetTarget(target);
                    }
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            try
            {
                int key;
                //身上有非法地形 先跳出去
                if (!Worker.map.CheckGridWalkAble(Worker.Key))
                {
                    // Moves immediately to a walkable grid found around; if none is found (key 0
                    // or below), the fight carries on from the current grid.
                    key = Worker.map.GetWalkableAround(Worker.Key);
                    if (key > 0)
                    {
                        AddToil(ToilGoto.GotoGrid(key, g_emPathEndMode.Immediately));
                        return;
                    }
                }

                // && binds tighter than ||, so the last checks form one case: a non-flying worker
                // without a bow facing a flying NPC. Any case clears the target; without AutoNext,
                // or with no new target found, no toil is added.
                if (Worker.FightBody.Target == null || Worker.FightBody.Target.IsDeath || !Worker.FightBody.Target.IsValid || !Worker.CanFly && Worker.Equip.GetWeapon().def.Item.Equip.WeaponKind != g_emWeaponKind.Bow && Worker.FightBody.Target.ThingType == g_emThingType.Npc && (Worker.FightBody.Target as Npc).IsFlying)
                {
                    Worker.FightBody.SetTarget(null);
                    if (!Worker.FightBody.AutoNext)
                    {
                        return;
                    }
                    Thing target = Worker.FightBody.FindNextTarget();
                    if (target != null)
                    {
                        Worker.FightBody.SetTarget(target);
                    }
                    else
                    {
                        return;
                    }
                }

                // A skill is chosen only when none is waiting, so a pending cast survives between
                // toils until used.
                if (Worker.FightBody.WaitCast == null)
                {
                    if (Worker.FightBody.Target == null)
                    {
                        return;
                    }
                    //选择使用什么技能 决定如何靠近战斗
                    ItemThing mfabao = Worker.Equip.GetEquip(g_emEquipType.AtkFabao);
                    // Also && before ||: a normal attack is used when magic is unavailable, there
                    // is no attack fabao, or both the fabao's and worker's LingV are low. Example:
                    // fabao LingV 0 and worker LingV 40 gives a normal attack; worker LingV 60
                    // goes on to the fabao branch.
                    if (!Worker.CanDoMagic() || mfabao == null || mfabao.LingV <= 0 && Worker.LingV <= 50)
                    {
                        Worker.FightBody.WaitCast = new SkillCastData() { Skill = Worker.FightBody.NormalAttack };
                    }
                    else
                    {
                        FabaoBase fabao = FightMgr.Instance.FabaoMgr.GetFaBao(Worker.FightBody.FabaoID);
                        // A missing fabao, or one that needs Ling while the worker still has some,
                        // gives "NormalShield".
                        if (fabao == null || fabao.NeedLing && Worker.LingV > 0)
                        {
                            Worker.FightBody.WaitCast = new SkillCastData() { Skill = "NormalShield" };
                        }
                        else
                        {
                            // Outside teach mode a fabao whose target is 50 or more away first
                            // sends the worker toward that target's grid, stopping at 45 without
                            // fog finding; no skill is set, so it is chosen again after that walk.
                            if (!GameMain.Instance.TeachMode && fabao.Target != null && Vector3.Distance(fabao.Target.FB_TargetPos, Worker.Pos) >= 50)
                            {
                                (AddToil(ToilGoto.GotoGrid(fabao.Target.FB_Key)) as ToilGoto).SetFogFind(false).SetMinDis(45);
                            }
                            else
                            {
                                Worker.FightBody.WaitCast = new SkillCastData() { Skill = "NormalFabao" };

                            }
                        }
                    }
                }

                // After a cast while flying, a 10% roll picks a random nearby terrain grid and
                // moves there immediately, ending this decision.
                int FlyTargetKey = 0;
                //计算飞行中战斗偶尔落地
                if (toil.Flag == "Cast" && World.RandomRate(0.1f) && Worker.IsFlying)
                {
                    FlyTargetKey = Worker.map.Terrain.RandomTerrain(Worker.Key, null, true,1,3);
                    if (FlyTargetKey > 0)
                    {
                        (AddToil(ToilGoto.GotoGrid(FlyTargetKey, g_emPathEndMode.Immediately)) as ToilGoto).SetFogFind(false);
                        return;
                    }
                }

                SkillCastData wait = Worker.FightBody.WaitCast;
                if (wait != null)
                {
                    int targetkey = 0;
                        // Default range 50 for skills other than normal attacks; result 1 means
                        // cast, -1 move, -2 the skill cannot be cast now.
                        float dis = 50;
                        int result = 1;
                        if (!Worker.FightBody.CheckSkillCast(wait))
                        {
                            result = -2;
                        }
                        else
                        {
                            FightSkillDef skilldef = FightMgr.Instance.SkillTemplate.GetDef(wait.Skill);
                            // Normal-attack skills use the weapon's attack range instead.
                            if (skilldef.NormalAtk > 0)
                            {
                                ItemThing weapon = Worker.Equip.GetWeapon();
                                dis = weapon.def.Item.Equip.AttackRange;
                            }
                            //可对地块释放的技能要在释放是确认目标

                            //如果选择的攻击范围内有远近攻击的考察
                            
                            Thing target = Worker.FightBody.GetSkillCastTarget(wait, out targetkey);
                            // The target's position, or its grid's position when the skill targets
                            // a grid, must lie within range plus 0.5. Example: range 1.5 and
                            // distance 2.1 exceeds 2.0, so the worker moves; a grounded worker
                            // also moves when it cannot see the target grid.
                            if (Vector3.Distance(Worker.Pos, target == null ? GridMgr.Inst.Grid2Postion(targetkey) : target.Pos) > dis + 0.5f)
                            {
                                result = -1;
                            }
                            else if (!Worker.IsFlying && !GameDefine.CanSee(Worker.Key, targetkey))
                            {
                                result = -1;
                            }
                        }
                        
                        if (result > 0)
                        {
                            // Faces the target grid before casting, except when it is unset or the
                            // worker's own grid.
                            if (targetkey != 0 && targetkey != Worker.Key && Worker.view != null)
                            {
                                Worker.view.Face2Pos(GridMgr.Inst.Grid2Postion(targetkey));
                            }
                            // The "Cast" flag stops OnStepJob retargeting mid-cast and enables the
                            // landing roll after it.
                            AddToil(new ToilSkillCast().SetFlag("Cast"));
                        }
                        //需要移动
                        else if (result == -1)
                        {
                            // The target is looked up again because the earlier variable is scoped
                            // to the other branch; a thing is approached within the skill range, a
                            // bare grid within range minus 0.5, both with SetMoveLock on.
                            Thing target = Worker.FightBody.GetSkillCastTarget(wait, out targetkey);
                            //可靠近
                            if (target != null)
                            {
                                        (AddToil(ToilGoto.GotoAndSeeThing(target, dis)) as ToilGoto).SetFogFind(false).SetMoveLock(true);
                            }
                            //不可靠近 目标选择可能有误
                            else
                            {
                                    (AddToil(ToilGoto.GotoAndSee(targetkey, dis - 0.5f)) as ToilGoto).SetFogFind(false).SetMoveLock(true);
                            }
                        }
                        else
                        {
                            // A skill that fails CheckSkillCast leaves the worker idling 0.1
                            // before deciding again; the waiting cast stays set.
                            AddToil(new ToilIdle(0.1f, false, TFMgr.Get("待机")));
                        }
                }
            }
            catch (Exception ex)
            {
                KLog.Err(ex.ToString());
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Landing the worker and ending combat on the fight body happen whenever the job is
            // left, including forced interrupts.
            Worker.LeaveFlying();
            Worker.FightBody.FightEnd();
        }
    }
}
