namespace ObnoVo
{
    //动物进食
    public class BehaviourAnimalEatFood : BehaviourBase
    {
        public BehaviourAnimalEatFood(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("EatFood", npc, npc);
            // The EatFood command stays on the npc at every level; level 1 means fed.
            if (cmd == null || cmd.WorkParam0 == null || (int)cmd.WorkParam0 < 2)
            {
                return null;
            }
            ItemThing item = npc.map.Things.FindItem(npc, 50, null, 0, false, "Food", 0, 9999, (ItemThing it) =>
            {
                return it.FreeCount > 0 && it.def.Item.Food != null && it.def.Item.Food.Nutrition > 0;
            });
            if (item != null)
            {
                cmd.WorkParam1 = item;
                cmd.WorkParam2 = 0;
            }
            else
            {
                // Nothing to eat nearby: graze on the ground it stands on.
                cmd.WorkParam1 = npc.Key;
                cmd.WorkParam2 = 2;
            }
            return JobMgr.Instance.CreateJob("JobEatFood", cmd);
        }
    }
}
