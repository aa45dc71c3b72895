/*
 * Removes the floor on the command owner's grid. OnInit requires the owner to be a SpaceThing. The
 * worker walks until touching that grid key, and then the floor-removal toil runs on the same key.
 * The failure check never fails, and leaving after the job has run finishes the command.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobRemoveFloor : JobBase
    {
        SpaceThing space;
        public JobRemoveFloor() : base()
        {

        }

        protected override void OnInit(params object[] objs)
        {
            space = CMD.OwnerThing as SpaceThing;
            GException.G_Assert(space != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            // Touch end mode means the worker only has to reach the grid's edge, not stand on it.
            toils.Add(ToilGoto.GotoGrid(space.Key, g_emPathEndMode.Touch));
            toils.Add(new ToilRemoveFloor(space.Key));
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
