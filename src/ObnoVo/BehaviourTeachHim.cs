namespace ObnoVo
{
    //传授
    public class BehaviourTeachHim : BehaviourBase
    {
        public BehaviourTeachHim(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("TeachHim", npc, npc);
            if (cmd == null)
            {
                return null;
            }
            Npc him = ThingMgr.Instance.FindThingByID((cmd as CommandTeachHim).NpcID) as Npc;
            if (him == null || !him.IsValid || !him.CanDoAction)
            {
                return null;
            }
            // Each lesson waits until the apprentice has insight enough for it.
            float need = him.PropertyMgr.Practice.GetTeachNeed((cmd as CommandTeachHim).Data.Get<string>());
            if (need < 0)
            {
                cmd.FinishCommand(true);
                return null;
            }
            if (him.PropertyMgr.Practice.TreeExp < need)
            {
                return null;
            }
            // The master walks over and teaches face to face; finishing the job finishes the command.
            return JobMgr.Instance.CreateJob("JobFaceIdle", cmd, him, 10f, TFMgr.Get("传授"), 0, "chuangong1");
        }
    }
}
