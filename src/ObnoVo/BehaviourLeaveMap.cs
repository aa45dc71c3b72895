/*
 * Chooses how an npc exits the map. Non-Wisdom npcs leave only if they carry FLAG_ANIMAL_LEAVEMAP
 * or have the Special race type; otherwise they get no job. Wisdom npcs leave with a flag that is
 * true for the Enemy camp. The exception is an enemy still holding a positive AttackWait, which is
 * given JobFree instead.
 */
using ObnoVo.Fight;

namespace ObnoVo
{
    //离开地图退场
    public class BehaviourLeaveMap : BehaviourBase
    {
        public BehaviourLeaveMap(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

            if (npc.Race.RaceType != g_emNpcRaceType.Wisdom)
            {
                if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_ANIMAL_LEAVEMAP) || npc.Race.RaceType == g_emNpcRaceType.Special)
                {
                    result = JobMgr.Instance.CreateJob("JobLeaveMap", null, false);
                }
                return result;
            }

            //敌方NPC离开地图 只有在 之前攻击目标已经无效 才退场
            if (npc.Camp == g_emFightCamp.Enemy && npc.FightBody.AttackWait > 0)
            {
                result = JobMgr.Instance.CreateJob("JobFree", null);
            }
            else
            {
                result = JobMgr.Instance.CreateJob("JobLeaveMap", null, npc.Camp == g_emFightCamp.Enemy);
            }
            return result;
        }
    }
}
