/*
 * Moves or sets up a building in stages, returning the first stage still needed on each call. The
 * target BuildingThing named by the command's MoveToID supplies the grid keys to clear. Cuttable
 * plants there are cut first, after equipping an axe if one can be fetched; then loose items are
 * carried out. Only when both are clear is the move itself issued: a building owner gets
 * JobMoveBuilding, and any other owner gets JobSetupBuilding.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    //移动物件
    public class BehaviourMoveBuilding : BehaviourBase
    {
        public BehaviourMoveBuilding(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

           
            Command cmd = CommandMgr.Instance.FindCommand("MoveBuilding", npc.Key, seachr, npc);
            // Covers both no command and a command that is not a CommandMoveBuilding; either way,
            // Check returns null.
            var moveCmd  = cmd as CommandMoveBuilding;
             if (moveCmd == null)
            {
                return result;
            }
             var targetBuild = ThingMgr.Instance.FindThingByID(moveCmd.MoveToID) as BuildingThing;
            if (targetBuild == null)
            {
                return result;
            }
            var keys = targetBuild.GetObstacleKeys();
            List<PlantThing> plants = null; 
            List<ItemThing> items = null;

            //目标位置要清空植物和物品
            for (int i = 0; i < keys.Count; i++)
            {
                PlantThing plant = npc.map.Things.GetThingAtGrid(keys[i], g_emThingType.Plant) as PlantThing;
                // A plant counts only if FreeCount is 1 and it is not Dried. The continue skips
                // the item check on that grid, so a grid holding such a plant adds no item.
                if (plant != null && plant.Lock.FreeCount == 1 && plant.PlantState != g_emPlantState.Dried)
                {
                    if (plants == null) plants = new List<PlantThing>();
                    plants.Add(plant);
                    continue;
                }
                // Items may stay on a virtual building's grids, so only plants are gathered for
                // it.
                if( targetBuild.IsVirtualBuilding) continue; //虚拟建筑的占格能放物品
                ItemThing item = npc.map.Things.GetItemAtGrid(keys[i]);
                if (item == null ) continue; //人 他会自动避让开
				// Any item with a FreeCount of 0 or less aborts the whole check with no job, even
				// if plants were already collected.
				if(item.FreeCount <= 0) return null;
                if (items == null) items = new List<ItemThing>();
                items.Add(item);
            }

            // Plants take precedence over items: with both present, this call returns a cutting or
            // equip job, and the items wait for a later check.
            if (plants != null)
            {
                ItemThing tool = npc.Equip.FindTool("Item_SysAxe");
                if (tool == null)
                {
                    var item = npc.map.Things.FindItem(npc, 9999, "Item_SysAxe");
                    if (item != null && npc.CheckEquipCell(item) != g_emEquipType.None)
                    {
                        Command cmd1 = npc.AddCommand("EquipItem", item);
                        result = JobMgr.Instance.CreateJob("JobEquipItem", cmd1);
                        return result;
                    }
                }

                // Cutting proceeds even without an axe when none could be fetched.
                result = JobMgr.Instance.CreateJob("JobCutoff", null, plants, true);
                return result;
            }
             if (items != null)
            {
                result = JobMgr.Instance.CreateJob("JobCarryOut", null, items);
                return result;
            }

            if (cmd.OwnerThing.ThingType == g_emThingType.Building)
            {
                result = JobMgr.Instance.CreateJob("JobMoveBuilding", cmd);
            }
            else
            {
                result = JobMgr.Instance.CreateJob("JobSetupBuilding", cmd);
            }
           
            return result;
        }
    }
}
