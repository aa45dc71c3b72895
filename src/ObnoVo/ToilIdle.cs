/*
 * Keeps an npc waiting for a set time, optionally playing a named animation. A non-looping
 * animation stretches the wait to at least its length and then switches to the looping Idle
 * animation. When down is set, the Consciousness addition is lowered by 1 on enter and restored on
 * leave, and the description reads as lying on the ground. keeptime and the animation settings are
 * saved as JSON fields.
 */
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ToilIdle : ToilBase
    {
        [JsonProperty]
        float keeptime;    //待机时间
        [JsonProperty]
        bool down;
        [JsonProperty]
        string desc;
        [JsonProperty]
        public string aniname;
        /// <summary>
        /// Seconds until the played animation gives way to the looping Idle; 0 means no switch.
        /// </summary>
        [JsonProperty]
        public float aniL;

        public ToilIdle()
        {

        }
        /// <summary>
        /// For a non-looping animation, or when noloop is set, aniL becomes the animation length
        /// and keeptime is raised to it. For example, t=1 with a 2.5-second clip gives keeptime
        /// 2.5. The early return skips the assertion that keeptime is non-zero.
        /// </summary>
        public ToilIdle(float t, bool d = false, string des = null, string ani = null, bool noloop = false, float anil = 0)
        {
            keeptime = t;
            down = d;
            desc = des;
            aniname = ani;
            aniL = anil;
            var data = NpcMgr.Instance.AniData.GetAnimationData(aniname);
            if(data != null)
            {
                if (data.loop == false || noloop)
                {
                    aniL = data.length;
                    if(keeptime < aniL)
                    {
                        keeptime = aniL;
                    }
                    return;
                }
            }
            GException.G_Assert(keeptime != 0, "Idle是怎么啦？想一直不停做事？");
        }
        public override string ToilAnimation
        {
            get
            {
                if (string.IsNullOrEmpty(aniname))
                {
                    return string.Empty;
                }
                else
                {
                    return aniname;
                }
            }
        }
        /// <summary>
        /// Empty override, so nothing runs for this toil on this hook.
        /// </summary>
        protected override void OnNpcStoryTrigger()
        {
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
            if(down)
            {
                npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Consciousness, -1);
            }
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            // aniL is cleared so the switch to Idle happens only once.
            if(aniL > 0 && unit.keeptime >= aniL)
            {
                aniL = 0;
                npc.PlayAnimation("Idle", true);
            }
            // Progress is shown only for waits over 0.5 seconds and not in the job named JobFree.
            if (keeptime > 0.5f && Job.jobdef.Name != "JobFree")
            {
                SetProgress(unit.keeptime / keeptime);
            }
            if (keeptime > 0 && unit.keeptime >= keeptime)
            {
                unit.IsFinished = true;
                m_bDid = true;
            }
        }

        /// <summary>
        /// Undoes the -1 from OnEnterToil, so the pair must stay balanced.
        /// </summary>
        protected override void OnLeaveToil(KStateQUnit unit)
        {
            if(down)
            {
                npc.PropertyMgr.BaseData.AddAddion(g_emNpcBasePropertyType.Consciousness, 1);
            }
        }
        public override string GetDesc()
        {
            if(!string.IsNullOrEmpty(desc))
            {
                return desc;
            }
            else
            {
                if (down)
                    return string.Format(TFMgr.Get("倒地"));
                else
                {
                    return string.Format(TFMgr.Get("发呆"));
                }
            }            
        }

        public override string GetToilKey()
        {
            return "idle";
        }
    }
}
