using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    /// <summary>
    /// 建造与安装: a Build command on a building site is built up with ToilBuild; a MoveBuilding
    /// command on a packed building is carried to its new place and set up there.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobSetupBuilding : JobBase
    {
        BuildingThing Building;
        ItemThing Item;

        public JobSetupBuilding()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            Building = CMD.OwnerThing as BuildingThing;
            Item = CMD.OwnerThing as ItemThing;
        }

        protected override void OnGetSaveData(SL_Job data)
        {
            if (Building != null)
            {
                data.nP1 = Building.ID;
            }
            if (Item != null)
            {
                data.nP2 = Item.ID;
            }
        }

        protected override void OnAfterLoad(SL_Job data)
        {
            if (data.nP1 > 0)
            {
                Building = ThingMgr.Instance.FindThingByID(data.nP1) as BuildingThing;
            }
            if (data.nP2 > 0)
            {
                Item = ThingMgr.Instance.FindThingByID(data.nP2) as ItemThing;
            }
        }

        private Thing MoveTo
        {
            get
            {
                CommandMoveBuilding cmd = CMD as CommandMoveBuilding;
                return cmd == null ? null : ThingMgr.Instance.FindThingByID(cmd.MoveToID);
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            if (Item != null)
            {
                var moveto = MoveTo;
                return moveto != null && moveto.IsValid;
            }
            return Building != null && Building.IsValid && Building.BuildingState <= g_emBuildingState.Building_Op;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> TB_List = new List<ToilBase>();
            if (Item != null)
            {
                TB_List.Add(new ToilLockThing(Item, 0));
                TB_List.Add(ToilGoto.GotoGrid(Item.Key, g_emPathEndMode.Touch).SetMoveLock(true));
                TB_List.Add(new ToilLockThing(Item, 0, true));
                TB_List.Add(new ToilPickUp(Item, 1, 0));
                TB_List.Add(ToilGoto.GotoThing(MoveTo, g_emPathEndMode.Touch));
                TB_List.Add(new ToilSetupBuilding((CMD as CommandMoveBuilding).MoveToID).SetFlag("Put"));
            }
            else
            {
                TB_List.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch));
                TB_List.Add(new ToilBuild(Building));
            }
            return TB_List;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (state != g_emJobToilState.Succeeded || toil.Flag != "Put")
            {
                return;
            }
            // The packed building takes the place of the site marker it was moved to.
            var moveto = MoveTo;
            var key = moveto.Key;
            moveto.PickUp();
            ThingMgr.Instance.RemoveThing(moveto, true);

            BuildingThing building = ThingMgr.Instance.FindThingByID(Worker.ItemInHand.PackBuilding) as BuildingThing;
            building.SetPostion(key);
            if (building.Helper != null)
            {
                building.Helper.OnPutDown();
            }
            if (building.AtRoom != null)
            {
                building.View.EnterRoom();
            }
            building.QuitWaitMove();

            var item = Worker.PutDownItem();
            item.PackBuilding = 0;
            ThingMgr.Instance.RemoveThing(item);
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
                CMD.FinishCommand();
            }
        }
    }
}
