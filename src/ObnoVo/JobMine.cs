/*
 * Sends a worker to a mineable thing and runs the mining toil there after reaching its grid. The
 * target is the command's owner and must be a PlantThing. The command is finished only when the
 * job completed.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMine : JobBase
    {
        private PlantThing Mine;

        public JobMine()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            Mine = CMD.OwnerThing as PlantThing;

            // Asserts that the owner thing really is a PlantThing.
            GException.G_Assert(Mine != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> TB_List = new List<ToilBase>();
            TB_List.Add(ToilGoto.GotoGrid(Mine.Key, g_emPathEndMode.Touch));
            TB_List.Add(new ToilMine(Mine));

            return TB_List;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CMD.FinishCommand();
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
