/*
 * Builds the wailing fit as a single idle toil labelled 哀嚎.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 心魔·哀嚎: cries out in despair.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobDemonWail : JobDemonBlank
    {
        public JobDemonWail() : base()
        {
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            // Lasts 15 s per step, with no random part, so Step 3 gives 45 s.
            toils.Add(new ToilIdle(15f * Step, false, TFMgr.Get("哀嚎")));
            return toils;
        }
    }
}
