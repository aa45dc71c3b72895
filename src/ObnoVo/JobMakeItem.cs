/*
 * Walks a worker into a production building and has it make the kind of item the command asks for,
 * finishing the command when the job completes. The building comes from the command's owner thing,
 * which must be a BuildingThing.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMakeItem : JobBase
    {
        BuildingThing Building;

        public JobMakeItem()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            Building = CMD.OwnerThing as BuildingThing;

            GException.G_Assert(Building != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // GetToilList assumes the command is a CommandMakeItem and reads ProduceKind from it.
            CommandMakeItem CMD_MakeItem = CMD as CommandMakeItem;

            List<ToilBase> TB_List = new List<ToilBase>();

            // The workspace is locked before walking, so the goto and the jump use the same slot.
            int workspace = Building.CheckWorkSpace(false);
            TB_List.Add(new ToilLockWorkSpace(Building, workspace));
            TB_List.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch, workspace));
            TB_List.Add(new ToilJump2Building(Building, workspace));
            TB_List.Add(new ToilMakeItem(Building, CMD_MakeItem.ProduceKind));

            return TB_List;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                // Only completed jobs finish the command.
                CMD.FinishCommand();
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
