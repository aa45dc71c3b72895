/*
 * Hands an npc a Mine command as JobMine, but first sends it to equip a pickaxe when it has none
 * and one can be found and fitted. When the equip job is returned, the Mine command is not
 * attached to it.
 */
namespace ObnoVo
{
    //挖石头
    public class BehaviourMine : BehaviourBase
    {
        public BehaviourMine(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommand("Mine", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return result;
            }

            ItemThing tool = npc.Equip.FindTool("Item_SysPickaxe");
            if (tool == null)
            {
                // 9999 is the search range for the tool; with no fitting pickaxe in range, the npc
                // is given JobMine without one.
                var item = npc.map.Things.FindItem(npc, 9999, "Item_SysPickaxe");
                if (item != null && npc.CheckEquipCell(item) != g_emEquipType.None)
                {
                    Command cmd1 = npc.AddCommand("EquipItem", item);
                    result = JobMgr.Instance.CreateJob("JobEquipItem", cmd1);
                    return result;
                }
            }

            result = JobMgr.Instance.CreateJob("JobMine",  cmd);
            return result;
        }
    }
}
