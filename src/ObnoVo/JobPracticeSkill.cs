/*
 * Runs skill practice. GetToilList may walk to a random grid within 20 grids and reachable, then
 * runs ToilPracticeSkill with a random argument. OnEnterJob records the practice mode at that
 * moment in kind. OnCheckFaildCondition compares later modes against kind and looks for a
 * higher-priority job, at most once every 5 seconds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPracticeSkill : JobBase
    {
        /// <summary>
        /// Serialized here, unlike in JobPractice, so the 5-second throttle continues across a
        /// load.
        /// </summary>
        [JsonProperty]
        private float newjobT;

        /// <summary>
        /// Practice mode recorded at entry, after the base entry logic runs; OnInit only sets it to
        /// None.
        /// </summary>
        [JsonProperty] public g_emPracticeBehaviourKind kind;
        
        public JobPracticeSkill() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            newjobT = 0;
            kind = g_emPracticeBehaviourKind.None;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            base.OnEnterJob(unit);
            kind = Worker.PropertyMgr.Practice.PracticeMode;
        }
        
        protected override bool OnCheckFaildCondition()
        {
            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                // Returns false when the mode has changed to something other than None or kind,
                // except that a switch to Practice is tolerated while TouchNeck is true.
                if (Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.None
                    && Worker.PropertyMgr.Practice.PracticeMode != kind
                    && !(Worker.PropertyMgr.Practice.PracticeMode == g_emPracticeBehaviourKind.Practice
                         && Worker.PropertyMgr.Practice.TouchNeck))
                    return false;

                var job = Worker.JobEngine.TryFindJob();
                // Also returns false when a job with a lower BehavioursSort is available.
                if (job != null && job.BehavioursSort < BehavioursSort)
                    return false;
            }

            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toilList = new List<ToilBase>();
            int targetKey = 0;
            List<int> list = Worker.map.GetActivityScope();
            targetKey = list[World.RandomRange(0, list.Count)];
            if (GridMgr.Inst.sqrDistance(targetKey, Worker.Key) <= 20 * 20 && Worker.map.CheckPath(Worker, targetKey) != 0)
                toilList.Add(ToilGoto.GotoGrid(targetKey, g_emPathEndMode.OnPos));
            // The ToilPracticeSkill argument comes from World.RandomRange(1, 4).
            toilList.Add(new ToilPracticeSkill(World.RandomRange(1, 4)));
            
            return toilList;
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
        }


        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Closes the view's shield and takes the worker out of any building it is in.
            Worker.view.CloseShield();
            Worker.JumpOutFromBuilding(false);
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
