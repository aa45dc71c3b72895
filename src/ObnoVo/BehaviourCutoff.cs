/*
 * Finds a Cutoff command near the npc, or a Log command when there is none, and turns it into a
 * JobCutoff. If the npc lacks an Item_SysAxe and one lies on the map that it can equip, a
 * JobEquipItem is returned instead. The cut command is left as it is, so a later Check can take it
 * up.
 */
namespace ObnoVo
{
    //砍伐
    public class BehaviourCutoff : BehaviourBase
    {
        public BehaviourCutoff(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommand("Cutoff", npc.Key, seachr, npc);
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommand("Log", npc.Key, seachr, npc);
            }
            if (cmd == null)
            {
                return null;
            }
            // Fetches an axe first when one can be equipped.
            if (npc.Equip.FindTool("Item_SysAxe") == null)
            {
                var item = npc.map.Things.FindItem(npc, 9999, "Item_SysAxe");
                // A None equip cell means the axe fits no slot, so the cut goes ahead without it.
                if (item != null && npc.CheckEquipCell(item) != g_emEquipType.None)
                {
                    Command cmd1 = npc.AddCommand("EquipItem", item);
                    return JobMgr.Instance.CreateJob("JobEquipItem", cmd1);
                }
            }
            return JobMgr.Instance.CreateJob("JobCutoff", cmd);
        }
    }
}
