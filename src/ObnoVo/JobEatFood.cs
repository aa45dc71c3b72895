/*
 * Plans a meal from a carried item, a ground item or a terrain cell, chosen by WorkParam2. When
 * WorkParam0 is 2 or less, it first looks for a PutThing building to eat at and locks a workspace
 * there. After fetching the food, the worker walks to that seat and jumps in, then eats and jumps
 * out. When the seat toil finishes, every other Npc in that building that can communicate
 * interacts with the worker.
 */
using System.Collections.Generic;
using ObnoVo;
using UnityEngine;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 手动进食Job
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobEatFood : JobBase
    {
        ItemThing item;
        int where; //取自哪里，0=身上 1=地面 2=地形

        int terrainkey;
        
        public JobEatFood()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            item = null;
            terrainkey = 0;
            where = (int)CMD.WorkParam2;
            // Any WorkParam2 of 2 or more is treated as terrain, so WorkParam1 must then be an int
            // grid key.
            if (where < 2)
                item = CMD.WorkParam1 as ItemThing;
            else
                terrainkey = (int)CMD.WorkParam1;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> list = new List<ToilBase>();

            //尝试去找吃饭的place
            BuildingThing wbt = null;
            int wbn = 0;
            // WorkParam0 must be a boxed int here; the cast throws on null.
            if ((int)CMD.WorkParam0 <= 2)
            {
                // A null result skips every table step below, including the workspace lock.
                wbt = Worker.map.Things.FindBuilding(Worker, 100, "PutThing", 0, true, true);
                if (wbt != null)
                {
                    // The seat's lock toil is queued before any food toil.
                    wbn = wbt.CheckWorkSpace(false);
                    list.Add(new ToilLockWorkSpace(wbt, wbn));
                }
            }

            if (where < 2)
                list.Add(new ToilLockThing(item, 1));
            // A ground item (1) is locked and picked up but gets no walk toil of its own.
            if (where == 0) //身上
                list.Add(ToilGoto.GotoGrid(item.Key, g_emPathEndMode.Touch).SetMoveLock(true));
            if (where == 2) //地形
                list.Add(ToilGoto.GotoGrid(terrainkey, g_emPathEndMode.Touch).SetMoveLock(true));
            if (where < 2)
            {
                list.Add(new ToilLockThing(item, 1, true));
                // A carried item without an Elixir definition is picked up with arguments 1 and 1;
                // elixirs and ground items use the single-argument form.
                if (where == 0 && item.def.Item.Elixir == null)
                    list.Add(new ToilPickUp(item, 1, 1));
                else
                    list.Add(new ToilPickUp(item));
            }

            if (wbt != null)
            {
                list.Add(ToilGoto.GotoThing(wbt, g_emPathEndMode.Touch, wbn));
                // OnToilFinish looks for the InTable flag to start the table interactions.
                list.Add(new ToilJump2Building(wbt, wbn, false).SetFlag("InTable"));
            }

            list.Add(new ToilEatItem());

            // Added even when no table was found.
            list.Add(new ToilJump2Building(null, 0, true));
            return list;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            // The finishing state is not checked, so this runs on any end of the seat toil; the
            // building comes from Worker.InBuilding, not from wbt.
            if (toil.Flag == "InTable")
            {
                BuildingThing building = Worker.InBuilding;
                List<Npc> npcList = building.NpcsInBuilding();
                foreach(var npc in npcList)
                {
                    if (npc == Worker)
                        continue;
                    // An Npc is skipped if either side carries FLAG_NOCOMMUNICATE; each remaining
                    // Npc gets one InteractiveToNpc call with a World.RandomRange(1, 3) value.
                    if (npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE))
                        continue;
                    if (Worker.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_NOCOMMUNICATE))
                        continue;
                    npc.PropertyMgr.RelationData.InteractiveToNpc(Worker, World.RandomRange(1, 3));
                }
            }
        }
    }
}
