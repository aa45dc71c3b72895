/*
 * Lets non-visitor npcs take a SimpleAction command as a JobSimpleAction job, with seachr
 * defaulting to 50 rather than 10000.
 */
namespace ObnoVo
{
    //简单行动
    public class BehaviourSimpleAction : BehaviourBase
    {
        public BehaviourSimpleAction(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 50, bool tryfind = false)
        {
            //借宿NPC不接温泉和装饰的简单行动
            if( npc.IsVistor ) return null;

            JobBase result = null;
            Command cmd = CommandMgr.Instance.FindCommand("SimpleAction", npc.Key, seachr, npc, (c) =>
            {
                CommandSimpleAction sa = c as CommandSimpleAction;
                // Accepts a command flagged "ThingStory", one with no owner, or one whose owner's
                // StoryCMD is 0. The null test comes before the StoryCMD read, so an ownerless
                // command never dereferences OwnerThing.
                return sa.Flag == "ThingStory" || sa.OwnerThing == null || sa.OwnerThing.StoryCMD == 0;  //有建筑说明的不要
            }, null, false, false, false);
            if (cmd == null)
            {
                return result;
            }

            result = JobMgr.Instance.CreateJob("JobSimpleAction", cmd);
            return result;
        }
    }
}
