/*
 * Drives an exploration trip toward the command owner's cell. Each successful toil appends the
 * next one. That is either a step of about 3.5 units toward the target through a reachable, mostly
 * lit cell not visited before, or a rest toil flagged GoHome once supplies or needs call for a
 * return. On every step, OnStepJob checks hunger, thirst and rest, eating from the bag on a
 * one-second countdown or setting needgohome. Reaching the target or running out of candidates
 * either hands beginkey to a follow-up exploration job or ends with GoHome.
 */
using System;
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 探索Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobExplore : JobBase
    {
        /// <summary>
        /// 是否返回
        /// </summary>
        [JsonProperty]
        bool gohome;

        /// <summary>
        /// Grid key the trip started from, set in OnPreStart and handed to a follow-up exploration
        /// job. Private fields like this are saved by Json.NET under OptOut only because they carry
        /// JsonProperty.
        /// </summary>
        [JsonProperty]
        int beginkey;

        /// <summary>
        /// 进食时间
        /// </summary>
        [JsonProperty]
        float eat;

        /// <summary>
        /// 已经探索过的格子
        /// </summary>
        [JsonProperty]
        List<int> lisKey = new List<int>();

        /// <summary>
        /// 目标点
        /// </summary>
        [JsonProperty]
        int FristKey = -1;

        /// <summary>
        /// 是否需要返回
        /// </summary>
        [JsonProperty]
        bool needgohome = false;

        /// <summary>
        /// Has no JsonProperty; its ID is written to nP1 in OnGetSaveData and resolved again in
        /// OnAfterLoad.
        /// </summary>
        ItemThing food;
       
        public JobExplore()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            gohome = false;
            // Clears the visited cells and all flags so a new trip starts without earlier cells or
            // a pending return.
            lisKey = new List<int>();
            beginkey = 0;
            FristKey = -1;
            eat = 0;
            needgohome = false;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override void OnGetSaveData(ObnoVo.SaveLoad.SL_Job data)
        {
            if (food != null)
                data.nP1 = food.ID;
        }


        protected override void OnPreStart(Npc npc)
        {
            if (CMD.WorkParam != null)
            {
                // A key handed over by a previous exploration job at the end of OnToilFinish takes
                // priority over the worker's current cell.
                beginkey = (int)CMD.WorkParam;
            }
            else
            {
                beginkey = npc.Key;
            }
        }

        public override string GetDesc()
        {
            if (food == null)
                return base.GetDesc();
            // While a food item is pending, the description adds its name.
            return string.Format(TFMgr.Get("{0} 享用:{1}"), base.GetDesc(), food.GetName());
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            // Countdown for the current meal. Example: eat 1 and dt 0.4 give 0.6, then 0.2, then
            // -0.2, so the item is eaten on the third step.
            if (eat > 0)
            {
                eat -= dt;
                if (eat <= 0)
                {
                    // The modifier added when the meal started is removed, then the item is eaten
                    // and one unit is taken off its stack.
                    Worker.PropertyMgr.RemoveModifier("SysExploreEatModifier", false);
                    Worker.EatItem(food);
                    food.SubCount(1);
                    food = null;
                }
            }
            else
            {

                // Accepts only items with a Food definition whose EatDirectable is above zero; the
                // same filter is used for the Water search.
                Func<ItemThing, bool> bt = delegate (ItemThing t)
                {
                    if (t.def.Item.Food != null && t.def.Item.Food.EatDirectable > 0)
                    {
                        return true;
                    }
                    return false;
                };

                // Only one need is handled per step, in the order food, water, rest; a need level
                // of 2 or more triggers it, and a missing item sets needgohome instead.
                if (Worker.Needs.GetNeedLevel(g_emNeedType.Food) >= 2)
                {
                    food = Worker.Bag.FindItemByTag("Food", false, 0, 9999, bt);
                    if (food != null)
                    {
                        // The modifier plus eat = 1 start a meal that the countdown branch above
                        // finishes on a later step.
                        Worker.PropertyMgr.AddModifier("SysExploreEatModifier", 1, false, (int)ePropModifierNil.Explore);
                        eat = 1;
                    }
                    else
                    {
                        needgohome = true;
                    }
                }
                else if (Worker.Needs.GetNeedLevel(g_emNeedType.Water) >= 2)
                {
                    food = Worker.Bag.FindItemByTag("Water", false, 0, 9999, bt);
                    if (food != null)
                    {
                        Worker.PropertyMgr.AddModifier("SysExploreEatModifier", 1, false, (int)ePropModifierNil.Explore);
                        eat = 1;
                    }
                    else
                    {
                        needgohome = true;
                    }
                }
                else if (Worker.Needs.GetNeedLevel(g_emNeedType.Rest) >= 2) //需求休息值比较久.
                {
                    // The rest branch consults no bag item and only sets needgohome.
                    needgohome = true;
                }
            }
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            // With no WorkParam0 the trip starts with a Finding toil. A nonzero key starts with a
            // direct walk, and key 0 starts with a short unflagged idle that passes Run as its
            // last argument.
            if (CMD.WorkParam0 == null)
                list.Add(new ToilIdle(0.5f, false, TFMgr.Get("规划行程"), null).SetFlag("Finding"));
            else
            {
                int key = (int)CMD.WorkParam0;
                if (key != 0)
                {
                    var gt = ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos);
                    list.Add(gt);
                    // FogFind is set on the same toil object after it is queued, as with every
                    // walk this job adds.
                    gt.FogFind = false;
                }
                else
                    list.Add(new ToilIdle(0.1f, false, null,"Run"));
            }
            return list;
        }

        private void OnOpenFog(object[] objs)
        {
            // objs[1] must be a boxed int worker ID; events for other workers are ignored, and a
            // match lowers the Rest need by 0.1.
            if ((int)objs[1] != Worker.ID)
                return;
            Worker.Needs.AddNeedValue(g_emNeedType.Rest, -0.1f);
        }

        void OnNpcGridUpdate(Thing t, object[] objs)
        {
            // Acts only for this worker and only after a return has begun.
            if (t != Worker || !gohome)
                return;
            if (t.IsInAreaLife)
            {
                // Marks the current state finished once IsInAreaLife holds for the worker.
                state.CurState.IsFinished = true;
            }
        }

        void OnWorkerChangeKey(int k)
        {
            // Same check as OnNpcGridUpdate, driven by the worker's EventOnChangeKey subscription.
            if (!gohome)
                return;
            if (Worker.IsInAreaLife)
            {
                state.CurState.IsFinished = true;
            }
        }

        protected override void OnAfterLoad(ObnoVo.SaveLoad.SL_Job data)
        {
            food = ThingMgr.Instance.FindThingByID(data.nP1) as ItemThing;
            // Event subscriptions are not part of the saved data, so a job loaded in the running
            // state attaches the handler again here.
            if (State == g_emJobToilState.Runing)
                Worker.EventOnChangeKey += OnWorkerChangeKey;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            Worker.PropertyMgr.AddModifier("SysExploreModifier", 1, false, 1);
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.Explore);
            // Must be balanced by the unsubscribe in OnLeaveJob, or the handler keeps firing after
            // the job ends.
            Worker.EventOnChangeKey += OnWorkerChangeKey;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (CMD != null)
            {
                // Without a pending return the command is finished at once. With one, it is
                // finished only when the worker is within sqrDistance 16 of the command's grid and
                // that grid is not dark.
                if (!needgohome)
                {
                    CMD.FinishCommand(false);
                }
                else //需要回家时,确保自己在自己的领域之内再结束
                {
                    if (GridMgr.Inst.sqrDistance(CMD.GridKey, Worker.Key) <= 16 && !Worker.map.IsInDark(CMD.GridKey))
                    {
                        CMD.FinishCommand(false);
                    }
                }
            }
            // This cleanup runs on every exit, and it also removes the eating modifier in case the
            // job is left mid-meal.
            Worker.PropertyMgr.RemoveModifier("SysExploreModifier", false);
            Worker.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.None);
            Worker.PropertyMgr.RemoveModifier("SysExploreEatModifier", false);
            Worker.EventOnChangeKey -= OnWorkerChangeKey;
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            // A GoHome toil that starts without needgohome sets gohome, which turns on the
            // IsInAreaLife checks; NeedCMD is cleared and the command is finished at this point.
            if (toil.Flag == "GoHome" && !needgohome)
            {
                gohome = true;
                NeedCMD = false;
                CMD.FinishCommand(false);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // Only successful toils extend the plan; GoHome and Skip toils add nothing.
            if (state != g_emJobToilState.Succeeded)
                return;
            if (toil.Flag == "Skip" || toil.Flag == "GoHome")
                return;
            // A pending return overrides everything else and queues a 0.5 rest flagged GoHome.
            if (needgohome)
            {
                ToilIdle wait = new ToilIdle(0.5f, false, TFMgr.Get("休息"), null);
                wait.SetFlag("GoHome");
                AddToil(wait);
                return;
            }
            // 第一个点就是当前 需要自寻路 则继续寻路
            if (toil.Flag == "Finding")
            {
                // With no WorkParam0, each Finding toil queues another: half the time a 0.5 idle,
                // otherwise a walk to a free cell near the worker. In this method the chain stops
                // only through needgohome or a toil that fails.
                if (CMD.WorkParam0 == null)
                {
                    if (World.RandomRate(0.5f))
                        AddToil(new ToilIdle(0.5f, false, TFMgr.Get("规划路线")).SetFlag("Finding"));
                    else
                    {
                        AddToil(ToilGoto.GotoFreeGrid(Worker.Key, TFMgr.Get("规划路线")).SetFlag("Finding"));
                    }
                }
                else
                {
                    // A positive key gets a walk there; otherwise an unflagged zero-length idle is
                    // queued, and its success falls through to the exploration step below.
                    if (CMD.WorkParam0 != null && (int)CMD.WorkParam0 > 0)
                    {
                        var gt = ToilGoto.GotoGrid((int)CMD.WorkParam0, g_emPathEndMode.OnPos);
                        AddToil(gt);
                        gt.FogFind = false;
                    }
                    else
                        AddToil(new ToilIdle(0, false, null, null));
                }
                return;
            }

            bool findblack = false;

            // do/while(false) runs once and lets each exit condition leave with break.
            do
            {
                if (gohome)
                    break;
                // A distance of sqrDistance 4 or less from the target counts as arrival and ends
                // the stepping.
                if (GridMgr.Inst.sqrDistance(Worker.Key, CMD.OwnerThing.Key) <= 4) //接近探索位置了
                {
                    findblack = true;
                    break;
                }

                // 当前位置 延线寻找 探索目标点的格子
                var workpos = Worker.world.Key2Position(CMD.OwnerThing.Key) - Worker.world.Key2Position(Worker.Key);
                var dir = workpos.normalized;
                var nextpos = Worker.Pos + dir * 3.5f;
                var nextkey = Worker.world.Position2GridKey(nextpos);

                int realnext = 0;
                // The callback returns false only after recording a candidate, and true for every
                // rejection: the worker's own cell, an unwalkable or visited cell, no path, or a
                // path whose first entry is the worker's cell.
                GridMgr.Inst.DoAroundKey(nextkey, 3, (i, node) =>
                {
                    if (node == Worker.Key)
                        return true;
                    if (!Worker.map.CheckGridWalkAble(node))
                        return true;
                    if (lisKey.Contains(node))
                        return true;
                    var path = Worker.map.PathFind(Worker.Key, node);
                    if (path == null)
                        return true;
                    if (path.Count > 0 && path[0] == Worker.Key)
                        return true;
                    // Sums sqrDistance between consecutive path nodes for each node in the dark,
                    // starting from the worker's cell. For example, six dark steps of 2 each give
                    // 12, which is above the limit of 10, so the cell is rejected.
                    int bad = 0;
                    int pos = Worker.Key;
                    for (int i1 = 0; i1 < path.Count; i1++)
                    {
                        if (Worker.map.IsInDark(path[i1]))
                        {
                            bad += GridMgr.Inst.sqrDistance(pos, path[i1]);
                        }
                        pos = path[i1];
                    }
                    if (bad > 10)
                        return true;

                    realnext = node;
                    return false;
                });

                // Zero means no cell qualified, which is handled the same way as arrival.
                if (realnext == 0)
                {
                    findblack = true;
                    break;
                }

                // Recording the cell keeps later steps in this job from choosing it again.
                lisKey.Add(realnext);
                var gt = ToilGoto.GotoGrid(realnext, g_emPathEndMode.OnPos, TFMgr.Get("探索"));
                AddToil(gt);
                gt.FogFind = false;
                
            } while (false);

            if (findblack)
            {
                // Only a follow-up job with the same definition can continue the trip.
                JobBase nextJob = Worker.JobEngine.TryFindJob();
                if (nextJob != null && nextJob.jobdef == jobdef)
                {
                    /*
                     *吃喝足够则继续探索
                     */

                    
                    Func<ItemThing, bool> bt = delegate (ItemThing t)
                    {
                        if (t.def.Item.Food != null && t.def.Item.Food.EatDirectable > 0)
                        {
                            return true;
                        }
                        return false;
                    };

                    // Both counts use the same EatDirectable filter as OnStepJob.
                    var Food = Worker.Bag.GetItemCountByTag("Food", 0, 9999, bt);
                    var Water = Worker.Bag.GetItemCountByTag("Water", 0, 9999, bt);

                    if(Food >= 1 && Water >= 1)
                    {
                        // With at least one of each, the start key goes to the next job, whose
                        // OnPreStart reads it as its beginkey; no toil is added here.
                        nextJob.CMD.WorkParam = beginkey;
                    }
                    else
                    {
                        ToilIdle wait = new ToilIdle(0.5f, false, TFMgr.Get("休息"));
                        wait.SetFlag("GoHome");
                        AddToil(wait);
                    }
                    return;
                }
                //动力不满足则回家
                ToilIdle wait2 = new ToilIdle(0.5f, false, TFMgr.Get("休息"));
                // Any other next job, or none at all, also leads to the GoHome rest.
                wait2.SetFlag("GoHome");
                AddToil(wait2);
            }
        }
    }
}
