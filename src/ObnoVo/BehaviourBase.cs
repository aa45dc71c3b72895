namespace ObnoVo
{
    //行为基类
    public abstract class BehaviourBase
    {
        public g_emBehaviourKind Kind { get; private set; }
        public g_emBehaviourWorkKind WorkKind { get; private set; }
        public int Priority { get; private set; }

        public BehaviourBase(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3)
        {
            Kind = kind;
            WorkKind = workkind;
            Priority = MPriority;
        }

        /// <summary>
        /// Returns the job this behaviour wants the npc to do now, or null.
        /// </summary>
        public abstract JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false);
    }
}
