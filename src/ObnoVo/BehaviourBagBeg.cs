/*
 * Finds a bag request of this behaviour's beg type with valid data and an item that meets it, then
 * makes a carry job from it. With beg type None, PutCarry and ZhenCarry requests are tried after
 * BagBegItem ones. The check lambda writes the item it picked into found, which the job uses after
 * the search.
 */
using System;

namespace ObnoVo
{
    //为建筑运送所需物品
    public class BehaviourBagBeg : BehaviourBase
    {
        private ThingsBag.emBegType BegType;

        public BehaviourBagBeg(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority, ThingsBag.emBegType begtype) : base(kind, workkind, MPriority)
        {
            BegType = begtype;
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            ItemThing found = null;
            Func<Command, bool> check = (Command c) =>
            {
                CommandBagBegItem beg = c as CommandBagBegItem;
                // Any command that is not a CommandBagBegItem fails here, so PutCarry and
                // ZhenCarry commands must be of that type to pass, which the cast for the job
                // relies on.
                if (beg == null || beg.BegType != BegType)
                {
                    return false;
                }
                ThingsBag.GetingData data = beg.Data;
                if (data == null || !data.IsVaild)
                {
                    return false;
                }
                // A request that sits on the item itself asks for just that item.
                if (c.OwnerThing.ThingType == g_emThingType.Item)
                {
                    found = c.OwnerThing as ItemThing;
                    return true;
                }
                // Otherwise the whole map is searched for an actable item the request's data
                // matches.
                found = npc.map.Things.FindItem(npc, 9999, null, 0, true, null, 0, 9999, (ItemThing it) =>
                {
                    return it.Actable && data.Match(it);
                });
                return found != null;
            };
            Command cmd = CommandMgr.Instance.FindCommand("BagBegItem", npc.Key, seachr, npc, check);
            if (cmd == null && BegType == ThingsBag.emBegType.None)
            {
                cmd = CommandMgr.Instance.FindCommand("PutCarry", npc.Key, seachr, npc, check);
                if (cmd == null)
                {
                    cmd = CommandMgr.Instance.FindCommand("ZhenCarry", npc.Key, seachr, npc, check);
                }
            }
            if (cmd == null || found == null)
            {
                return null;
            }
            // A request on a building or other thing gets its target in WorkParam1 and the item to
            // fetch in WorkParam2; a request on an item leaves both unset.
            if (cmd.OwnerThing.ThingType != g_emThingType.Item)
            {
                cmd.WorkParam1 = cmd.OwnerThing;
                cmd.WorkParam2 = found;
            }
            return JobMgr.Instance.CreateJob("JobCarry", cmd, (cmd as CommandBagBegItem).Data);
        }
    }
}
