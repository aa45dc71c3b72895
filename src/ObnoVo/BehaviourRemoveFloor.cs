/*
 * Looks up a RemoveFloor command via CommandMgr.FindCommand with the npc's Key and seachr, and
 * returns it as a JobRemoveFloor job, or null when none is found.
 */
namespace ObnoVo
{
    //移除地板
    public class BehaviourRemoveFloor : BehaviourBase
    {
        public BehaviourRemoveFloor(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommand("RemoveFloor", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobRemoveFloor",  cmd);
            return result;
        }
    }
}
