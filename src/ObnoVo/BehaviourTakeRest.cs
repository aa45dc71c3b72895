/*
 * Gives an npc rest when it has a TakeRest command on itself, unless it carries FLAG_NOSLEEP.
 * Player-owned Disciple npcs not in Quiet practice mode and with a MindState need level above 2
 * usually get JobPractice instead. Everyone else gets JobTakeRest.
 */
namespace ObnoVo
{
    //休息
    public class BehaviourTakeRest : BehaviourBase
    {
        public BehaviourTakeRest(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

            //不需要睡眠的NPC
            if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOSLEEP))
            {
                return result;
            }

            Command cmd = CommandMgr.Instance.FindCommandAtThing("TakeRest", npc, npc);
            if (cmd == null)
            {
                return result;
            }

            //如果玩家是弟子 非急凝练神念 则打坐
            if ( npc.IsPlayerThing && npc.Rank == g_emNpcRank.Disciple && npc.PropertyMgr.Practice.PracticeMode != g_emPracticeBehaviourKind.Quiet
                && npc.Needs.GetNeedLevel(g_emNeedType.MindState) > 2 && !World.RandomRate(0.1f) )
            {
                result = JobMgr.Instance.CreateJob("JobPractice", cmd, true);
            }
            else
            {
                result = JobMgr.Instance.CreateJob("JobTakeRest", cmd);
            }
            return result;
        }
    }
}
