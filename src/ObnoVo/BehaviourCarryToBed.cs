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
                return him != null && him != npc && !him.CanDoAction && !him.IsDeath && him.InBuilding == null;
            });
            if (cmd == null)
            {
                return null;
            }
            Npc target = cmd.OwnerThing as Npc;
            BuildingThing bed = target.MyBed != null && target.MyBed.IsValid ? target.MyBed : null;
            if (bed != null && bed.CheckWorkSpace(true) <= 0)
            {
                bed = null;
            }
            cmd.WorkParam0 = bed;
            return JobMgr.Instance.CreateJob("JobCarryToBed", cmd);
        }
    }
}
