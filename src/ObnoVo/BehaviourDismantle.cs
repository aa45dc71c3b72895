/*
 * Finds a Dismantle command within seachr of the npc and wraps it in a JobDismantle; with none
 * found it returns null and no job is made.
 */
namespace ObnoVo
{
    //拆除
    public class BehaviourDismantle : BehaviourBase
    {
        public BehaviourDismantle(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommand("Dismantle", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobDismantle", cmd);
        }
    }
}
