/*
 * Finds a MakeItem command whose produce kind matches the kind given at construction and turns it
 * into a JobMakeItem job. One class therefore serves several produce kinds through separate
 * instances. The finder gets a ProduceKind filter and a scoring function based on the owning
 * building's ProducePriority.
 */
namespace ObnoVo
{
    //加工物品
    public class BehaviourMakeItem : BehaviourBase
    {
        /// <summary>
        /// Set once in the constructor; this instance only accepts commands of this produce kind.
        /// </summary>
        private g_emProduceKind Kind;

        public BehaviourMakeItem(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority, g_emProduceKind makekind) : base(kind, workkind, MPriority)
        {
            Kind = makekind;
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

            Command cmd = CommandMgr.Instance.FindCommand("MakeItem", npc.Key, seachr, npc, (Command c) =>
            {
                // Assumes every MakeItem command is a CommandMakeItem; any other type leaves make
                // null, and reading ProduceKind then throws.
                CommandMakeItem make = c as CommandMakeItem;
                return make.ProduceKind == Kind;
            }, (Command c) =>
            {
                // For scoring, a building owner with ProducePriority 3 scores -30000, while
                // ownerless or non-building owners score 0.
                if (c.OwnerThing != null && c.OwnerThing.ThingType == g_emThingType.Building)
                {
                    BuildingThing bt = c.OwnerThing as BuildingThing;
                    return bt.def.Building.ProducePriority * -10000;
                }
                return 0;
            });
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobMakeItem",  cmd);
            return result;
        }
    }
}
