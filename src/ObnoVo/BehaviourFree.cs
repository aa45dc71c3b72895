/*
 * Decides what an npc does when it has nothing more pressing. Player-owned Wisdom npcs first fetch
 * an umbrella while any weather other than None is active. Player npcs eligible for Xiulian
 * practice then split between JobFree and JobBasePractice. Everyone else gets JobFree, except that
 * puppets have a small chance of an idle job.
 */
namespace ObnoVo
{
    //自由行动
    public class BehaviourFree : BehaviourBase
    {
        public BehaviourFree(g_emBehaviourKind kind, g_emBehaviourWorkKind workkind, int MPriority = 3) : base(kind, workkind, MPriority)
        {
        }

        public override JobBase Check(Npc npc, int seachr = 10000, bool tryfind = false)
        {
            JobBase result = null;

            //如果玩家是有德 会主动取伞
            if (npc.IsPlayerThing && npc.Race.RaceType == g_emNpcRaceType.Wisdom && npc.world.Weather.CurWeather != g_emWeatherKind.None && npc.Equip.FindTool("Item_Umbrella") == null)
            {
                // Only umbrellas within 50 are considered, and the equip job is made only if the
                // npc has a fitting equip cell; otherwise the check falls through to the rules
                // below.
                var item = npc.map.Things.FindItem(npc, 50, "Item_Umbrella");
                if (item != null && npc.CheckEquipCell(item) != g_emEquipType.None)
                {
                    Command cmd = npc.AddCommand("EquipItem", item);
                    return JobMgr.Instance.CreateJob("JobEquipItem", cmd);
                }
            }

            // 需要练体的玩家
            if( npc.IsPlayerThing && SchoolMgr.Instance.Practice && !npc.IsVistor && !npc.IsPuppet && npc.Rank != g_emNpcRank.Disciple
                && npc.JobEngine.CheckBehaviourEnable(g_emBehaviourWorkKind.Xiulian))
            {
                // 优先练八脉真气
                if(npc.HardZJ)
                {
                    // HardZJ forces practice with no random roll.
                    result = JobMgr.Instance.CreateJob("JobBasePractice", null, true);
                }
                else if (npc.IsZombie || World.RandomRate(0.8f))
                {
                    result = JobMgr.Instance.CreateJob("JobFree", null);
                }
                else
                {
                    result = JobMgr.Instance.CreateJob("JobBasePractice", null, true);
                }
                return result;
            }

            if (npc.IsPuppet && World.RandomRate(0.001f))
            {
                // RandomRate(0.001f) means roughly 1 check in 1000 gives a puppet this JobIdle
                // instead of JobFree.
                result = JobMgr.Instance.CreateJob("JobIdle", null, 10f, "Bodybuilding", TFMgr.Get("重新激活"));
            }
            else
            {
                result = JobMgr.Instance.CreateJob("JobFree", null);
            }
            
            return result;
        }
    }
}
