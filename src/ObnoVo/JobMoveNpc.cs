/*
 * Carries one NPC to a grid. The worker walks to the command's owner NPC, picks it up, walks onto
 * the command's Target grid and runs ToilPickUpNpc there again with null and true. The command is
 * finished on every exit, completed or not.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMoveNpc : JobBase
    {
        public JobMoveNpc()
        {
        }

        protected override void OnInit(params object[] objs)
        {
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> TB_List = new List<ToilBase>();

            TB_List.Add(ToilGoto.GotoThing(CMD.OwnerThing, g_emPathEndMode.Touch, 0, false, TFMgr.Get("前往")));
            // The owner thing is cast to Npc; an owner that is not an Npc passes null.
            TB_List.Add(new ToilPickUpNpc(CMD.OwnerThing as Npc, false));
            TB_List.Add(ToilGoto.GotoGrid((CMD as CommandMoveNpc).Target, g_emPathEndMode.OnPos));
            TB_List.Add(new ToilPickUpNpc(null, true));

            return TB_List;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            CMD.FinishCommand();
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
