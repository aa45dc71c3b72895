/*
 * Lets non-visitor npcs take a ZhenAction command, or failing that an AlarmbellAction command, and
 * runs either as JobSimpleAction. Both lookups default seachr to 50 and pass no filter or scoring.
 */
namespace ObnoVo
{
    //真传或点拨
    public class BehaviourZhenAction : BehaviourBase
    {
        public BehaviourZhenAction(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {

        }

        public override JobBase Check(Npc npc, int seachr = 50, bool tryfind = false)
        {
            //借宿NPC不接放琴或报警
            if( npc.IsVistor ) return null;

            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommand("ZhenAction", npc.Key, seachr, npc, null, null, false, false, false);
            if (cmd == null)
            {
                cmd = CommandMgr.Instance.FindCommand("AlarmbellAction", npc.Key, seachr, npc, null, null, false, false, false);
            }
            if (cmd == null) return result;
            result = JobMgr.Instance.CreateJob("JobSimpleAction", cmd);
            return result;
        }
    }
}
