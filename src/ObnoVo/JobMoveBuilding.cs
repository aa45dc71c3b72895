/*
 * Relocates a building. The worker either packs the building into a box item or picks up an
 * existing item, then carries it to a placement marker and sets the building up there. The owner
 * thing decides the start: a BuildingThing fills Building and an ItemThing fills Item. Pick turns
 * the building into a carried box whose PackBuilding holds the building ID. Put reads that ID
 * back, moves the building to the marker's grid and deletes both the marker and the box.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobMoveBuilding : JobBase
    {
        BuildingThing Building;
        ItemThing Item;
        public JobMoveBuilding()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            // Only one of the two casts can succeed for a given owner, so the other field stays
            // null.
            Building = CMD.OwnerThing as BuildingThing;
            Item = CMD.OwnerThing as ItemThing;
        }

        /// <summary>
        /// Building and Item are not JSON properties, so their IDs are written to nP1 and nP2 and
        /// looked up again in OnAfterLoad; an ID of 0 means none.
        /// </summary>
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


        protected override bool OnCheckFaildCondition()
        {
            // The job fails once the target thing named by MoveToID is gone or no longer valid.
            var moveto = ThingMgr.Instance.FindThingByID((CMD as CommandMoveBuilding).MoveToID);
            if (moveto == null || !moveto.IsValid)
            {
                return false;
            }

            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> TB_List = new List<ToilBase>();

            if (Building != null)
            {
                TB_List.Add(ToilGoto.GotoThing(Building, g_emPathEndMode.Touch));
                var worktime = 5f;
                if (Building.def.Building.BeMade != null)
                {
                    // Packing time is WorkToMake divided by efficiency times BuildingRemoveSpeed,
                    // so 60 work at efficiency 1.5 and speed 2 takes 20 seconds. Without a BeMade
                    // entry it is 5.
                    worktime = Building.def.Building.BeMade.WorkToMake / (Worker.GetWorkEfficiency(this) * Worker.GetProperty("BuildingRemoveSpeed"));
                }
                TB_List.Add(new ToilIdle(worktime, false, TFMgr.Get("打包建筑"), "assemble", false, 0).SetFlag("Pick"));
            }

            if (Item != null)
            {
                TB_List.Add(new ToilLockThing(Item));
                // The item is locked before and after the walk, and the walk itself sets a move
                // lock.
                TB_List.Add(ToilGoto.GotoGrid(Item.Key, g_emPathEndMode.Touch).SetMoveLock(true));
                TB_List.Add(new ToilLockThing(Item, 0, true));
                TB_List.Add(new ToilPickUp(Item, 1, 0));
            }

            var moveto = ThingMgr.Instance.FindThingByID((CMD as CommandMoveBuilding).MoveToID);
            TB_List.Add(ToilGoto.GotoThing(moveto, g_emPathEndMode.Touch));
            TB_List.Add(new ToilSetupBuilding((CMD as CommandMoveBuilding).MoveToID).SetFlag("Put"));

            return TB_List;
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (state == g_emJobToilState.Succeeded)
            {
                if (toil.Flag == "Pick")
                {
                    // NeedCMD is cleared once the building has been packed.
                    NeedCMD = false;
                    Building.PickUp();
                    var item = ThingMgr.Instance.AddItemThing(0, "Item_BuildingBox", Worker.map);
                    item.PackBuilding = Building.ID;
                    item.SetName(Building.GetName() + TFMgr.Get("打包"));
                    Worker.PickItem(item);
                }
                else if (toil.Flag == "Put")
                {
                    var moveto = ThingMgr.Instance.FindThingByID((CMD as CommandMoveBuilding).MoveToID);
                    // The marker's grid is read before the marker is picked up and removed.
                    var key = moveto.Key;
                    moveto.PickUp();
                    ThingMgr.Instance.RemoveThing(moveto, true);


                    // The building is found through the box in the worker's hand, so the worker
                    // must still be holding the box here.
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

                    // PackBuilding is cleared before the box is removed.
                    var item = Worker.PutDownItem();
                    item.PackBuilding = 0;
                    ThingMgr.Instance.RemoveThing(item);
                }
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // The command is finished whether or not the job completed.
            if (CMD != null)
            {
                CMD.FinishCommand();
            }
        }
    }
}
