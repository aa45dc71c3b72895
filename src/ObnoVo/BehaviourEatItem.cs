/*
 * Takes the EatItem command placed on the npc itself and wraps it in a JobEatItem; with no such
 * command it returns null.
 */
namespace ObnoVo
{
    //吃指定物品
    public class BehaviourEatItem : BehaviourBase
    {
        public BehaviourEatItem(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("EatItem", npc, npc);
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobEatItem", cmd);
        }
    }
}
