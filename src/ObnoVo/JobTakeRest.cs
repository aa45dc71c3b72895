/*
 * Sends the worker to rest. When WorkParam0 is below 3 and the worker's health is not Normal, it
 * uses the worker's own valid bed or, for player Wisdom-race NPCs, searches for a free shareable
 * "Sleep" building, then reserves its work space, walks there and jumps in. If no bed is usable,
 * player Wisdom-race NPCs walk to a random grid in a "Room" area instead. Each path ends with the
 * rest toil. Entering the job releases the worker's locks on an "EatFood" command, and leaving
 * always jumps the worker out of any building.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobTakeRest : JobBase
    {
        public JobTakeRest() : base()
        {

        }

        protected override void OnInit(params object[] objs)
        { 
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            // A WorkParam0 of 3 or more skips all bed and room searching, so the worker rests on
            // the spot.
            if ((int)CMD.WorkParam0 < 3)
            {
                if(Worker.HealthState != g_emNpcHealthState.Normal)
                {
                    Thing bed = null;
                    if (Worker.MyBed != null && Worker.MyBed.IsValid)
                    {
                        bed = Worker.MyBed;
                    }
                    else if(Worker.IsPlayerThing && Worker.Race.RaceType == g_emNpcRaceType.Wisdom)
                    {
                        //找床 
                        bed = Worker.map.Things.FindBuilding(Worker, 1000, "Sleep", 0, true, true, 0, 9999, (BuildingThing t) =>
                        {
                            // A candidate must have a free owner slot and a positive
                            // CanShareThisBed result for this worker.
                            if (t.HaveFreeOwner())
                            {
                                return GameDefine.CanShareThisBed(t, Worker) > 0;
                            }

                            return false;
                        });
                    }

                    // FixBed runs on whichever bed was chosen, before the usability checks below.
                    if(bed != null)
                    {
                        (bed as BuildingThing).FixBed();
                    }
                    
                    // The bed is used only if it has a walkable touch grid from the worker and
                    // CheckWorkSpace(true) is positive; the slot actually reserved comes from a
                    // separate CheckWorkSpace(false) call.
                    if (bed != null && (bed as BuildingThing).GetWalkAbleTouchGrid(Worker.Key) > 0 && (bed as BuildingThing).CheckWorkSpace(true) > 0)
                    {
                        BuildingThing building = (BuildingThing)bed;
                        
                        int space = building.CheckWorkSpace(false);
                        // A -1 here, after the check above passed, is reported through the assert
                        // and adds no bed toils.
                        if (space != -1)
                        {
                            toils.Add(new ToilLockWorkSpace(building, space));
                            toils.Add(ToilGoto.GotoThing(bed, g_emPathEndMode.Touch, space));

                            ToilBase jumpto = new ToilJump2Building(building, space);
                            toils.Add(jumpto);
                        }
                        else
                        {
                            GException.G_Assert(false, "bed error");
                        }
                    }
                    else if (Worker.IsPlayerThing && Worker.Race.RaceType == g_emNpcRaceType.Wisdom)
                    {
                        var key = AreaMgr.Instance.RandomAreaSpace("Room", Worker);
                        // A key of 0 means no room space was found, and CheckKeyStayOK must also
                        // accept the grid before the walk is added.
                        if (key != 0 && Worker.CheckKeyStayOK(key))
                        {
                            toils.Add(ToilGoto.GotoGrid(key));
                        }
                    }
                }
            }

            toils.Add(new ToilTakeRest());
            return toils;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // An "EatFood" command on the worker, if any, has all of the worker's locks on it
            // released, so the food can be taken by others while the worker rests.
            Command cmd = Worker.CheckCommandSingle("EatFood");
            if (cmd != null)
            {
                cmd.UnLockAllByOwner(Worker);
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.JumpOutFromBuilding();
            if (Did)
            {
                if(CMD != null)
                {
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
