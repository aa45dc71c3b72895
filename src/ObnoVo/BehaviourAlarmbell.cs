namespace ObnoVo
{
    //听到钟声集合
    public class BehaviourAlarmbell : BehaviourBase
    {
        public BehaviourAlarmbell(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommand("Alarmbell", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return null;
            }
            // Everyone gathers at the bell and stands guard while it rings; the job takes no hold on
            // the command, which stays until the bell is stopped.
            return JobMgr.Instance.CreateJob("JobFaceIdle", null, cmd.OwnerThing, 10f, TFMgr.Get("警戒"));
        }
    }
}
