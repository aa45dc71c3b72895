/*
 * Makes the worker practise, either as scheduled practice or as free practice chosen by the first
 * init argument. The toil list seats the worker in a building tagged BasePractice when one is
 * found or already occupied. Otherwise it may walk to a nearby random spot in the activity scope.
 * ToilBasePractice always comes last. The failure check ends scheduled practice outside the
 * Practice and None time plans. In free mode it polls the job engine every 5 seconds of world time
 * and yields to a job with a lower BehavioursSort.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ObnoVo
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public class JobBasePractice : JobBase
    {
        /// <summary>
        /// Serialized, so a loaded job keeps its mode. newjobT is not serialized and starts again
        /// from zero.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        bool freepractice;
        /// <summary>
        /// World time of the last job re-check in free mode.
        /// </summary>
        float newjobT;
        public JobBasePractice() : base()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            newjobT = 0;
            freepractice = false;
            // An optional first argument, cast to bool, switches the job to free practice.
            if (objs.Length >0)
            {
                freepractice = (bool)objs[0];
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            // Scheduled practice fails whenever the school's time plan is anything other than None
            // or Practice.
            if(!freepractice) {
                switch (SchoolMgr.Instance.GetTimePlanning()) {
                    case g_emTimePlanning.None:
                        break;
                    case g_emTimePlanning.Practice:
                        break;
                    default:
                        if (!freepractice)
                        {
                            return false;
                        }
                        break;
                }
            }
            else
            {
                // Throttles the job search to once per 5 seconds. For example, with newjobT at 0
                // and TolSecond at 12.3, the check runs and newjobT becomes 12.3, so the next
                // check waits until 17.3 or later.
                if(World.Instance.TolSecond - newjobT >= 5)
                {
                    newjobT = World.Instance.TolSecond;
                    var job = Worker.JobEngine.TryFindJob();
                    // Only a job with a lower BehavioursSort than this one ends free practice.
                    // Equal or higher values leave it running.
                    if(job != null && job.BehavioursSort <BehavioursSort)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
                      
            //任务成功判断，当可以修炼一次，就是一次成功。
            bool inbuilding = false;
            if (Worker.InBuilding == null || Worker.InBuilding.TagData.CheckTag("BasePractice") <= 0)
            {
                // Free practice searches within 10 and scheduled practice within 100 for a
                // BasePractice building. When one is found, the worker locks a work space in it,
                // walks there and jumps in.
                BuildingThing building = Worker.map.Things.FindBuilding<BuildingThing>(Worker, freepractice ? 10: 100, "BasePractice", 0, true, true, 0, 9999, null, null, true);
               
                if(building!=null)
                {
                    inbuilding = true;
                    int workThingKey = building.CheckWorkSpace();
                    toils.Add(new ToilLockWorkSpace(building, workThingKey));
                    toils.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workThingKey));
                    toils.Add(new ToilJump2Building(building, workThingKey));
                }
            }
            
            // A worker already inside a BasePractice building also counts, which skips the random
            // walk below.
            if(Worker.InBuilding != null  && Worker.InBuilding.TagData.CheckTag("BasePractice") > 0)
            {
                inbuilding = true;
            }
            if(!inbuilding)
            {
                int key = 0;
                List<int> scope = Worker.map.GetActivityScope();
                // Picks one random key from the map's activity scope as a candidate spot to
                // practise.
                key = scope[World.RandomRange(0, scope.Count)];
                if(Worker.CheckKeyStayOK(key))
                {
                    // sqrDistance is squared, so 200 allows a move of about 14 grid units (14² =
                    // 196). If any check fails, no goto is added and practice starts where the
                    // worker stands.
                    if ((GridMgr.Inst.sqrDistance(key, Worker.Key) <= 200) && Worker.map.CheckPath(Worker, key, g_emPathEndMode.OnPos, true, true) != g_map_path_status.noway)
                    {

                        toils.Add(ToilGoto.GotoGrid(key));
                    }
                }
            }
            
            //开始修炼
            toils.Add(new ToilBasePractice(freepractice));

            return toils;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {

        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
