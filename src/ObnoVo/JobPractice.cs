/*
 * Runs ordinary cultivation practice. GetToilList looks for a building in three steps: the
 * worker's own practice building, a "Practice" building in the worker's room, then one anywhere on
 * the map. If it finds one, it locks a workspace, walks there and jumps in; if not, it may walk to
 * a random nearby grid. It then always appends ToilPractice. OnCheckFaildCondition checks for a
 * higher-priority job every 5 seconds, and checks the practice mode on every call unless the job
 * is a rest.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPractice : JobBase
    {
        /// <summary>
        /// Taken from the first init argument; when true, the practice-mode check in
        /// OnCheckFaildCondition is skipped.
        /// </summary>
        [JsonProperty]
        private bool isRest;
        
        /// <summary>
        /// Not serialized, so after a load it starts at 0 and the next priority check runs as soon
        /// as world time is at least 5 seconds.
        /// </summary>
        private float newjobT;
        
        public JobPractice() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            isRest = false;
            newjobT = 0;
            if (objs.Length > 0)
                isRest = (bool)objs[0];
        }
        

        protected override bool OnCheckFaildCondition()
        {
            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                // Throttled check: returns false when a job with a lower BehavioursSort is
                // available.
                var job = Worker.JobEngine.TryFindJob();
                if (job != null && job.BehavioursSort < BehavioursSort)
                    return false;
            }
            
            // This check is not throttled: a non-rest job returns false on any call while the mode
            // is something other than Practice or None.
            if (!isRest && Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.Practice
             && Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.None)
                return false;

            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toilList = new List<ToilBase>();
            bool fromRoom = false;
            BuildingThing building = null;
          
            // The worker's own practice building is used only if it has a free workspace and a
            // walkable touch grid from the worker's position.
            if(Worker.MyPractice != null && Worker.MyPractice.CheckWorkSpace(true) > 0 && Worker.MyPractice.GetWalkAbleTouchGrid(Worker.Key) > 0)
            {
                building = Worker.MyPractice;
            }

            if (building == null && Worker.MyRoom != null)
                building = Worker.MyRoom.FindBuilding(Worker, 9999, "Practice", 0, true, true);
            
            if (building == null)
                building = Worker.map.Things.FindBuilding(Worker, 9999, "Practice", 0, true, true);

            
            
            if (building != null)
            {
                // Set whenever a building was found by any of the three searches, which turns off
                // the random-wander fallback.
                fromRoom = true;
                var index = building.CheckWorkSpace(false);
                toilList.Add(new ToilLockWorkSpace(building, index));
                // SetFogFind(true) is applied to this walk only.
                toilList.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, index, false).SetFogFind(true));
                toilList.Add(new ToilJump2Building(building, index));
            }
            
            if (!fromRoom)
            {
                int targetKey = 0;
                List<int> list = Worker.map.GetActivityScope();
                // Fallback: a random activity-scope grid within 20 grids (squared distance at most
                // 400) with a nonzero path check.
                targetKey = list[World.RandomRange(0, list.Count)];
                if (GridMgr.Inst.sqrDistance(targetKey, Worker.Key) <= 20 * 20 && Worker.map.CheckPath(Worker, targetKey) != 0)
                    toilList.Add(ToilGoto.GotoGrid(targetKey, g_emPathEndMode.OnPos));
            }
            
            toilList.Add(new ToilPractice());
            return toilList;
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.JumpOutFromBuilding(false);
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            // The FLAG_CANNOT_UNEQUPT flag is removed before the base entry logic runs.
            Worker.RemoveSpecialFlag(g_emNpcSpecailFlag.FLAG_CANNOT_UNEQUPT);
            base.OnEnterJob(unit);
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
