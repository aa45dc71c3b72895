/*
 * Runs a spell of esoteric comprehension for an NPC. On entry it sets the practice behaviour kind
 * to Skill, and ends at once if no esoterica is equipped. Its toils may walk to a random nearby
 * grid, then idle for a long time with a sitting or book-reading animation. Once the "Doing" toil
 * begins, OnToilBegin sets doing, and from then on OnStepJob drains the Practice need and adds
 * esoterica experience every tick. OnCheckFaildCondition runs its real checks at most once every 5
 * seconds of world time.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFeelEsoterica : JobBase
    {
        /// <summary>
        /// World time of the last full check in OnCheckFaildCondition; it starts at 0, so the first
        /// check runs as soon as world time reaches 5 seconds.
        /// </summary>
        [JsonProperty]
        private float newjobT;

        /// <summary>
        /// Stays false while the worker is walking, so no experience is gained until the "Doing"
        /// idle toil has begun; it is serialized, so a reloaded job keeps ticking.
        /// </summary>
        [JsonProperty]
        private bool doing;
        
        /// <summary>
        /// Animation names picked at random in place of "dazuo" when the reading roll in
        /// GetToilList succeeds.
        /// </summary>
        private string[] readbooks = new string[]{
            "Setbook",
            "Standbook",
        };
        
        public JobFeelEsoterica()
        { }

        protected override void OnInit(params object[] objs)
        {
            newjobT = 0;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            base.OnEnterJob(unit);
            
            // OnLeaveJob puts this back to None, so the Skill kind lasts only as long as the job.
            Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.Skill);

            // With no esoterica equipped, the mode is reset to None only if it was Skill, so other
            // modes are left as they are, and the job finishes before any toil runs.
            if (Worker.Equip.GetEquip(g_emEquipType.Esoterica) == null)
            {
                if (Worker.PropertyMgr.Practice.PracticeMode == g_emPracticeBehaviourKind.Skill)
                    Worker.PropertyMgr.Practice.ChangeMode(g_emPracticeBehaviourKind.None);
                FinishJob();
            }
        }
        
        protected override bool OnCheckFaildCondition()
        {
            // Throttle: with newjobT at 100, calls at world time 101 to 104 skip straight to
            // returning true, and the call at 105 runs the checks and moves newjobT to 105.
            if (World.Instance.TolSecond - newjobT >= 5)
            {
                newjobT = World.Instance.TolSecond;
                // Returns false when the worker's practice mode has moved to anything other than
                // None or Skill.
                if (Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.None
                 && Worker.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.Skill)
                    return false;

                // Also returns false when the job engine finds a job whose BehavioursSort is lower
                // than this one's.
                var job = Worker.JobEngine.TryFindJob();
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
            // Picks a random grid key from the map's activity scope as a place to meditate.
            targetKey = list[World.RandomRange(0, list.Count)];
            // Walks there only if it is within 20 grids (squared distance at most 400) and the
            // path check returns nonzero; otherwise the worker idles where it stands.
            if (GridMgr.Inst.sqrDistance(targetKey, Worker.Key) <= 20 * 20 && Worker.map.CheckPath(Worker, targetKey) != 0)
                toilList.Add(ToilGoto.GotoGrid(targetKey, g_emPathEndMode.OnPos));
            string ani = "dazuo";
            // A book animation needs a LostHand flag count below 2, a Feeling value above 0.3, and
            // a 50% roll; if any of these fails, "dazuo" is used.
            if (Worker.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) < 2 && Worker.PropertyMgr.GetBodyFunction(g_emNpcBasePropertyType.Feeling) > 0.3f 
                && World.RandomRate(0.5f))
                ani = readbooks[World.RandomRange(0, readbooks.Length)];
            // The duration is 600 scaled by a factor from 0.8 to 1.2, so it runs 480 to 720
            // seconds; the "Doing" flag is what OnToilBegin watches for.
            toilList.Add(new ToilIdle(World.RandomRange(0.8f,1.2f)* 600f, false, TFMgr.Get("参悟"), ani).SetFlag("Doing"));
            return toilList;
        }

        protected override void OnStepJob(float dt, KStateQUnit unit)
        {
            if (!doing)
                return;
            // Finishes once the Practice need reaches level 3 or more.
            if (Worker.Needs.GetNeedLevel(g_emNeedType.Practice) >= 3)
            {
                FinishJob();
                return;
            }
            
            // Drains 0.2 of the need per second, so a tick with dt 0.5 subtracts 0.1.
            Worker.Needs.AddNeedValue(g_emNeedType.Practice, -0.2f * dt);
            
            // Adds experience at twice the elapsed time, and ends the job when AddEsotericaExp
            // returns true.
            if (Worker.PropertyMgr.Practice.AddEsotericaExp(dt * 2, Worker, g_emEsotericaType.None))
                FinishJob();
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            if (toil.Flag == "Doing")
                doing = (true);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.PropertyMgr.Practice.SetBehavourKind(g_emPracticeBehaviourKind.None);
            Worker.JumpOutFromBuilding(false);
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
