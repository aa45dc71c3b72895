namespace ObnoVo
{
    //炼宝画符
    public class BehaviourRefiningFabao : BehaviourBase
    {
        public BehaviourRefiningFabao(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommandAtThing("RefiningFabao", npc, npc);
            if (cmd != null)
            {
                return JobMgr.Instance.CreateJob("JobRefiningFabao", cmd);
            }
            cmd = CommandMgr.Instance.FindCommandAtThing("PaintCharm", npc, npc);
            if (cmd != null)
            {
                return JobMgr.Instance.CreateJob("JobPaintCharm", cmd);
            }
            return null;
        }
    }
}
