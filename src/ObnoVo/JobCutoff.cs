/*
 * Builds a cutting routine for one plant taken from the command owner, for a list of plants passed
 * at init, or for both. Every plant is locked first. Then each plant in turn is walked to and
 * handled, and gets a closing lock toil. Plants of kind Object get a search toil instead of a cut.
 * The remove flag comes from WorkParam1 and can be overridden by the second init argument.
 */
using System;
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 砍树Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobCutoff : JobBase
    {
        private PlantThing Plant;

        private List<PlantThing> Plants;

        private bool remove;

        public JobCutoff()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // Resetting first means only this call's command and arguments decide the targets and
            // the remove flag.
            Plant = null;
            Plants = null;
            remove = false;
            if (CMD != null)
            {
                Plant = CMD.OwnerThing as PlantThing;
                if (CMD.WorkParam1 != null)
                    remove = (bool)CMD.WorkParam1;
            }
            // objs[0] must be a List<PlantThing> and objs[1] a bool; the explicit casts throw on
            // any other type.
            if (objs.Length > 0)
                Plants = (List<PlantThing>)objs[0];
            if (objs.Length > 1)
                remove = (bool)objs[1];
            // At least one source of plants is required; the list may still be empty, which adds
            // no toils for it.
            GException.G_Assert(Plant != null || Plants != null);
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // All locks are queued before any movement. Example: one owner plant plus a two-plant
            // list gives three lock toils, then three toils per plant, twelve in all.
            List<ToilBase> list = new List<ToilBase>();
            if (Plant != null)
                list.Add(new ToilLockThing(Plant, 1));
            if (Plants != null)
            {
                for (int i = 0; i < Plants.Count; i++)
                {
                    PlantThing plant = Plants[i];
                    list.Add(new ToilLockThing(plant, 1));
                }
            }
            if (Plant != null)
            {
                list.Add(ToilGoto.GotoGrid(Plant.Key, g_emPathEndMode.Touch));
                if (Plant.def.Plant.Kind == g_emPlantKind.Object)
                {
                    list.Add(new ToilSeach(Plant));
                }
                else
                {
                    list.Add(new ToilCutoff(Plant, remove));
                }
                // Same lock toil type with its third argument set to true, placed after the work
                // toil for this plant.
                list.Add(new ToilLockThing(Plant, 1, true));
            }
            if (Plants != null)
            {
                for (int i = 0; i < Plants.Count; i++)
                {
                    PlantThing plant = Plants[i];
                    list.Add(ToilGoto.GotoGrid(plant.Key, g_emPathEndMode.Touch));
                    if (plant.def.Plant.Kind == g_emPlantKind.Object)
                        list.Add(new ToilSeach(plant));
                    else
                        list.Add(new ToilCutoff(plant, remove));
                    list.Add(new ToilLockThing(plant, 1, true));
                }
            }
            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CMD.FinishCommand(false);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
