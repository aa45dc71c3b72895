/*
 * Runs a leisure activity at a building. A work space slot is reserved, the worker walks to touch
 * the building, jumps into that slot, performs the FunBase activity, and then jumps back out. The
 * building is saved by ID and looked up again on load. The failure check ends the job once the
 * building is null or no longer valid.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPlayWithBuilding : JobBase
    {
        BuildingThing build = null;
        public int FunID = 0;
        public JobPlayWithBuilding() : base()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            FunID = 0;
            // objs[0] must be the building; a non-building argument leaves build null, and the
            // failure check then ends the job.
            build = objs[0] as BuildingThing;
        }

        protected override bool OnCheckFaildCondition()
        {
            if (build == null || !build.IsValid)
            {
                return false;
            }

            return true;
        }

        protected override void OnGetSaveData(SaveLoad.SL_Job data)
        {
            if(build != null)
            {
                data.nP1 = build.ID;
            }
        }

        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            build = ThingMgr.Instance.FindThingByID(data.nP1) as BuildingThing;
        }

        protected override List<ToilBase> GetToilList()
        {
            // A FunID of zero or below means none was set, so the id comes from the command's
            // WorkParam1. OnInit resets FunID to 0, which makes this fallback the default.
            FunBase fun = Worker.Fun.GetFunBase(FunID <= 0 ? (int)CMD.WorkParam1 : FunID);

            List<ToilBase> toils = new List<ToilBase>();
            // One slot index from CheckWorkSpace(false) is shared by the lock, goto and jump
            // toils, so all three refer to the same place.
            int space = build.CheckWorkSpace(false);
            toils.Add(new ToilLockWorkSpace(build, space));

            toils.Add(ToilGoto.GotoThing(build, g_emPathEndMode.Touch, space).SetMinDis(0.5f));

            ToilBase jumpto = new ToilJump2Building(build, space);
            toils.Add(jumpto);

            toils.Add(new ToilGetFun(fun));
            // A null building with the flag true is the jump back out after the activity.
            jumpto = new ToilJump2Building(null, 0, true);
            toils.Add(jumpto);
            return toils;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                if (CMD != null)
                {
                    CMD.FinishCommand(false, false);
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
           
        }
    }
}
