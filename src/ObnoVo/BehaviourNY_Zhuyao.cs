namespace ObnoVo
{
    //新年猪妖
    public class BehaviourNY_Zhuyao : BehaviourBase
    {
        public BehaviourNY_Zhuyao(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            // Wanders from one of the sect's people to the next; when it stops, it leaves the map.
            if (!World.RandomRate(0.9f))
            {
                return null;
            }
            Npc target = npc.map.Things.RandomNpc((Npc n) =>
            {
                return n != npc && n.IsPlayerThing && n.IsValid && !n.IsDeath;
            });
            if (target == null)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobFaceIdle", null, target, 5f, TFMgr.Get("拜年"));
        }
    }
}
