/*
 * Builds the route an NPC takes to walk off the map, optionally setting a fire and stealing part
 * of an item stack first when started as a robbery. OnInit reads the robbery switch, and
 * GetToilList picks the building, the item and an exit grid and queues the toils. OnToilFinish
 * reacts to the flagged toils by lighting the fire or posting messages. OnLeaveJob removes the
 * worker once the job is done and releases any item lock it still holds. BuildingId and ItemID
 * carry the chosen targets from GetToilList to those later callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json;
using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobLeaveMap : JobBase
    {
        [JsonProperty]
        private int BuildingId;
        [JsonProperty]
        private int ItemID;
        /// <summary>
        /// Not marked JsonProperty, so with opt-in serialization it is not saved; it is only set
        /// from the OnInit arguments.
        /// </summary>
        bool Rob;

        public JobLeaveMap()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            Rob = false;

            if (objs.Length > 0)
            {
                // The first argument, when present, must be a bool; any other type throws on the
                // cast.
                Rob = (bool)objs[0];
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            // Returns false when the worker cannot act and true otherwise.
            if (!Worker.CanDoAction)
            {
                return false;
            }
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> TB_List = new List<ToilBase>();

            if (Rob)
            {
                // Arson is attempted on 30% of robberies, and the filter rolls 30% again for each
                // candidate. Only a building outside a room that also passes that second roll can
                // be picked.
                if (World.RandomRate(0.3f))
                {
                    var building = Worker.map.Things.FindBuilding(Worker, 20, null, 0, false, false, 0, 9999, b => b.AtRoom == null && World.RandomRate(0.3f), null, true);

                    if (building != null)
                    {
                        BuildingId = building.ID;
                        TB_List.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch).SetFlag("Fire"));
                    }
                }

                // The item search keeps stacks outside rooms whose tag data has no positive
                // _StoneBox tag.
                var item = Worker.map.Things.FindItem(Worker, 100, null, 0, true, "_Rate", 0, 9999, it => it.AtRoom == null && !(it.TagData.CheckTag("_StoneBox") > 0));
                if (item != null)
                {
                    ItemID = item.ID;
                    // Takes at most 30, and no more than is free or than the worker can carry; a
                    // stack with 12 free and a carry limit of 50 gives 12.
                    var TakeCount = Mathf.Min(30, item.FreeCount, Worker.GetCarryCount(item.def));
                    // The lock is placed here, before any toil runs, and OnLeaveJob releases it by
                    // owner through ItemID.
                    item.Lock.Lock(Worker, TakeCount);
                    TB_List.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch).SetFlag("RobingItem"));
                    TB_List.Add(new ToilIdle(5f, false, TFMgr.Get("犹豫不决"), "ksLRDL"));
                    TB_List.Add(new ToilLockThing(item, TakeCount, true));
                    TB_List.Add(new ToilPickUp(item, TakeCount).SetFlag("RobItem"));
                }
            }

            int Target = 0;

            // Picks a position along a side between 30% and 60% of the grid size, for example
            // between 30 and 60 on a 100-wide grid, then probes the sides starting from a random
            // one.
            int endx_y = World.RandomRange((int)(GridMgr.Inst.Size * 0.3f), (int)(GridMgr.Inst.Size * 0.6f));
            int edges_side = World.RandomRange(0, 4);
            for (int edges = 0; edges < 4; ++edges)
            {
                // Wraps the side index: a sum of 4 becomes 1, 5 becomes 2 and 6 becomes 3.
                int curedges = edges_side + edges;
                if (curedges >= 4)
                {
                    curedges -= 3;
                }

                int EdgesKey = 0;
                // Sides 0 and 1 are the first and last columns with the position as y; sides 2 and
                // 3 are the first and last rows with the position as x. The loop count is added to
                // the position.
                switch (curedges)
                {
                    case 0:
                        EdgesKey = GridMgr.Inst.P2Key(0, endx_y + edges);
                        break;
                    case 1:
                        EdgesKey = GridMgr.Inst.P2Key(GridMgr.Inst.Size - 1, endx_y + edges);
                        break;
                    case 2:
                        EdgesKey = GridMgr.Inst.P2Key(endx_y + edges, 0);
                        break;
                    case 3:
                        EdgesKey = GridMgr.Inst.P2Key(endx_y + edges, GridMgr.Inst.Size - 1);
                        break;
                }

                // Scans grids within 3 of the edge grid. A grid the worker can path onto is stored
                // in Target and the callback returns false; otherwise it returns true.
                GridMgr.Inst.DoAroundKey(EdgesKey, 3, (index, node) => 
                {
                    if (Worker.map.CheckPath(Worker, node, g_emPathEndMode.OnPos, false, false) > 0)
                    {
                        Target = node;
                        return false;
                    }

                    return true;
                });
            }

            // Target stays 0 when no edge grid was reachable. The worker then falls back to its
            // born grid, and if that is unreachable too it idles 5 seconds with the dig-out text
            // instead of walking.
            if (Target > 0)
            {
                var toil = ToilGoto.GotoGrid(Target, g_emPathEndMode.OnPos);
                TB_List.Add(toil);
                // Fog finding is turned off on the exit walk.
                toil.FogFind = false;
            }
            else
            {
                Target = Worker.BornGrid;
                if (Worker.map.CheckPath(Worker, Target, g_emPathEndMode.OnPos, false, false) > 0)
                {
                    var toil = ToilGoto.GotoGrid(Target, g_emPathEndMode.OnPos);
                    TB_List.Add(toil);
                    toil.FogFind = false;
                }
                else
                {
                    TB_List.Add(new ToilIdle(5f, false, TFMgr.Get("挖地离开"), "wakeng"));
                }
            }

            return TB_List;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did)
            {
                // A finished job removes the worker itself from the world.
                Worker.DestroySelf();
            }

            // ItemID is nonzero only when a robbery picked an item, so this releases every lock
            // the worker placed on it.
            if (ItemID != 0)
            {
                var item = ThingMgr.Instance.FindThingByID(ItemID);
                if (item != null)
                {
                    item.Lock.UnLockAllByOwner(Worker);
                }
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            if (state == g_emJobToilState.Succeeded)
            {
                if (toil.Flag == "Fire")
                {
                    var thing = ThingMgr.Instance.FindThingByID(BuildingId);
                    if (thing != null)
                    {
                        // Lights fire at the building's grid once the worker has reached it.
                        Worker.map.Spread.AddFireAtKey(thing.Key, 1);
                    }
                }
                else if (toil.Flag == "RobingItem")
                {
                    // Arriving at the item posts a message through the old or the new message
                    // system, chosen by MessageMgr.UseOldMessage; the pickup below does the same
                    // and adds the name of the item in hand.
                    if (MessageMgr.UseOldMessage)
                    {
                        MsgMgr.Instance.AddMsg(53, Worker, null);
                    }
                    else
                    {
                        MessageMgr.Instance.AddMessage(10, new List<Thing>() { Worker }, null, -1);
                    }
                }
                else if (toil.Flag == "RobItem")
                {
                    if (Worker.ItemInHand != null)
                    {
                        if (MessageMgr.UseOldMessage)
                        {
                            MsgMgr.Instance.AddMsg(44, Worker, Worker.ItemInHand.GetName());
                        }
                        else
                        {
                            MessageMgr.Instance.AddMessage(11, new List<Thing>() { Worker }, Worker.ItemInHand.GetName(), -1);
                        }
                    }
                }
            }
        }
    }
}
