/*
 * Looks up a MoveNpc command via CommandMgr.FindCommand with the npc's Key and seachr, and returns
 * it as a JobMoveNpc job, or null when none is found.
 */
namespace ObnoVo
{
    //搬移NPC
    public class BehaviourMoveNpc : BehaviourBase
    {
        public BehaviourMoveNpc(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

            Command cmd = CommandMgr.Instance.FindCommand("MoveNpc", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobMoveNpc",  cmd);
            return result;
        }
    }
}
