/*
 * Looks for a Harvest command through CommandMgr.FindCommand, passing the npc's Key, seachr (10000
 * by default) and the npc. A found command is wrapped in a JobHarvest job; with no command, Check
 * returns null.
 */
namespace ObnoVo
{
    //区域采集
    public class BehaviourHarvest : BehaviourBase
    {
        public BehaviourHarvest(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
           
            Command cmd = CommandMgr.Instance.FindCommand("Harvest", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobHarvest",  cmd);
            return result;
        }
    }
}
