using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 心魔·失神: stands staring into nothing.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobDemonBlank : JobBase
    {
        public JobDemonBlank() : base()
        {
        }

        /// <summary>
        /// The demon command's step, 1 to 3: the deeper, the longer the fit lasts.
        /// </summary>
        protected int Step
        {
            get { return CMD != null && CMD.WorkParam0 != null ? (int)CMD.WorkParam0 : 1; }
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            toils.Add(new ToilIdle(20f * Step + World.RandomRange(0f, 20f), false, TFMgr.Get("发呆")));
            return toils;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            Worker.AddHealthState(g_emNpcHealthState.Demon);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            Worker.RemoveHealthState(g_emNpcHealthState.Demon);
            // The fit is over either way; DemonNeed raises a new command when it strikes again.
            if (CMD != null)
            {
                CMD.FinishCommand(!Did);
            }
        }
    }
}
