namespace ObnoVo
{
    //护法
    public class BehaviourMasterHelp : BehaviourBase
    {
        public BehaviourMasterHelp(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            var apprentices = npc.PropertyMgr.Practice.ApprenticeList;
            if (apprentices == null || apprentices.Count == 0 || !npc.CanDoMagic())
            {
                return null;
            }
            // Guards an own apprentice while the breakthrough is under way; the apprentice's job
            // holds the command locked, so it is looked up on the apprentice directly.
            foreach (int id in apprentices)
            {
                Npc him = ThingMgr.Instance.FindThingByID(id) as Npc;
                if (him == null || !him.IsValid || !him.JobEngine.IsInJob("JobBrokenNeck"))
                {
                    continue;
                }
                CommandBrokenNeck cmd = him.CheckCommandSingle("BrokenNeck") as CommandBrokenNeck;
                if (cmd != null && npc.map.CheckPath(npc, cmd.targetkey, g_emPathEndMode.TouchOnly) != 0)
                {
                    return JobMgr.Instance.CreateJob("JobMasterHelp", null, cmd);
                }
            }
            return null;
        }
    }
}
