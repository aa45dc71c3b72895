/*
 * Takes the EquipItem command placed on the npc itself and wraps it in a JobEquipItem; with no
 * such command it returns null.
 */
namespace ObnoVo
{
    //装备物品
    public class BehaviourEquipItem : BehaviourBase
    {
        public BehaviourEquipItem(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("EquipItem", npc, npc);
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobEquipItem", cmd);
        }
    }
}
