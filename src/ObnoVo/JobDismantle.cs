/*
 * Dismantles the BuildingThing that owns the command: the worker walks until it touches the
 * building, then runs the dismantle toil. The command is finished when the job is left with Did
 * set.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 拆除Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobDismantle : JobBase
    {
        private BuildingThing Building;

        public JobDismantle()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // An owner that is not a BuildingThing leaves Building null and trips the assertion
            // below.
            Building = CMD.OwnerThing as BuildingThing;
            GException.G_Assert(Building != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            list.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch, 0));
            list.Add(new ToilDismantle(Building));
            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (this.Did && CMD != null)
            {
                CMD.FinishCommand(false);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
