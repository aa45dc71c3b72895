/*
 * Finds a Carry command on an item with free count that either already has a target in WorkParam1
 * or can be matched to a storage grid, stores that grid in WorkParam1, and makes a carry job.
 * FindStorage scans every storage zone for the closest grid that can take the item.
 */
namespace ObnoVo
{
    //搬运
    public class BehaviourCarry : BehaviourBase
    {
        public BehaviourCarry(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            SpaceThing space = null;
            Command cmd = CommandMgr.Instance.FindCommand("Carry", npc.Key, seachr, npc, (Command c) =>
            {
                ItemThing item = c.OwnerThing as ItemThing;
                if (item == null || item.FreeCount <= 0)
                {
                    return false;
                }
                // A preset target is kept and needs no storage search.
                if (c.WorkParam1 != null)
                {
                    return true;
                }
                space = FindStorage(npc, item);
                return space != null;
            });
            if (cmd == null)
            {
                return null;
            }
            // If no storage is known yet it is searched again; still none means no job.
            if (cmd.WorkParam1 == null)
            {
                if (space == null)
                {
                    space = FindStorage(npc, cmd.OwnerThing as ItemThing);
                }
                if (space == null)
                {
                    return null;
                }
                cmd.WorkParam1 = space;
            }
            return JobMgr.Instance.CreateJob("JobCarry", cmd);
        }

        /// <summary>
        /// The nearest storage grid with room for the item: empty, or holding the same kind, in a zone that takes it.
        /// </summary>
        private SpaceThing FindStorage(Npc npc, ItemThing item)
        {
            SpaceThing best = null;
            int bestdis = int.MaxValue;
            foreach (AreaBase area in AreaMgr.Instance.GetAllArea())
            {
                // Every def with IsStorage above 0 must build an AreaStorage, or this cast throws.
                if (area.def.IsStorage <= 0 || ((AreaStorage)area).ExcludeItems.Contains(item.def.Name))
                {
                    continue;
                }
                foreach (int key in area.m_lisGrids)
                {
                    SpaceThing space = npc.map.Things.GetThingAtGrid(key, g_emThingType.Space) as SpaceThing;
                    if (space == null || space.Lock.FreeCount <= 0)
                    {
                        continue;
                    }
                    // A grid holding another kind is skipped; one holding the same def can stack
                    // onto it.
                    if (space.CurThing != null && space.CurThing.def != item.def)
                    {
                        continue;
                    }
                    // Squared distance is enough for comparing; the strict less-than keeps the
                    // first grid found on a tie.
                    int dis = GridMgr.Inst.sqrDistance(key, item.Key);
                    if (dis < bestdis)
                    {
                        best = space;
                        bestdis = dis;
                    }
                }
            }
            return best;
        }
    }
}
