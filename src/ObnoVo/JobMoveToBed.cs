/*
 * Puts a worker to rest in a building named by the command, or rests it where it stands when there
 * is no such building or it is already inside. After resting it runs a final ToilJump2Building
 * with null. OnInit marks the job as one that cannot be interrupted.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMoveToBed : JobBase
    {
        public JobMoveToBed()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            CantInterruptJob = true;
        }

        protected override bool OnCheckFaildCondition()
        {
            if (!Worker.CanDoAction)
            {
                return false;
            }
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> TB_List = new List<ToilBase>();

            if (CMD != null)
            {
                // WorkParam0 must be a BuildingThing; anything else skips the walk.
                BuildingThing Building = CMD.WorkParam0 as BuildingThing;
                if (Building != null && Worker.InBuilding != Building)
                {
                    // The workspace is locked first, so the walk and the jump use the same slot.
                    int workspace = Building.CheckWorkSpace(false);
                    TB_List.Add(new ToilLockWorkSpace(Building, workspace));
                    TB_List.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch, workspace));
                    TB_List.Add(new ToilJump2Building(Building, workspace));
                }
            }
            TB_List.Add(new ToilTakeRest(true));
            TB_List.Add(new ToilJump2Building(null, 0, true));


            return TB_List;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
            }
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Locks held by a pending EatFood command are released before resting begins.
            var cmd = Worker.CheckCommandSingle("EatFood", false);
            if (cmd != null)
            {
                cmd.UnLockAllByOwner(Worker);
            }

            base.OnEnterJob(unit);
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
