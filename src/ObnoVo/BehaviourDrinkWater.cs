/*
 * Chooses where a thirsty npc drinks and fills the npc's own DrinkWater command for JobDrinkWater.
 * WorkParam0 holds the thirst level, WorkParam1 the source and WorkParam2 its kind: 1 for a
 * carried item, 0 for an item on the map, 3 for a water tank, 2 for a terrain key. Sources are
 * tried in that order, and the first one found wins.
 */
using System;

namespace ObnoVo
{
    //喝水
    public class BehaviourDrinkWater : BehaviourBase
    {
        public BehaviourDrinkWater(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("DrinkWater", npc, npc);
            // The DrinkWater command stays on the npc at every level; level 1 means satisfied.
            if (cmd == null || cmd.WorkParam0 == null || (int)cmd.WorkParam0 < 2)
            {
                return null;
            }
            // One filter serves both the bag search and the map search, so carried water and
            // stored water meet the same rule.
            Func<ItemThing, bool> canDrink = (ItemThing it) =>
            {
                return it.def.Item.Food != null && it.def.Item.Food.Water > 0 && it.def.Item.Food.EatDirectable > 0;
            };
            ItemThing item = npc.Bag.FindItemByTag("Water", false, 0, 9999, canDrink);
            int where = 1;
            if (item == null)
            {
                item = npc.map.Things.FindItem(npc, 9999, null, 0, true, "Water", 0, 9999, canDrink);
                where = 0;
            }
            if (item != null)
            {
                cmd.WorkParam1 = item;
                cmd.WorkParam2 = where;
                return JobMgr.Instance.CreateJob("JobDrinkWater", cmd);
            }
            // A water tank with water and a free place to stand.
            BuildingThing tank = npc.map.Things.FindBuilding(npc, 9999, null, 0, true, false, 0, 9999, (BuildingThing b) =>
            {
                int left;
                return b.def.Name == "WaterTank" && b.CheckWorkSpace(true) > 0 && b.Bag.FindItem("Item_Water", 1, out left, true) != null;
            });
            if (tank != null)
            {
                // The tank goes in as the building itself, not its key, and kind 3 tells the job
                // to draw from it.
                cmd.WorkParam1 = tank;
                cmd.WorkParam2 = 3;
                return JobMgr.Instance.CreateJob("JobDrinkWater", cmd);
            }
            // Otherwise open water nearby, and when very thirsty any ground water at all.
            int key = npc.map.Terrain.RandomTerrain(npc.Key, "ShallowWater", false, 0, 30);
            if (npc.map.Terrain.GetTerrain(key).Name != "ShallowWater")
            {
                // Example: at level 2 with no ShallowWater found, no job is made. At level 3 or
                // more, the npc's own key is used, so it drinks where it stands.
                if ((int)cmd.WorkParam0 < 3)
                {
                    return null;
                }
                key = npc.Key;
            }
            cmd.WorkParam1 = key;
            cmd.WorkParam2 = 2;
            return JobMgr.Instance.CreateJob("JobDrinkWater", cmd);
        }
    }
}
