/*
 * Builds a planting job for the grid of the command's owner. If a plant already stands on that
 * grid it is locked, the worker walks to the grid with a move lock, the plant is locked again with
 * the flag set and cut down, and then a plant of the def named by the command is sown on that
 * SpaceThing. Leaving after the job has run finishes the command.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPlant : JobBase
    {
        public JobPlant() : base()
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
            CommandPlant cmd = CMD as CommandPlant;

            List<ToilBase> toils = new List<ToilBase>();
            // The existing plant is looked up by the owner's grid key; null means the grid is
            // empty, so both lock toils and the cut toil are skipped.
            Thing plant = CMD.OwnerThing.map.Things.GetThingAtGrid(CMD.OwnerThing.Key, g_emThingType.Plant);
                if (plant != null)
                    toils.Add(new ToilLockThing(plant, 1, false));

                toils.Add(ToilGoto.GotoGrid(CMD.OwnerThing.Key).SetMoveLock(true));

                if (plant != null)
                {
                    toils.Add(new ToilLockThing(plant, 1, true));
                    toils.Add(new ToilCutoff((PlantThing)plant, true));
                }

                // cmd.PlantName picks the plant def that ToilPlant sows.
                ThingDef def = ThingMgr.Instance.GetDef(g_emThingType.Plant, cmd.PlantName);

                toils.Add(new ToilPlant((SpaceThing)CMD.OwnerThing, def));
            
            return toils;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                if (CMD != null)
                {
                    CMD.FinishCommand(false, false);
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
           
        }
    }
}
