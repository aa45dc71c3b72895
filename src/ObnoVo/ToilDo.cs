/*
 * Waits for Duration, then on leave invokes a method on the owning job named by act, passing the
 * toil and whether it completed. The description and animation are fixed at construction.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class ToilDo:ToilBase
    {
        [JsonProperty]
        public ExParam P1;
        [JsonProperty]
        public ExParam P2;
        [JsonProperty]
        public ExParam P3;
        
        [JsonProperty]
        private string act;
        [JsonProperty]
        private float Duration;

        [JsonProperty]
        private string Desc;
        [JsonProperty]
        private string Ani;
        public ToilDo()
        {
        }
        public ToilDo(string actname, float t = 0f, string dec = null, string ani=null)
        {
            act = actname;
            Duration = t;
            Desc = dec;
            Ani = ani;
        }
        public override string ToilAnimation => Ani;

        protected override void OnGetSaveData(SL_Toil data)
        {
            // act goes into sP1 and is read back on load, in addition to its JSON property.
            data.sP1 = act;
        }
        protected override void OnLoadSaveData(SL_Toil data)
        {
            act = data.sP1;
        }
        protected override void OnEnterToil(KStateQUnit unit)
        {
            // A zero Duration marks the unit finished and successful as soon as it is entered.
            if (this.Duration == 0f)
            {
                unit.IsFinished = true;
                this.m_bDid = true;
            }
        }
        protected override void OnStepToil(float dt, KStateQUnit unit)
        {
            if (unit.keeptime >= this.Duration)
            {
                unit.IsFinished = true;
                this.m_bDid = true;
            }
        }
        protected override void OnLeaveToil(KStateQUnit unit)
        {

            // The method is looked up by name on the job's runtime type and called with (this,
            // m_bDid), so it runs on interruption as well as success; lookup or call errors are
            // logged, not thrown.
            if (!string.IsNullOrEmpty(act))
            {
                try
                {
                    MethodInfo m = Job.GetType().GetMethod(act, BindingFlags.Public |
                         BindingFlags.Static |BindingFlags.NonPublic);
                    m.Invoke(Job, new object[] { this, m_bDid});
                }
                catch(Exception e)
                {
                    KLog.Err(e.ToString());
                }
            }
        }

        public override string GetDesc()
        {
            return Desc;
        }
    }
}
