/*
 * Sends the worker to the command's owner thing to search it for 5 s. When that succeeds, a
 * building's bag contents are dropped and the command is finished.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// 搜索物件: goes to the thing, searches it and turns out what it holds.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobSeachItem : JobBase
    {
        /// <summary>
        /// Not a JsonProperty. It is saved as its ID in nP1 and looked up again in OnAfterLoad,
        /// where it can come back null if the thing no longer exists.
        /// </summary>
        Thing Target;

        public JobSeachItem() : base()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // The target is the thing that owns the command. Init asserts that it exists.
            Target = CMD.OwnerThing;
            GException.G_Assert(Target != null);
        }

        protected override void OnGetSaveData(SaveLoad.SL_Job data)
        {
            data.nP1 = Target.ID;
        }

        protected override void OnAfterLoad(SaveLoad.SL_Job data)
        {
            Target = ThingMgr.Instance.FindThingByID(data.nP1);
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            toils.Add(ToilGoto.GotoThing(Target, g_emPathEndMode.Touch));
            toils.Add(new ToilIdle(5, false, TFMgr.Get("搜索"), "gain"));
            return toils;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // Only a job that did its work and still has a command drops the contents and finishes
            // the command. Any other exit leaves the command as it is.
            if (Did && CMD != null)
            {
                BuildingThing building = Target as BuildingThing;
                // Only a building with a bag has anything to drop. For any other target, the
                // command is just finished.
                if (building != null && building.Bag != null)
                {
                    building.Bag.DropAll();
                }
                CMD.FinishCommand(false, false);
            }
        }
    }
}
