/*
 * When it ends, a visitor that has not joined, is alive and is still a visitor is made friendly
 * and given a JobLeaveMap job.
 */
using Newtonsoft.Json;

namespace ObnoVo.Modifier
{
    /// <summary>
    /// 游历访客：到期时没有加入门派就离开地图
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Modifier_Vistor : ModifierBase
    {
        [JsonProperty] public bool Join;

        protected override void OnEnter()
        {
        }

        protected override void OnLeave()
        {
            Npc me = Mgr.me;
            if (Join || me.IsDeath || !me.IsVistor)
                return;
            me.SetCamp(Fight.g_emFightCamp.Friend);
            me.JobEngine.BeginJob(JobMgr.Instance.CreateJob("JobLeaveMap", null));
        }

        protected override void OnStep(float dt)
        {
        }
    }
}
