/*
 * Finds a Seach command and picks the job by the type of its owner: an Npc owner gives
 * JobSeachNpc, and any other owner gives JobSeachItem. Disciple-rank npcs only take commands
 * created at least 60 seconds earlier; other ranks take any.
 */
namespace ObnoVo
{
    //搜查
    public class BehaviourSeach : BehaviourBase
    {
        public BehaviourSeach(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;
            // For example, a command created at TolSecond 100 is skipped by a Disciple until
            // TolSecond 160.
            Command cmd = CommandMgr.Instance.FindCommand("Seach", npc.Key, seachr, npc, (Command c) =>
            {
                //玩家只检查搜寻60s的指令
                return npc.Rank != g_emNpcRank.Disciple || World.Instance.TolSecond - c.CreateTime >= 60;
            });
            if (cmd == null)
            {
                return result;
            }

            if (cmd.OwnerThing.ThingType == g_emThingType.Npc)
            {
                result = JobMgr.Instance.CreateJob("JobSeachNpc", cmd);
            }
            else
            {
                result = JobMgr.Instance.CreateJob("JobSeachItem", cmd);
            }
            return result;
        }
    }
}
