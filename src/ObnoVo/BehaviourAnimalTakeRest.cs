/*
 * Gives an animal a rest job when its TakeRest command has reached level 2 or more, unless it
 * carries the no-sleep flag.
 */
namespace ObnoVo
{
    //动物休息
    public class BehaviourAnimalTakeRest : BehaviourBase
    {
        public BehaviourAnimalTakeRest(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOSLEEP))
            {
                return null;
            }
            Command cmd = CommandMgr.Instance.FindCommandAtThing("TakeRest", npc, npc);
            // The TakeRest command stays on the npc at every level; level 1 means rested.
            if (cmd == null || cmd.WorkParam0 == null || (int)cmd.WorkParam0 < 2)
            {
                return null;
            }
            return JobMgr.Instance.CreateJob("JobTakeRest", cmd);
        }
    }
}
