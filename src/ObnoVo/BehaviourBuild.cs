/*
 * Gives the npc a build job for the first Build command the command manager finds within the
 * search range, or none.
 */
namespace ObnoVo
{
    //建造
    public class BehaviourBuild : BehaviourBase
    {
        public BehaviourBuild(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommand("Build", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobBuild", cmd);
        }
    }
}
