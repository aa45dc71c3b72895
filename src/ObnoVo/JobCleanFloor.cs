/*
 * Builds a two-step cleaning routine for the worker: walk onto the command owner's grid cell with
 * movement locked, then idle for a time that shrinks as the worker's CleanSpeed property grows.
 * The command is finished when the job is left with Did set.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 打扫Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobCleanFloor : JobBase
    {
        public JobCleanFloor()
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
            List<ToilBase> list = new List<ToilBase>();
            list.Add(ToilGoto.GotoGrid(CMD.OwnerThing.Key, g_emPathEndMode.OnPos).SetMoveLock(true));
            // Mathf.Lerp clamps its factor to 0..1, so CleanSpeed 0 gives 10, CleanSpeed 0.85
            // gives 5.5, and anything from 1.7 up gives 1 as the idle's first argument.
            list.Add(new ToilIdle(Mathf.Lerp(10f, 1f, Worker.GetProperty("CleanSpeed") / 1.7f), false, TFMgr.Get("扫地"), "Saodi"));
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
