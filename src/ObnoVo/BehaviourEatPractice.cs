/*
 * Finds food for the npc's own PracticeFood command and passes it to JobEatPracticeFood. A carried
 * item tagged Food is tried first (WorkParam2 = 1), then an item on the map (WorkParam2 = 0). With
 * neither, no job is made.
 */
using System;

namespace ObnoVo
{
    //服用修炼食物
    public class BehaviourEatPractice : BehaviourBase
    {
        public BehaviourEatPractice(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("PracticeFood", npc, npc);
            // The PracticeFood command stays on the npc at every level; level 1 means satisfied.
            if (cmd == null || cmd.WorkParam0 == null || (int)cmd.WorkParam0 < 2)
            {
                return null;
            }
            Func<ItemThing, bool> canEat = (ItemThing it) =>
            {
                // Unlike the eating filters, this one does not require EatDirectable; only
                // PracticeNutrition above zero counts.
                return it.def.Item.Food != null && it.def.Item.Food.PracticeNutrition > 0;
            };
            ItemThing item = npc.Bag.FindItemByTag("Food", false, 0, 9999, canEat);
            int where = 1;
            if (item == null)
            {
                // The map search passes no tag, so any item that passes the filter qualifies,
                // whereas the bag search needs the Food tag.
                item = npc.map.Things.FindItem(npc, 9999, null, 0, true, null, 0, 9999, canEat);
                where = 0;
            }
            if (item == null)
            {
                return null;
            }
            cmd.WorkParam1 = item;
            cmd.WorkParam2 = where;
            return JobMgr.Instance.CreateJob("JobEatPracticeFood", cmd);
        }
    }
}
