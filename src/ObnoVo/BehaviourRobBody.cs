/*
 * Turns the npc's own RobBodyLow command, or RobBodyHigh when there is none, into a JobRobBody.
 * Low wins when both exist, and with neither no job is made.
 */
namespace ObnoVo
{
    //夺舍
    public class BehaviourRobBody : BehaviourBase
    {
        public BehaviourRobBody(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("RobBodyLow", npc, npc);
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommandAtThing("RobBodyHigh", npc, npc);
            }
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobRobBody", cmd);
        }
    }
}
