/*
 * Finds a helpless npc whose EatFood command, or else DrinkWater command, is at level 2 or more.
 * It then makes a JobFeedHim for the feeder, passing isfood so the job knows which need it serves.
 * WorkParam1 holds the source and WorkParam2 its kind: 0 for an item on the map, 1 for an item in
 * the feeder's bag, 2 for a terrain key.
 */
using System;

namespace ObnoVo
{
    //喂食
    public class BehaviourFeedHim : BehaviourBase
    {
        public BehaviourFeedHim(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Func<Command, bool> helpless = (Command c) =>
            {
                Npc him = c.OwnerThing as Npc;
                // Corpses are excluded as well as the dead. WorkParam0 is cast only after the null
                // test, so a command without a level is skipped.
                return him != null && him != npc && !him.CanDoAction && !him.IsDeath && !him.IsCorpse
                    && c.WorkParam0 != null && (int)c.WorkParam0 >= 2;
            };
            bool isfood = true;
            Command cmd = CommandMgr.Instance.FindCommand("EatFood", npc.Key, seachr, npc, helpless);
            if (cmd == null)
            {
                isfood = false;
                cmd = CommandMgr.Instance.FindCommand("DrinkWater", npc.Key, seachr, npc, helpless);
            }
            if (cmd == null)
            {
                return null;
            }
            string tag = isfood ? "Food" : "Water";
            Func<ItemThing, bool> fit = (ItemThing it) =>
            {
                // isfood picks which value must be positive: Nutrition for food, Water for drink.
                return it.def.Item.Food != null && it.def.Item.Food.EatDirectable > 0 && (isfood ? it.def.Item.Food.Nutrition : it.def.Item.Food.Water) > 0;
            };
            ItemThing item = npc.map.Things.FindItem(npc, 9999, null, 0, true, tag, 0, 9999, fit);
            // Unlike an npc feeding itself, this searches the map before the feeder's bag.
            int where = 0;
            if (item == null)
            {
                item = npc.Bag.FindItemByTag(tag, false, 0, 9999, fit);
                where = 1;
            }
            if (item != null)
            {
                cmd.WorkParam1 = item;
            }
            else
            {
                // Nothing stored: dig mud or draw water where the feeder stands.
                int key = isfood ? npc.Key : npc.map.Terrain.RandomTerrain(npc.Key, "ShallowWater", false, 0, 30);
                cmd.WorkParam1 = key;
                where = 2;
            }
            cmd.WorkParam2 = where;
            return JobMgr.Instance.CreateJob("JobFeedHim", cmd, isfood);
        }
    }
}
