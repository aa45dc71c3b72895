namespace ObnoVo
{
    //修炼
    public class BehaviourBasePractice : BehaviourBase
    {
        public BehaviourBasePractice(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            if (!npc.CanDoAction)
            {
                return null;
            }
            if (Kind == g_emBehaviourKind.Free)
            {
                // Disciples spend their free time in the practice mode they were set to.
                if (npc.Rank == g_emNpcRank.Disciple && !npc.HardZJ)
                {
                    // A breakthrough the player started comes before the practice mode.
                    Command cmd = CommandMgr.Instance.FindCommandAtThing("BrokenNeck", npc, npc);
                    if (cmd != null)
                    {
                        return JobMgr.Instance.CreateJob("JobBrokenNeck", cmd);
                    }
                    if (npc.PropertyMgr.Practice.PracticeMode == g_emPracticeBehaviourKind.Skill)
                    {
                        return JobMgr.Instance.CreateJob("JobFeelEsoterica", null);
                    }
                    if (npc.PropertyMgr.Practice.PracticeMode == g_emPracticeBehaviourKind.Quiet)
                    {
                        return JobMgr.Instance.CreateJob("JobFree", null);
                    }
                    // At a neck the stage can't rise, so he practises his skills instead.
                    if (npc.PropertyMgr.Practice.TouchNeck)
                    {
                        return JobMgr.Instance.CreateJob("JobPracticeSkill", null);
                    }
                    return JobMgr.Instance.CreateJob("JobPractice", null, false);
                }
                return JobMgr.Instance.CreateJob("JobBasePractice", null, true);
            }
            // As a need it only runs in the practice hours of the school's time plan.
            if (SchoolMgr.Instance.GetTimePlanning() != g_emTimePlanning.Practice)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobBasePractice", null, false);
        }
    }
}
