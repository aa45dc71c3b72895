/*
 * Sends a worker to fight the fire at the command's grid, with a 2-second action at a building or
 * terrain grid first when where is 1 or 2. The worker gets a movement bonus for the whole job, and
 * the fire is fought in a final idle toil flagged ing. OnLeaveJob settles the outcome on
 * completion: disciples always clear fire around the grid, while others succeed on a roll and are
 * scalded on failure. A success queues new OutFire commands for burning neighbours the worker can
 * reach.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobOutFire : JobBase
    {
        BuildingThing building;
        int where; //0 所在位置 1 建筑 2 地格 3 天空 4 全地图
        int terrainkey;

        [JsonProperty]
        bool outfiring;

        public JobOutFire()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            building = null;
            where = 0;
            terrainkey = 0;

            where = (int)CMD.WorkParam2;
            if (where == 1)
            {
                building = (BuildingThing)CMD.WorkParam1;
            }
            else if (where == 2)
            {
                terrainkey = (int)CMD.WorkParam1;
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            // The job fails as soon as the grid has no fire left.
            if (Worker.map.Spread.GetSpreadPower(CMD.GridKey, g_emSpreadKind.Fire) == 0)
            {
                return false;
            }

            if (outfiring)
            {
                if (where == 1 && !building.IsValid)
                {
                    return false;
                }
            }
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            var toils = new List<ToilBase>();
            int workspace = 0;
            if (where == 1)
            {
                workspace = building.CheckWorkSpace(false);
                toils.Add(new ToilLockWorkSpace(building, workspace));
                toils.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workspace));
                toils.Add(new ToilJump2Building(building, workspace));
            }
            if (where == 2)
            {
                toils.Add(ToilGoto.GotoGrid(terrainkey, g_emPathEndMode.Touch));
            }
            if (where == 1 || where == 2)
            {
                toils.Add(new ToilDo("_OnToilDo", 2f, TFMgr.Get("打水"), "assemble"));
                // When where is 2, this runs with a null building.
                toils.Add(new ToilJump2Building(building, workspace, true));
            }

            toils.Add(ToilGoto.GotoGrid(CMD.GridKey, g_emPathEndMode.TouchOnly));
            // When where is 0, the fight lasts 15 divided by efficiency times
            // DisasterFightingSpeed, capped at 5 seconds. Efficiency 1 and speed 2 give 7.5, which
            // is capped to 5, while efficiency 2 and speed 2 give 3.75. Any other where lasts 0.5
            // seconds.
            toils.Add(new ToilIdle(where == 0 ? Mathf.Min(5f, 15f / (Worker.GetWorkEfficiency(this) * Worker.GetProperty("DisasterFightingSpeed"))) : 0.5f,
                    false, TFMgr.Get("灭火"), Worker.Rank == g_emNpcRank.Disciple ? "OutFireD" : "kszdpugong2", false, 0).SetFlag("ing"));

            return toils;
        }


        public static void _OnToilDo(ToilDo data, bool did)
        {
            // The prep action adds 5 to the worker's OutFireCount flag.
            data.npc.AddSpecialFlag(g_emNpcSpecailFlag.OutFireCount, 5);
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // The 0.3 added here is subtracted again at the end of OnLeaveJob, which does the
            // subtraction whether or not the job completed.
            Worker.PropertyMgr.ModifierProperty("MoveSpeed", 0f, 0.3f, 0f, 0f);
            base.OnEnterJob(unit);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                if (Worker.Rank == g_emNpcRank.Disciple)
                {
                    // DOutFire is pushed to 60 seconds past the current time only when it already
                    // lies in the past.
                    if (Worker.DOutFire - Worker.world.TolSecond < 0)
                    {
                        Worker.DOutFire = Worker.world.TolSecond + 60;
                    }
                    Worker.map.Spread.AddFireAtKey(CMD.GridKey, 0);
                    CMD.FinishCommand();
                    // Disciples clear fire within radius 3 without any roll.
                    var aroundlist = GridMgr.Inst.GetAroundGrid(CMD.GridKey, 3);
                    foreach (var item in aroundlist)
                    {
                        Worker.map.Spread.AddFireAtKey(item, 0);
                    }
                }
                else
                {
                    float rate = 1;
                    if (where > 0 && where < 4)
                    {
                        // Attempts with where from 1 to 3 spend one from OutFireCount.
                        Worker.AddSpecialFlag(g_emNpcSpecailFlag.OutFireCount, -1);
                    }

                    if (where == 0)
                    {
                        // Only attempts with where 0 can fail; the others use a rate of 1.
                        rate = Worker.GetProperty("DisasterFightingSuccessChance");
                    }

                    if (World.RandomRate(rate))//灭火成功
                    {
                        CMD.FinishCommand();
                        Worker.map.Spread.AddFireAtKey(CMD.GridKey, 0);
                        var aroundlist = GridMgr.Inst.GetAroundGrid(CMD.GridKey, 1);
                        foreach (var item in aroundlist)
                        {
                            // With where 4 the neighbours are cleared directly; otherwise each
                            // burning neighbour the worker can path onto gets its own OutFire
                            // command.
                            if (where == 4)
                            {
                                Worker.map.Spread.AddFireAtKey(item, 0);
                            }
                            else
                            {
                                if (Worker.map.Spread.GetSpreadPower(item, g_emSpreadKind.Fire) > 0)
                                {
                                    if (Worker.map.CheckPath(Worker, item, g_emPathEndMode.OnPos, false, true) > 0)
                                    {
                                        CommandMgr.Instance.AddSingleCMD("OutFire", item);
                                    }
                                }
                            }
                        }
                    }
                    else //失败烫伤
                    {
                        // The later roll overrides the earlier one, so the chances come to 20%
                        // Scald3, 40% Scald2 and 40% Scald1.
                        string flg = "Scald1";

                        if (World.RandomRate(0.5f))
                        {
                            flg = "Scald2";
                        }

                        if (World.RandomRate(0.2f))
                        {
                            flg = "Scald3";
                        }

                        // Damage between 0.3 and 0.8 goes to a random flesh part, and the source
                        // label is set only when a wound was made.
                        var info = Worker.PropertyMgr.BodyData.RandomDamage(
                                World.RandomRange(0.3f, 0.8f),
                                flg, g_emBodyPartKind.Flesh);

                        if (info != null)
                        {
                            info.From = TFMgr.Get("灭火失败");
                        }
                    }
                }
            }
            Worker.PropertyMgr.ModifierProperty("MoveSpeed", 0f, -0.3f, 0f, 0f);
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            if (toil.Flag == "ing")
            {
                outfiring = true;
                // Starting the fight also triggers the OutFire NPC story for the worker.
                NpcMgr.Instance.TriggerNpcStory("OutFire", Worker);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
