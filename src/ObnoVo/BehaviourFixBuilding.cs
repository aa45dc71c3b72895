namespace ObnoVo
{
    //修理
    public class BehaviourFixBuilding : BehaviourBase
    {
        /// <summary>
        /// Finds a FixBuilding command within seachr of the npc and wraps it in a JobFixBuilding;
        /// with none found it returns null.
        /// </summary>
        public BehaviourFixBuilding(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            Command cmd = CommandMgr.Instance.FindCommand("FixBuilding", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobFixBuilding", cmd);
        }
    }
}
