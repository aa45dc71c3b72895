/*
 * Has a worker obtain one unit of food or water and carry it to the NPC that owns the command,
 * ending with a feed toil. The source comes from the command: WorkParam2 selects it and WorkParam1
 * carries it, either an existing item (below 2), a terrain grid (2) or a building work space (3).
 * Terrain and ordinary buildings produce the unit inside a ToilDo, whose callback, named by
 * string, adds it to the worker's bag and picks it up. An existing item, including a water tank's
 * stored water, is locked and picked up instead. isfood chooses "Item_GuanyinMud" over
 * "Item_Water".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobFeedHim : JobBase
    {
        ItemThing item;
        /// <summary>
        /// Source selector from WorkParam2; values above 3 leave item, terrainkey and building all
        /// unset, so only the walk to the owner and the feed are queued.
        /// </summary>
        int where;
        int terrainkey;
        BuildingThing building;
        public bool isfood = true;

        public JobFeedHim()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            item = null;
            terrainkey = 0;
            building = null;

            // objs[0] must be a boxed bool.
            isfood = (bool)objs[0];

            where = (int)CMD.WorkParam2;
            if (where < 2)
            {
                item = CMD.WorkParam1 as ItemThing;
            }
            else if (where == 2)
            {
                terrainkey = (int)CMD.WorkParam1;
            }
            else if (where == 3)
            {
                building = (BuildingThing)CMD.WorkParam1;
            }
        }

        protected override bool OnCheckFaildCondition()
        {
            Npc chef = CMD.OwnerThing as Npc;
            // Returns false once the owner NPC has become a corpse.
            if (chef.IsCorpse)
            {
                return false;
            }
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toils = new List<ToilBase>();
            int pos = -1;
            //锁
            if (where < 2)
            {
                toils.Add(new ToilLockThing(item));
            }
            if (where == 3)
            {
                // Claims a free work space slot on the building, asserted positive, then locks it
                // for this job.
                pos = building.CheckWorkSpace();
                GException.G_Assert(pos > 0);
                toils.Add(new ToilLockWorkSpace(building, pos));
                // A water tank already stores water, so its first "Item_Water" is locked and
                // assigned to item, which later adds the pickup toils instead of creating new
                // water.
                if (building.def.Name == "WaterTank")
                {
                    int left = 0;
                    List<ItemThing> itemlist = building.Bag.FindItem("Item_Water", 1, out left);
                    GException.G_Assert(itemlist != null);
                    item = itemlist[0];
                    toils.Add(new ToilLockThing(itemlist[0]));
                }
            }
            // Only source 0 walks to the item; source 1 adds no walk toil before the pickup.
            if (where == 0)
            {
                toils.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch));
            }
            if (where == 2)
            {
                toils.Add(ToilGoto.GotoGrid(terrainkey));
                toils.Add(new ToilDo("_OnToilDo1", 1, isfood ? TFMgr.Get("挖土") : TFMgr.Get("打水"), "gain"));
            }
            if (where == 3)
            {
                toils.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, pos));
                toils.Add(new ToilJump2Building(building, pos));
                toils.Add(new ToilDo("_OnToilDo2", 2, isfood ? TFMgr.Get("挖土") : TFMgr.Get("打水"), "gain"));
                // Leaves the building once the work toil is done.
                toils.Add(new ToilJump2Building(null, 0, true));
            }
            //成品拿到手
            if (item != null)
            {
                toils.Add(new ToilLockThing(item, 1, true));
                toils.Add(new ToilPickUp(item, 1).SetFlag("PickUp"));
            }
            //拿着东西上门去
            toils.Add(ToilGoto.GotoThing(CMD.OwnerThing));
            toils.Add(new ToilFeed(CMD.OwnerThing as Npc));

            return toils;
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
            if (item != null)
            {
                // Releases every lock the command holds on the item at job entry.
                item.Lock.UnLockAllByOwner(CMD);
            }
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {

        }

        /// <summary>
        /// ToilDo callback for terrain sources: adds one mud or water unit, per isfood, to the
        /// worker's bag and picks it up.
        /// </summary>
        public static void _OnToilDo1(ToilDo data, bool did)
        {
            Npc chef = data.npc;
            JobFeedHim jobfeedhim = data.Job as JobFeedHim;
            ItemThing food = chef.Bag.AddItem(jobfeedhim.isfood ? "Item_GuanyinMud" : "Item_Water", 1);
            chef.PickItem(food);
        }

        /// <summary>
        /// Callback for building sources; for water from a water tank nothing is created, since
        /// that water was locked and picked up from the tank.
        /// </summary>
        public static void _OnToilDo2(ToilDo data, bool did)
        {
            Npc chef = data.npc;
            JobFeedHim jobfeedhim = data.Job as JobFeedHim;

            if (jobfeedhim.isfood)
            {
                ItemThing food = chef.Bag.AddItem("Item_GuanyinMud", 1);
                chef.PickItem(food);
            }
            else if (jobfeedhim.building.def.Name != "WaterTank")
            {
                ItemThing food = chef.Bag.AddItem("Item_Water", 1);
                chef.PickItem(food);
            }
        }

        /// <summary>
        /// Same logic as _OnToilDo2 but reads the worker and fields from this instance rather than
        /// from the toil.
        /// </summary>
        protected void _OnToilDo(ToilDo data, bool did)
        {
            Npc chef = Worker;
            if (isfood)
            {
                ItemThing food = chef.Bag.AddItem("Item_GuanyinMud", 1);
                chef.PickItem(food);
            }
            else if (building.def.Name != "WaterTank")
            {
                ItemThing food = chef.Bag.AddItem("Item_Water", 1);
                chef.PickItem(food);
            }
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            // On success, only an eat-item command is finished here.
            if (Did)
            {
                if (CMD != null)
                {
                    if (CMD is CommandEatItem)
                    {
                        CMD.FinishCommand();
                    }
                }
            }
        }
    }
}
