/*
 * Takes the ReceiveApprentice command on the npc itself and wraps it in a JobReceiveApprentice;
 * with no such command it returns null.
 */
namespace ObnoVo
{
    //拜师
    public class BehaviourReceiveApprentice : BehaviourBase
    {
        public BehaviourReceiveApprentice(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("ReceiveApprentice", npc, npc);
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobReceiveApprentice", cmd);
        }
    }
}
