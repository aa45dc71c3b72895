/*
 * Turns a MoveToBed command owned by another helpless npc into a JobCarryToBed for the carrier.
 * The target's own bed is used while it is valid and has working space. Otherwise a Sleep building
 * with a free owner, which the target may share, is searched for. With no bed at all, no job is
 * made, and the chosen bed reaches the job through WorkParam0.
 */
namespace ObnoVo
{
    //抬人上床
    public class BehaviourCarryToBed : BehaviourBase
    {
        public BehaviourCarryToBed(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommand("MoveToBed", npc.Key, seachr, npc, (Command c) =>
            {
                // Only people who cannot walk to bed themselves are carried.
                Npc him = c.OwnerThing as Npc;
                // A dead npc is never carried, even though it cannot act either.
                return him != null && him != npc && !him.CanDoAction && !him.IsDeath && him.InBuilding == null;
            });
            if (cmd == null)
            {
                return null;
            }
            Npc target = cmd.OwnerThing as Npc;
            BuildingThing bed = target.MyBed != null && target.MyBed.IsValid ? target.MyBed : null;
            // A bed with no working space left is dropped, so the search below runs as if the
            // target had no bed.
            if (bed != null && bed.CheckWorkSpace(true) <= 0)
            {
                bed = null;
            }
            // Without a bed of his own, a free bed he may share, as JobTakeRest looks for one.
            if (bed == null)
            {
                bed = npc.map.Things.FindBuilding(npc, 1000, "Sleep", 0, true, true, 0, 9999, (BuildingThing t) =>
                {
                    return t.HaveFreeOwner() && GameDefine.CanShareThisBed(t, target) > 0 && t.CheckWorkSpace(true) > 0;
                }, null, true);
            }
            if (bed == null)
            {
                return null;
            }
            cmd.WorkParam0 = bed;
            return JobMgr.Instance.CreateJob("JobCarryToBed", cmd);
        }
    }
}
