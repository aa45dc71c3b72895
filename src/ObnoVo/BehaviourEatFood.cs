using System;

namespace ObnoVo
{
    //吃饭
    public class BehaviourEatFood : BehaviourBase
    {
        public BehaviourEatFood(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("EatFood", npc, npc);
            // The EatFood command stays on the npc at every level; level 1 means satisfied.
            if (cmd == null || cmd.WorkParam0 == null || (int)cmd.WorkParam0 < 2)
            {
                return null;
            }
            Func<ItemThing, bool> canEat = (ItemThing it) =>
            {
                return it.def.Item.Food != null && it.def.Item.Food.Nutrition > 0 && it.def.Item.Food.EatDirectable > 0;
            };
            // Food carried comes first, then the nearest food on the map.
            ItemThing item = npc.Bag.FindItemByTag("Food", false, 0, 9999, canEat);
            int where = 1;
            if (item == null)
            {
                item = npc.map.Things.FindItem(npc, 9999, null, 0, true, "Food", 0, 9999, canEat);
                where = 0;
            }
            if (item != null)
            {
                cmd.WorkParam1 = item;
                cmd.WorkParam2 = where;
            }
            else if ((int)cmd.WorkParam0 >= 4)
            {
                // Starving with nothing to eat: the earth underfoot.
                cmd.WorkParam1 = npc.Key;
                cmd.WorkParam2 = 2;
            }
            else
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobEatFood", cmd);
        }
    }
}
