/*
 * Looks up a Slaughter command via CommandMgr.FindCommand with the npc's Key and seachr, and
 * returns it as a JobSlaughter job, or null when none is found.
 */
namespace ObnoVo
{
    //屠宰
    public class BehaviourSlaughter : BehaviourBase
    {
        public BehaviourSlaughter(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommand("Slaughter", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobSlaughter",  cmd);
            return result;
        }
    }
}
