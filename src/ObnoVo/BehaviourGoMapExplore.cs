/*
 * Takes the GoMapExplore command on the npc itself and starts a JobLeave2Explore with it; with no
 * such command it returns null.
 */
namespace ObnoVo
{
    //外出探索
    public class BehaviourGoMapExplore : BehaviourBase
    {
        public BehaviourGoMapExplore(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("GoMapExplore", npc, npc);
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobLeave2Explore", cmd);
        }
    }
}
