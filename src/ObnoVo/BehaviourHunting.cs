/*
 * Wraps a Hunting command, found by CommandMgr.FindCommand with the npc's Key and seachr, in a
 * JobHunting job. Returns null when no command is found or when the npc's LostHand flag bars it.
 */
namespace ObnoVo
{
    //狩猎
    public class BehaviourHunting : BehaviourBase
    {
        public BehaviourHunting(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            //缺左手时不接
            if (npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2) return null;

            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommand("Hunting", npc.Key, seachr, npc);
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobHunting", cmd);
            return result;
        }
    }
}
