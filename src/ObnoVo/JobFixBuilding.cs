/*
 * Walks the worker to the building that owns the command and runs a repair toil on it, finishing
 * the command only when the job succeeded.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFixBuilding : JobBase
    {
        BuildingThing Building;

        public JobFixBuilding()
        {


        }

        protected override void OnInit(params object[] objs)
        {
            
            // The command's owner is taken as the building to repair and asserted to be one.
            Building = CMD.OwnerThing as BuildingThing;

            GException.G_Assert(Building != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }


        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();

            toils.Add(ToilGoto.GotoThing(Building));

            toils.Add(new ToilFixBuilding(Building));

            return toils;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CMD.FinishCommand();
            }
        }
    }
}
