/*
 * Sends the worker alone to touch the Thing held in the command's WorkParam0, as a single movement
 * toil, and finishes the command on leaving once Did is set.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 独自前往某地的Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobCloseTo : JobBase
    {
        private Thing target;

        public JobCloseTo()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // WorkParam0 is read with as, so a value that is not a Thing leaves target null.
            target = CMD.WorkParam0 as Thing;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();
            // The last GotoThing argument is true only when the target is an Npc.
            list.Add(ToilGoto.GotoThing(target, g_emPathEndMode.Touch, 0, target.ThingType == g_emThingType.Npc));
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
