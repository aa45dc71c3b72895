/*
 * Carries out a timed action described by a CommandSimpleAction; its Flag string selects special
 * routes and outcomes. GetToilList either reserves a work space at a building (the lectern found
 * for "TingJiang", or the owning building when WorkSpace is set) or adds a short idle after which
 * OnToilFinish adds a walk to a grid beside the owner. In both cases a timed idle flagged "Begin"
 * is added last. OnToilBegin sets Doing when that idle starts, which lets OnStepJob grant
 * per-second rewards, and OnLeaveJob applies the flag's outcome once the job has run. Every five
 * seconds of world time the failure check looks for another job.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobSimpleAction : JobBase
    {
        /// <summary>
        /// newjobT holds the world time of the last job search and limits TryFindJob to one call
        /// per five seconds. It has no JsonProperty, so it is not saved and starts at 0.
        /// </summary>
        float newjobT = 0;
        [JsonProperty]
        public bool Doing = false;

        public JobSimpleAction() : base()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            Doing = false;
        }

        protected override bool OnCheckFaildCondition()
        {
            // Example: with newjobT at 100, a TolSecond of 104.9 runs no search, while at 105
            // newjobT becomes 105 and TryFindJob is called.
            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                if (Worker.JobEngine.TryFindJob() is JobBase job)
                {
                    // If the found job has a smaller BehavioursSort than this one, the check
                    // returns false and this action fails.
                    if(job.BehavioursSort < BehavioursSort)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected override void LockCommand() 
        {
            // The command is locked and unlocked through the base only when MaxDid is positive;
            // with MaxDid zero or below the command stays unlocked.
            if((CMD as CommandSimpleAction).MaxDid > 0)
            {
                base.LockCommand(); 
            }
        }
        protected override void UnLockCommand()
        {
            if ((CMD as CommandSimpleAction).MaxDid > 0)
            {
                base.UnLockCommand();
            }
        }

        /// <summary>
        /// Chooses the animation for the final idle. For "Bury", P1 holds a target NPC ID: "ketou"
        /// is used when the target is older than the worker, of the Wisdom race, and either the
        /// worker is not a Disciple or the target is one too; otherwise "ksXL" is used. For "God",
        /// a LogicStage of zero or below gives "ketou" and a higher one gives "dazuo". Every other
        /// flag uses the command's own Ani.
        /// </summary>
        string GetAni()
        {
            CommandSimpleAction cmd = (CMD as CommandSimpleAction);

            if (cmd.Flag == "Bury")
            {
                Npc target = ThingMgr.Instance.FindThingByID(cmd.P1.Get<int>()) as Npc;
                if (target.Age > Worker.Age && target.Race.RaceType == g_emNpcRaceType.Wisdom && (Worker.Rank != g_emNpcRank.Disciple || (target.Rank == g_emNpcRank.Disciple)))
                {
                    return "ketou";
                }
                else
                {
                    return "ksXL";
                }
            }
            else if (cmd.Flag == "God")
            {
                if (Worker.PropertyMgr.Practice.LogicStage <= 0)
                {
                    return "ketou";
                }
                else
                {
                    return "dazuo";
                }
            }
            else
            {
                return cmd.Ani;
            }
        }

        protected override List<ToilBase> GetToilList()
        {
            CommandSimpleAction cmd = CMD as CommandSimpleAction;

            List<ToilBase> toils = new List<ToilBase>();

            BuildingThing building = null;

            if (cmd.Flag == "TingJiang")
            {//听讲道是在任意讲坛听讲，如果OwnerThing在一个房间里，可以使用该房间的讲坛
                // Outside a room the whole map is searched for a "Practice" building around the
                // command's grid; inside a room, only that room's buildings are searched.
                if (CMD.OwnerThing.AtRoom == null)
                {
                    building = Worker.map.Things.FindBuilding(Worker, 8, "Practice", CMD.GridKey, true, false, 0, 9999, null, null, true);
                }
                else
                {
                    building = CMD.OwnerThing.AtRoom.FindBuilding(Worker, 8, "Practice", CMD.GridKey, true, false, 0, 9999, null, null);
                }
            }

            // This branch is taken when the lecture search found a building, or when the command
            // asks for a work space and its owner is a building; a found lectern takes precedence
            // over the owner.
            if (building != null || (cmd.WorkSpace && cmd.OwnerThing is BuildingThing))
            {
                if (building == null)
                {
                    building = cmd.OwnerThing as BuildingThing;
                }

                int space = building.CheckWorkSpace(false);
                // A space of zero or below skips the lock and jump toils, but the worker still
                // walks to touch the building.
                if (space > 0)
                {
                    toils.Add(new ToilLockWorkSpace(building, space));
                }
                
                toils.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, space));

                if (space > 0)
                {
                    toils.Add(new ToilJump2Building(building, space));
                }
            }
            else
            {
                // The short "GoThing" idle acts as a marker. When it finishes, OnToilFinish adds a
                // walk to a walkable grid beside the owner, and that grid is worked out at that
                // moment.
                toils.Add(new ToilIdle(0.1f).SetFlag("GoThing"));
            }
           
            
            // cmd.Dt and cmd.Dec set the idle's duration and label. The "Begin" flag is what
            // OnToilBegin checks to start the Doing phase.
            toils.Add(new ToilIdle(cmd.Dt, false, cmd.Dec, GetAni()).SetFlag("Begin"));
            return toils;
        }

        /// <summary>
        /// Asks the map for a walkable grid touching okey, taken from the worker's position. A
        /// result of zero or below falls back to okey itself, so the walk then targets the owner's
        /// own grid.
        /// </summary>
        public int GetWalkAbleTouchGrid(int okey)
        {
            int key = Worker.map.GetWalkAbleTouchGrid(Worker.Key, okey);
            if (key <= 0)
            {
                key = okey;
            }
            return key;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {

            if (Did)
            {
                if(CMD != null)
                {
                    CommandSimpleAction cmd = (CMD as CommandSimpleAction);
                    // NpcDid records the worker on the command before any flag-specific outcome
                    // runs.
                    cmd.NpcDid(Worker);

                    if (cmd.Flag == "ThingStory")
                    {//建筑物的剧情
                        // P1 indexes the owner's StoryBnts. The random seed is set to the owner's
                        // ID so that the same building gives the same random draws during the
                        // selection, and the callback reseeds with a random value afterwards.
                        MenuData md = cmd.OwnerThing.def.StoryBnts[cmd.P1.Get<int>()];
                        World.SetRandomSeed(cmd.OwnerThing.ID);
                        if (!string.IsNullOrEmpty(md.Story))
                        {
                            // An empty Place falls back to "_InMap". The SecretData binds the
                            // owning thing and the worker.
                            MapStoryMgr.Instance.TriggerStorySelection(md.Story, Worker, string.IsNullOrEmpty(md.Place) ? "_InMap" : md.Place, new SecretData { Bind = cmd.OwnerThing.ID, DoBind = Worker.ID }
                                , (bool jump) =>
                                {
                                    World.SetRandomSeed(UnityEngine.Random.Range(-9999999, 9999999));
                                }
                                );
                        }
                        // StoryCMD is cleared even when the entry has no story.
                        cmd.OwnerThing.StoryCMD = 0;
                    }
                    else if (cmd.Flag == "Sacrificial")
                    {
                        Worker.SetSpecialFlag(g_emNpcSpecailFlag.FLAG_SACRIFICIAL, 1);
                    }
                    else if(cmd.Flag == "ZhenOpen")
                    {
                        BuildingHelperZhen helper = (CMD.OwnerThing as BuildingThing).Helper as BuildingHelperZhen;
                        helper.Open();
                    }
                    else if (cmd.Flag == "ZhenClose")
                    {
                        BuildingHelperZhen helper = (CMD.OwnerThing as BuildingThing).Helper as BuildingHelperZhen;
                        helper.Close();
                    }
                    else if(cmd.Flag == "NeedTeach")
                    {
                       
                        ShowTeach();
                    }
                    else if (cmd.Flag == "DrewWater")
                    {//打水
                        Worker.map.DropItems("Item_Water", null, 60, Worker.Key);
                    }
                    else if(cmd.Flag == "Alarmbell"){
                        // The bell gets an "Alarmbell" command, every active player NPC except
                        // Disciples has its job interrupted with the same reason, and an effect is
                        // played at the bell's view position.
                        CMD.OwnerThing.AddCommand("Alarmbell");
                        var npcs = Worker.map.Things.GetPlayerActiveNpcs();
                        foreach(var npc in npcs)
                        {
                            if (npc.Rank == g_emNpcRank.Disciple)
                                continue;

                            npc.JobEngine.InterruptJob("Alarmbell");
                        }
                        EffectPool.Instance.GetEffect(100004, CMD.OwnerThing.ViewPos, 5);
                    }
                    else if(cmd.Flag == "Firecracker")
                    {
                        var build = CMD.OwnerThing as BuildingThing;
                        var helper = build.Helper as BuildingHelperFirecracker;
                        // TurnOn is called with false on the building's firecracker helper.
                        helper.TurnOn(false);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the owner NPC's TeachFlag to pick a teacher entry. At -4 or below a random entry
        /// is shown. Otherwise the first match among these cases shows a fixed entry and stores -1,
        /// -2, -3 or -4 in turn: no "Bonfire", no "MaterialWorkPlace", no "Room" area, or a flag
        /// equal to 4. Anything else shows a random entry. Example: a flag of 0 with no Bonfire
        /// shows entry 10000 and stores -1; since -1 is below 2, entry 10000 is shown again as long
        /// as no Bonfire exists.
        /// </summary>
        void ShowTeach()
        {
            Npc t = CMD.OwnerThing as Npc;

            var tp = t.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag);
            if (tp <= -4)
            {
                Wnd_TalkPanel.Talk(TFMgr.Get("神秘修行者"), UILogicMgr.Instance.GetRandomTeacher(), null);
            }
            else if (Worker.world.Warehouse.GetBuildingCount("Bonfire") == 0 && tp < 2)
            {
                Wnd_TalkPanel.Talk(TFMgr.Get("神秘修行者"), UILogicMgr.Instance.GetTeacherData(10000), null);
                t.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -1);
            }
            else if (Worker.world.Warehouse.GetBuildingCount("MaterialWorkPlace") == 0 && tp < 3)
            {
                Wnd_TalkPanel.Talk(TFMgr.Get("神秘修行者"), UILogicMgr.Instance.GetTeacherData(10001), null);
                t.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -2);
            }
            else if (AreaMgr.Instance.CheckArea((a) => {
                return a.def.Name == "Room";
            }) == false && tp < 4)
            {
                Wnd_TalkPanel.Talk(TFMgr.Get("神秘修行者"), UILogicMgr.Instance.GetTeacherData(10002), null);
                t.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -3);
            }
            else if (tp == 4)
            {
                Wnd_TalkPanel.Talk(TFMgr.Get("神秘修行者"), UILogicMgr.Instance.GetTeacherData(10005), null);
                t.SetSpecialFlag(g_emNpcSpecailFlag.TeachFlag, -4);
            }
            else
            {
                Wnd_TalkPanel.Talk(TFMgr.Get("神秘修行者"), UILogicMgr.Instance.GetRandomTeacher(), null);
            }
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            CommandSimpleAction cmd = CMD as CommandSimpleAction;
            // Only non-workspace actions face the owner and start the Doing phase; a WorkSpace
            // command never sets Doing, so it gets no per-second rewards.
            if (toil.Flag == "Begin" && !cmd.WorkSpace)
            {
                Worker.view.Face2Pos(CMD.OwnerThing.Pos);
                Doing = true;
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if(toil.Flag == "GoThing")
            {
                int key = GetWalkAbleTouchGrid(CMD.OwnerThing.Key);
                // The move is locked, and its stop distance is a random value between 0 and 0.5
                // from World.RandomRange.
                AddToil(ToilGoto.GotoGrid(key, g_emPathEndMode.OnPos).SetMoveLock(true).SetMinDis(World.RandomRange(0, 0.5f)));
            }
        }

        /// <summary>
        /// tdt adds up frame time while Doing and is reset to 0 each time it reaches one second,
        /// dropping the surplus. Example: steps of 0.6 and 0.6 reach 1.2, one tick fires, and tdt
        /// restarts at 0.
        /// </summary>
        float tdt = 0;
        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            base.OnStepJob(dt, unit);
            if (Doing)
            {
                tdt += dt;

                if (tdt >= 1)
                {
                    tdt = 0;

                    CommandSimpleAction cmd = CMD as CommandSimpleAction;
                    if (cmd.Flag == "TingJiang")
                    {
                        // Each "TingJiang" tick adds 50 tree experience and rolls a 0.00002 chance
                        // of triggering the "Story_JiangDao" selection.
                        Worker.PropertyMgr.Practice.AddTreeExp(50);

                        if (World.RandomRate(0.00002f))
                        {
                            MapStoryMgr.Instance.TriggerStorySelection("Story_JiangDao", Worker);
                        }
                    }
                }
            }
        }
    }
}
