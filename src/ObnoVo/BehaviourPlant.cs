/*
 * Turns a Plant command into either a planting job or the preparation it needs. The command's
 * owner is read as a SpaceThing, and a locked current thing means planting is already under way,
 * so no job is given. A missing sickle is fetched first when possible. A current plant that is the
 * wrong kind for the AreaPlant, dead, or past Ripe is cut before JobPlant is returned.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    //植物
    public class BehaviourPlant : BehaviourBase
    {
        public BehaviourPlant(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommand("Plant", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return result;
            }
            // Assumes the Plant command's owner is a SpaceThing; any other owner leaves spaceThing
            // null, and the next line throws.
            var spaceThing = cmd.OwnerThing as SpaceThing;
            if (spaceThing.CurThing != null && spaceThing.CurThing.Lock.IsLocked)
            {
                //植物已经在种植之中
                return result;
            }
			
            var tool = npc.Equip.FindTool("Item_SysSickle");
            if (tool == null)
            {
                var item = npc.map.Things.FindItem(npc, 9999, "Item_SysSickle");
                if (item != null && npc.CheckEquipCell(item) != g_emEquipType.None)
                {
                    Command cmd1 = npc.AddCommand("EquipItem", item);
                    result = JobMgr.Instance.CreateJob("JobEquipItem", cmd1);
                    return result;
                }
            }
            // This runs after the sickle step, so a dead plant in the slot yields JobEquipItem
            // first when a sickle is fetchable, and JobCutoff only on a later check.
            if (spaceThing.CurThing != null)
            {
                // PlantState > Ripe relies on enum order: every state declared after Ripe counts
                // as past it.
                if (spaceThing.CurThing.def.Name != (spaceThing.ParentArea as AreaPlant).PlantName || !(spaceThing.CurThing as PlantThing).IsAlive || (spaceThing.CurThing as PlantThing).PlantState > g_emPlantState.Ripe)
                {
                    result = JobMgr.Instance.CreateJob("JobCutoff", null, new List<PlantThing>() {spaceThing.CurThing  as PlantThing}, true);
                    return result;
                }
            }
           

            result = JobMgr.Instance.CreateJob("JobPlant",  cmd);
            return result;
        }
    }
}
