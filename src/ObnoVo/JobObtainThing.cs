/*
 * Gathers for a worker from one of three sources picked by type: 0 picks up units from an item
 * stack, 1 draws water from a building, 2 works at a terrain grid. OnInit unpacks the arguments,
 * and GetToilList builds the lock, walk and work toils. The static _OnToilDo, named by string in
 * the ToilDo, moves the result into the worker's bag. For a WaterTank, the water stacks to take
 * are locked in GetToilList and handed to _OnToilDo by ID along with the amount.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobObtainThing : JobBase
    {
        /// <summary>
        /// None of these fields is a JSON property.
        /// </summary>
        int type;
        ItemThing item;
        BuildingThing building;
        int terrain;
        int count;
        bool removecmd;

        public JobObtainThing()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            type = 0;
            item = null;
            building = null;
            terrain = 0;
            count = 0;

            // The arguments are removecmd, type, the target and the count, in that order; how the
            // target is cast depends on type.
            removecmd = (bool)objs[0];
            type = (int)objs[1];
            if (type == 0)
            {
                item = (ItemThing)objs[2];
            }
            else if (type == 1)
            {
                building = (BuildingThing)objs[2];
            }
            else if (type == 2)
            {
                terrain = (int)objs[2];
            }

            count = (int)objs[3];
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            int total = count;
            List<ToilBase> TB_List = new List<ToilBase>();
            if (type == 0)
            {
                // Only as many units as are free can be taken: asking for 10 from a stack with 6
                // free locks 6.
                total = Mathf.Min(count, item.FreeCount);
                TB_List.Add(new ToilLockThing(item, total));

                var toil = ToilGoto.GotoThing(item, g_emPathEndMode.Touch);
                TB_List.Add(toil);
                toil.SetFogFind(true);

                // The stack is locked again on arrival, before the pickup.
                TB_List.Add(new ToilLockThing(item, total, true));
                TB_List.Add(new ToilPickUp(item, total, 0, true));
            }
            else
            {
                int workspace = 0;

                float worktime = 10f;

                List<ItemThing> ss2 = null;

                if (type == 1)
                {
                    workspace = building.CheckWorkSpace(false);
                    GException.G_Assert(workspace > 0);
                    if (building.def.Name == "WaterTank")
                    {
                        worktime = 2.0f;
                        int total2;
                        // total2 from FindItem is subtracted from the wanted amount; wanting 10
                        // with a total2 of 3 sets both real and total to 7.
                        ss2 = building.Bag.FindItem("Item_Water", total, out total2);
                        GException.G_Assert(ss2 != null);

                        int real = total;
                        if (total2 > 0)
                        {
                            real -= total2;
                        }
                        total = real;

                        // Locks one stack after another until the amount is covered: free counts
                        // of 4 and 5 with 7 wanted lock 4, then 3.
                        for (int i = 0; i < ss2.Count; ++i)
                        {
                            int take_real = Mathf.Min(ss2[i].FreeCount, real);
                            TB_List.Add(new ToilLockThing(ss2[i], take_real));
                            real -= take_real;
                            if (real <= 0)
                            {
                                break;
                            }
                        }
                    }
                    TB_List.Add(new ToilLockWorkSpace(building, workspace));
                }
                if (type == 2)
                {
                    var toil = ToilGoto.GotoGrid(terrain, g_emPathEndMode.Touch);
                    TB_List.Add(toil);
                    toil.SetFogFind(true);
                }
                if (type == 1)
                {
                    var toil = ToilGoto.GotoThing(building, g_emPathEndMode.Touch, workspace);
                    TB_List.Add(toil);
                    toil.SetFogFind(true);
                    TB_List.Add(new ToilJump2Building(building, workspace));
                }

                List<int> ss = null;
                if (ss2 != null)
                {
                    ss = new List<int>();
                    foreach (var item2 in ss2)
                    {
                        ss.Add(item2.ID);
                    }
                }
                // P1 holds the locked stack IDs, or null when none were locked, and P2 holds the
                // amount to hand over.
                TB_List.Add(new ToilDo("_OnToilDo", worktime, TFMgr.Get("打水"), "gain") { P1 = ExParam.Create(ss), P2 = ExParam.Create(total) });
            }

            return TB_List;
        }

        public static void _OnToilDo(ToilDo data, bool did)
        {
            var Worker = data.npc;
            var job = data.Job as JobObtainThing;
            if (job.type == 1 && job.building.def.Name == "WaterTank")
            {
                var ss = data.P1.GetOtherValue<List<int>>();
                int total = data.P2.Get<int>();

                // Each stack is split by exactly what the worker had locked on it, and the loop
                // stops once the amount is reached.
                for (int i = 0; i < ss.Count; ++i)
                {
                    var item = ThingMgr.Instance.FindThingByID(ss[i]);

                    int unlock_real = item.Lock.UnLockAllByOwner(data.npc);
                    var new_item = (item as ItemThing).Split(unlock_real, true);
                    Worker.PickItem(new_item, false);
                    Worker.MoveItemInHand2Bag();

                    total -= unlock_real;
                    if (total <= 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                // Any source other than a WaterTank creates water of the P2 amount directly in the
                // bag.
                var item = Worker.Bag.AddItem("Item_Water", data.P2.Get<int>());
                Worker.PickItem(item, false);
                Worker.MoveItemInHand2Bag();
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // The command is finished only when the job completed and the caller asked for
            // removal.
            if (Did && CMD != null && removecmd)
            {
                CMD.FinishCommand();
            }
        }
    }
}
