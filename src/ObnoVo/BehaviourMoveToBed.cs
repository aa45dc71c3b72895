/*
 * Returns a JobMoveToBed job for a MoveToBed command found on the npc itself through
 * FindCommandAtThing, or null when the npc has no such command; seachr and tryfind are unused.
 */
namespace ObnoVo
{
    //睡床休息
    public class BehaviourMoveToBed : BehaviourBase
    {
        public BehaviourMoveToBed(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommandAtThing("MoveToBed", npc, npc);
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobMoveToBed",  cmd);
            return result;
        }
    }
}
