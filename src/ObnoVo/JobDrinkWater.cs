/*
 * Plans a drink from one of four sources chosen by WorkParam2: an item carried, an item on the
 * ground, a terrain cell, or a building. Init stores the matching target from WorkParam1. The toil
 * list locks that target, walks to it where a walk applies, picks up any item, leaves any building
 * and ends with the eat toil. A building named WaterTank also supplies one Item_Water from its
 * bag.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 喝水Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobDrinkWater : JobBase
    {
        ItemThing item;
        BuildingThing building;
        int where; //取自哪里,0=身上 1=地面 2=地形 3=建筑

        int terrainkey;
        public JobDrinkWater()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            item = null;
            building = null;
            where = 0;
            terrainkey = 0;
            where = (int)CMD.WorkParam2;
            // WorkParam1 changes type with the source: an ItemThing for 0 or 1, an int grid key
            // for 2 and a BuildingThing for 3; a value above 3 stores nothing.
            if (where < 2)
                item = CMD.WorkParam1 as ItemThing;
            else if (where == 2)
                terrainkey = (int)CMD.WorkParam1;
            else if (where == 3)
                building = (BuildingThing)CMD.WorkParam1;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            // n stays -1 unless the source is a building, and it is still passed to the final
            // ToilJump2Building.
            int n = -1;
            List<ToilBase> list = new List<ToilBase>();
            if (where < 2)
                list.Add(new ToilLockThing(item, 1));
            if (where == 3)
            {
                n = building.CheckWorkSpace(false);
                // CheckWorkSpace must return a slot above zero; that slot is locked here and later
                // used as the walk target and the slot to jump into.
                GException.G_Assert(n > 0);
                list.Add(new ToilLockWorkSpace(building, n));
                //水箱取水单独做修改
                if (building.def.Name == "WaterTank")
                {
                    int sum;
                    // Only the first matching water item is used, and it is stored in item so the
                    // closing lock and pickup steps below apply to it.
                    List<ItemThing> items = building.Bag.FindItem("Item_Water", 1, out sum, true);
                    GException.G_Assert(items != null);
                    item = items[0];
                    list.Add(new ToilLockThing(items[0], 1));
                }

            }
            // Only sources 0, 2 and 3 add a walk; a ground item (1) gets its locks and pickup with
            // no movement toil.
            if (where == 0)
                list.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch).SetMoveLock(true));
            if (where == 2)
                list.Add(ToilGoto.GotoGrid(terrainkey, g_emPathEndMode.Touch).SetMoveLock(true));
            if (where == 3)
            {
                list.Add(ToilGoto.GotoThing(building, g_emPathEndMode.Touch, n).SetMoveLock(true));
                list.Add(new ToilJump2Building(building, n, false));
                list.Add(new ToilIdle(2, false, TFMgr.Get("打水"), "gain"));
            }
            if (item != null)
            {
                list.Add(new ToilLockThing(item, 1, true));
                // Carried items and tank water are picked up with arguments 1 and 9; a ground item
                // uses the single-argument form.
                if (where == 0 || where == 3)
                    list.Add(new ToilPickUp(item, 1, 9));
                else
                    list.Add(new ToilPickUp(item));
            }

            // Added for every source, including those where building is null and n is -1.
            list.Add(new ToilJump2Building(building, n, true));


            // The last argument is false only for terrain drinking, the one source with no item.
            list.Add(new ToilEatItem(null, true, where != 2));
            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
