/*
 * Refines a fabao. The building comes from CMD.WorkParam and the item from the command's ItemId.
 * The toils lock the item and a workspace, fetch and pick up the item, carry it into the building,
 * run ToilRefining, and jump out again. Leaving finishes the command, drops anything still carried
 * on the worker's grid, and takes the worker out of the building.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobRefiningFabao : JobBase
    {
        public JobRefiningFabao() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }
        protected override void OnEnterJob(KStateQUnit unit)
        {
            // Releases the command's own locks on the item so the job's ToilLockThing steps can
            // take it.
            var t = ThingMgr.Instance.FindThingByID((CMD as CommandRefiningFabao).ItemId) as ItemThing;
            if (t != null)
                t.Lock.UnLockAllByOwner(CMD);
        }

        protected override List<ToilBase> GetToilList()
        {
            // WorkParam is cast to an int id and must resolve to a BuildingThing.
            BuildingThing building = ThingMgr.Instance.FindThingByID((int)CMD.WorkParam) as BuildingThing;
            // The workspace index is chosen once, here, and reused for the lock, the walk and the
            // jump.
            int wid = building.CheckWorkSpace(false);
            
            var item = ThingMgr.Instance.FindThingByID((CMD as CommandRefiningFabao).ItemId) as ItemThing;
            List<ToilBase> toilList = new List<ToilBase>();
            
            toilList.Add(new ToilLockThing(item, 1));
            toilList.Add(new ToilLockWorkSpace(building, wid));
            toilList.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch));
            // After reaching the item it is locked a second time, with the extra true argument,
            // just before pickup.
            toilList.Add(new ToilLockThing(item, 1, true));
            toilList.Add(new ToilPickUp(item, 1, 0, false, false));
            toilList.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, wid, false));
            toilList.Add(new ToilJump2Building(building, wid));
            toilList.Add(new ToilRefining());
            // Passing a null building with true as the last argument ends the toil list by leaving
            // the building.
            toilList.Add(new ToilJump2Building(null, 0, true));
            return toilList;
        }
        
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (CMD != null)
                CMD.FinishCommand();
            var pt = Worker.PutDownItem();
            // A carried item is dropped on the worker's grid rather than destroyed, so the
            // materials remain after an interrupted refine.
            if (pt != null)
                Worker.map.DropItem(pt, Worker.Key, true, true, false);
            Worker.JumpOutFromBuilding(false);
        }
    }
}
